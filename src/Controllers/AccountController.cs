/*
 * Handles sign-up, sign-in and sign-out, with one database context per controller instance.
 * Register checks the form and refuses a taken email. It then saves a UsersManager login plus
 * either a Chef or a User profile that share its Guid id, and only after that assigns the role.
 * Login checks the password, looks the account up by email and writes two cookies, userId and
 * role, and CustomAuthorizeAttribute later reads the role cookie to gate pages. Logout overwrites
 * both cookies with expired empty ones.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using TheChefDay.Models;

namespace TheChefDay.Controllers
{
    public class AccountController : Controller
    {
        ApplicationDbContext context = new ApplicationDbContext();

        public ActionResult Register()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Register(string Email, string Password, string FirstName, string LastName, string Role)
        {
            // Role must be exactly "Chef" or "User", so any other value, including a different
            // letter case, gets the same fill-in-every-field message.
            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(FirstName) || string.IsNullOrEmpty(LastName) || (Role != "Chef" && Role != "User"))
            {
                ViewBag.Error = "Please fill in every field.";
                return View();
            }
            if (context.UsersManager.Any(u => u.Email == Email))
            {
                ViewBag.Error = "This email is already registered.";
                return View();
            }

            // This Guid string is the shared key: Chef.UserID or User.UserID takes the same value,
            // and Login later writes it into the userId cookie.
            var account = new UsersManager { Id = Guid.NewGuid().ToString(), Email = Email, Password = Crypto.HashPassword(Password) };
            context.UsersManager.Add(account);
            if (Role == "Chef")
            {
                context.Chefs.Add(new Chef { UserID = account.Id, FirstName = FirstName, LastName = LastName, IsApproved = false });
            }
            else
            {
                context.User.Add(new User { UserID = account.Id, FirstName = FirstName, LastName = LastName, Email = Email });
            }
            // One SaveChanges writes the login and the profile in the same call, and AddToRole is
            // reached only after it returns, so a save that throws leaves no role assigned.
            context.SaveChanges();
            UserManager.AddToRole(account.Id, Role);
            return RedirectToAction("Login");
        }

        public ActionResult Login()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Login(string Email, string Password)
        {
            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password) || !SignInManager.PasswordSignIn(Email, Password))
            {
                ViewBag.Error = "Invalid email or password.";
                return View();
            }

            string userId = context.UsersManager.First(u => u.Email == Email).Id;
            string role = UserManager.GetRole(userId);
            Response.Cookies.Add(new HttpCookie("userId", userId));
            Response.Cookies.Add(new HttpCookie("role", role));
            if (role == "Chef")
            {
                return RedirectToAction("ChefProfile", "Chef");
            }
            return RedirectToAction("Chefs", "User");
        }

        public ActionResult Logout()
        {
            foreach (var key in new[] { "userId", "role" })
            {
                // Overwriting each cookie with an empty value and a past expiry tells the browser
                // to drop it, so later requests carry no role.
                Response.Cookies.Add(new HttpCookie(key, "") { Expires = DateTime.Now.AddDays(-1) });
            }
            return RedirectToAction("Index", "Home");
        }
    }
}
