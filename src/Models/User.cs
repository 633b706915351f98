/*
 * Profile of a customer account. Id is its own integer key, which bookings and notifications use,
 * while UserID holds the string UsersManager.Id. Register fills in only the names, UserID and
 * Email, so UpdatedAt starts out null.
 */
using System;

namespace TheChefDay.Models
{
    public class User
    {
        public int Id { get; set; }
        public string UserID { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string PinCode { get; set; }
        public string Lat { get; set; }
        public string Lon { get; set; }
        public string Image { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
