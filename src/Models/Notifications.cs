/*
 * A message addressed to a user, a chef or both; either id may be null. IsSeenUser and IsSeenChef
 * track reading by each side separately.
 */
using System;

namespace TheChefDay.Models
{
    public class Notifications
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Msg { get; set; }
        public DateTime DateTime { get; set; }
        public int? UserId { get; set; }
        public int? ChefId { get; set; }
        public bool IsSeenUser { get; set; }
        public bool IsSeenChef { get; set; }
    }
}
