/*
 * Registers the MVC global filters and the bundles, then starts the OWIN host with Startup. The
 * host listens at the URL given as the first argument, or at a default local HTTPS address, and
 * the main thread then sleeps forever so the host keeps serving.
 */
using System;
using System.Threading;
using System.Web.Mvc;
using System.Web.Optimization;
using Microsoft.Owin.Hosting;

namespace DiamondAccountWeb
{
    public class Program
    {
        public static void Main(string[] args)
        {
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            BundleConfig.RegisterBundles(BundleTable.Bundles);
            string url = args.Length > 0 ? args[0] : "https://localhost:8443/";
            using (WebApp.Start<Startup>(url))
            {
                Console.WriteLine("Listening on " + url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
