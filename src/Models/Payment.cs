/*
 * A payment against a booking that repeats the chef and user ids. Booking details show its Amount,
 * PaymentMethod and Status, for example $200.00 (UPI, Completed).
 */
using System;

namespace TheChefDay.Models
{
    public class Payment
    {
        public int Id { get; set; }
        public int BookingID { get; set; }
        public int ChefId { get; set; }
        public int UserId { get; set; }
        public decimal Amount { get; set; }
        public string PaymentMethod { get; set; }
        public string Status { get; set; }
        public DateTime PaymentDate { get; set; }
    }
}
