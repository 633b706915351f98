/*
 * Serves two fixed pages with no model data: the landing page, and the page a chef is sent to
 * after a subscription goes through.
 */
using System.Web.Mvc;

namespace TheChefDay.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult SubscriptionConfirmation()
        {
            return View();
        }
    }
}
