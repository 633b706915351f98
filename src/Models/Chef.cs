/*
 * Profile of a chef account, linked to its login by UserID, which holds the string
 * UsersManager.Id; Register fills in only the names.
 */
namespace TheChefDay.Models
{
    public class Chef
    {
        public int ChefID { get; set; }
        public string UserID { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Bio { get; set; }
        public decimal Pricing { get; set; }
        public string Language { get; set; }
        public int ExperienceYears { get; set; }
        public string Address { get; set; }
        public string Lat { get; set; }
        public string Lon { get; set; }
        public string PinCode { get; set; }
        public string Phone { get; set; }
        public string CuisineSpecialty { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// Starts false at registration and becomes true once a plan is paid for.
        /// </summary>
        public bool IsApproved { get; set; }
    }
}
