/*
 * One booking of a chef by a user for DaysNo days from EventDate. ChefID and UserID hold the
 * integer keys Chef.ChefID and User.Id, not the string account id.
 */
using System;

namespace TheChefDay.Models
{
    public class Booking
    {
        public int BookingID { get; set; }
        public int ChefID { get; set; }
        public int UserID { get; set; }
        public string Name { get; set; }
        public string PhoneNo { get; set; }
        public string Address { get; set; }
        public string PinCode { get; set; }
        public string ServiceType { get; set; }
        /// <summary>
        /// Values the site sets include "Pending", "Booking Confirmed" and "Declined".
        /// </summary>
        public string Status { get; set; }
        public DateTime EventDate { get; set; }
        public DateTime BookingDate { get; set; }
        public DateTime CreatedAt { get; set; }
        public int DaysNo { get; set; }
        public decimal TotalPrice { get; set; }
    }
}
