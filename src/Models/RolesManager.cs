/*
 * A named role; ids 1 (Chef) and 2 (User) are seeded.
 */
namespace TheChefDay.Models
{
    public class RolesManager
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
