/*
 * Login account keyed by a Guid string; Register stores a Crypto.HashPassword hash in Password.
 */
namespace TheChefDay.Models
{
    public class UsersManager
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
