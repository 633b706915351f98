/*
 * A chef's listing period from SDate to EDate under plan PlanId; for plan 2 the two dates are
 * three months apart.
 */
using System;

namespace TheChefDay.Models
{
    public class Subscriptions
    {
        public int Id { get; set; }
        public int ChefId { get; set; }
        public int PlanId { get; set; }
        public DateTime SDate { get; set; }
        public DateTime EDate { get; set; }
    }
}
