/*
 * A single container handed to views: a page fills only the members it needs, and the rest stay
 * null because none has an initializer. Single and list forms sit side by side for most models.
 * SelectedSpecialityIds and SelectedPreferencesIds carry the ids ticked in a form, which are used
 * to choose a chef's specialities or a user's preferences.
 */
using System.Collections.Generic;

namespace TheChefDay.Models
{
    public class ProjectViewModel
    {
        public Chef chef { get; set; }
        public List<Chef> chefs { get; set; }
        public User user { get; set; }
        public Review review { get; set; }
        public List<Review> reviews { get; set; }
        public Booking booking { get; set; }
        public List<Booking> bookings { get; set; }
        public Payment payment { get; set; }
        public List<Payment> payments { get; set; }
        public Subscriptions subscription { get; set; }
        public List<Subscriptions> subscriptions { get; set; }
        public SubscriptionPlan subscriptionplan { get; set; }
        public List<SubscriptionPlan> subscriptionplans { get; set; }
        public List<ChefDocuments> chefdocuments { get; set; }
        public List<ChefSpeciality> chefspecialities { get; set; }
        public List<ChefSpecialityAssigned> chefspecialitiesassigned { get; set; }
        public List<int> SelectedSpecialityIds { get; set; }
        public List<UserPreferences> userpreferences { get; set; }
        public List<int> SelectedPreferencesIds { get; set; }
        public Notifications notification { get; set; }
    }
}
