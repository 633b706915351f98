/*
 * Links users to roles by role name, and reads a user's role name back; each call opens and
 * disposes its own database context.
 */
using System.Linq;
using System.Web;


namespace TheChefDay.Models
{
    public static class UserManager
    {
        public static void AddToRole(string UserId, string Role)
        {
            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                UserRolesManager UR = new UserRolesManager();
                UR.UserId = UserId;
                // First throws if no role has this name, so nothing is saved for an unknown role.
                UR.RoleId = context.RolesManager.Where(r => r.Name == Role).First().Id;

                context.UserRolesManager.Add(UR);
                context.SaveChanges();
            }

        }

        public static string GetRole(string UserId)
        {
            using (ApplicationDbContext context = new ApplicationDbContext())
            {
                // Only the user's first role link is used; First throws when the user has none.
                int role_id = context.UserRolesManager.Where(r => r.UserId == UserId).First().RoleId;

                return context.RolesManager.Where(r => r.Id == role_id).First().Name;
            }
        }

    }
}
