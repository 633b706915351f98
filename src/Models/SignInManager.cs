/*
 * Checks an email and password pair against the stored accounts.
 */
using System.Linq;
using System.Web;
using System.Web.Helpers;

namespace TheChefDay.Models
{
    public static class SignInManager
    {
        public static bool PasswordSignIn(string Email, string Password)
        {
            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                var account = context.UsersManager.FirstOrDefault(u => u.Email == Email);
                // Returns false when no account has the email; otherwise the stored hash is
                // checked against the plain password.
                return account != null && Crypto.VerifyHashedPassword(account.Password, Password);
            }
        }
    }
}
