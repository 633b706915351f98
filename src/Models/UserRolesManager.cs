/*
 * Join row giving the account whose string id is UserId the role RoleId.
 */
namespace TheChefDay.Models
{
    public class UserRolesManager
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public int RoleId { get; set; }
    }
}
