/*
 * A user's rating and text about a chef; the chef's reviews page shows it as Rating/5, for example
 * "5/5: Superb risotto".
 */
using System;

namespace TheChefDay.Models
{
    public class Review
    {
        public int ReviewID { get; set; }
        public int ChefID { get; set; }
        public int UserID { get; set; }
        public int Rating { get; set; }
        public string ReviewText { get; set; }
        public DateTime CreatedAt { get; set; }
        public bool IsActive { get; set; }
    }
}
