using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using Newtonsoft.Json;
using DiamondAccountWeb.Models;
using Newtonsoft.Json.Linq;

namespace DiamondAccountWeb.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]

    public partial class SellController : ApiController
    {

    }
}
