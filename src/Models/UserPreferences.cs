/*
 * A cuisine a user likes, seeded with the same ids and names as ChefSpeciality.
 */
namespace TheChefDay.Models
{
    public class UserPreferences
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
