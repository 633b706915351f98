/*
 * Holds the data a chef page needs: one chef or a list of chefs, a distance, reviews, verified
 * rating figures, a preference-match flag and speciality records, with no logic of its own.
 */
using Stripe;
using System.Collections.Generic;
using System.Web;


namespace TheChefDay.Models
{
    public class ChefViewModel
    {
        /// <summary>
        /// These are plain auto-properties that nothing here sets, so lists stay null until a
        /// caller assigns them.
        /// </summary>
        public Chef chef { get; set; }
        public List<Chef> chefs { get; set; }

        public double distance { get; set; }

        public List<Review> reviews { get; set; }

        public bool IsMatchedToUserPreference { get; set; }

        public float VerifiedAverageRating { get; set; }

        public int VerifiedReviewCount { get; set; }

        public ChefSpeciality chefspeciality { get; set; }

        public List<ChefSpeciality> chefspecialities { get; set; }

        public ChefSpecialityAssigned chefspecialityassigned { get; set; }

        public List<ChefSpecialityAssigned> chefspecialitiesassigned { get; set; }





    }

}
