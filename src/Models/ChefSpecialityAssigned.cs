/*
 * Join row linking a Chef.ChefID to a ChefSpeciality.Id chosen by that chef.
 */
namespace TheChefDay.Models
{
    public class ChefSpecialityAssigned
    {
        public int Id { get; set; }
        public int ChefId { get; set; }
        public int SpecialityId { get; set; }
    }
}
