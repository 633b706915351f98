/*
 * A titled document belonging to the chef whose ChefID equals ChefId.
 */
namespace TheChefDay.Models
{
    public class ChefDocuments
    {
        public int Id { get; set; }
        public int ChefId { get; set; }
        public string Title { get; set; }
        public string File { get; set; }
    }
}
