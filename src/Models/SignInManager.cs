using System.Web;

namespace TheChefDay.Models
{
    public static class SignInManager
    {
        public static bool PasswordSignInAsync(string Email, string Password)
        {
            ApplicationDbContext context = new ApplicationDbContext();
            return true;
        }
    }
}
