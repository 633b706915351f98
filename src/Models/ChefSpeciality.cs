/*
 * A cuisine a chef can list; ids 1 to 5 are seeded by ApplicationDbContext.
 */
namespace TheChefDay.Models
{
    public class ChefSpeciality
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
