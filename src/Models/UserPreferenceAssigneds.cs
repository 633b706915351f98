/*
 * Join row linking a User.Id to a UserPreferences.Id chosen by that user.
 */
namespace TheChefDay.Models
{
    public class UserPreferenceAssigneds
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int PreferenceId { get; set; }
    }
}
