/*
 * Declares an empty internal class with no members.
 */
using DiamondAccountWeb.Models;
using System.Web;

using System.Web.Http;
using Newtonsoft.Json;
using System.Net.Http;

namespace DiamondAccountWeb.Controllers
{
    class arrylist
    {

    }
}
