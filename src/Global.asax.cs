/*
 * Runs once at application start. It registers the default controller/action/id route, creates the
 * database with its seed rows if it does not exist yet, and configures the Stripe library from
 * appSettings.
 */
using System.Configuration;
using System.Web.Mvc;
using System.Web.Routing;
using Stripe;
using TheChefDay.Models;

namespace TheChefDay
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });

            using (var context = new ApplicationDbContext())
            {
                // EnsureCreated builds the schema and HasData rows only when the database is
                // absent; it does not migrate an existing schema.
                context.Database.EnsureCreated();
            }

            // The controllers set the same key again before each call, which keeps this client
            var key = ConfigurationManager.AppSettings["StripeSecretKey"];
            StripeConfiguration.ApiKey = key;
            var apiBase = ConfigurationManager.AppSettings["StripeApiBase"];
            // With StripeApiBase set, calls through the shared client go to that base address
            // instead of the default Stripe endpoint; left empty, only the key is set.
            if (!string.IsNullOrEmpty(apiBase))
            {
                StripeConfiguration.StripeClient = new StripeClient(key, apiBase: apiBase);
            }
        }
    }
}
