/*
 * A plan a chef can buy. Duration is display text such as "3 Months", and four plans are seeded
 * with ids 1 to 4.
 */
namespace TheChefDay.Models
{
    public class SubscriptionPlan
    {
        public int Id { get; set; }
        public string Header { get; set; }
        public string Desc { get; set; }
        public decimal Price { get; set; }
        public string Duration { get; set; }
    }
}
