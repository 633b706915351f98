/*
 * End-to-end tests act as signed-in users. They post forms through the Site helper and then check
 * rendered HTML, JSON, redirect targets from Browser.Location and rows read directly with
 * Db.Scalar. Each test creates its own accounts and chefs, so it can count rows by a fresh chef or
 * user id. Many tests also send the same request from a second account, or in a state that should
 * be refused, and then confirm that stored data and pages did not change.
 */
using System.Net;
using System.Text.Json;

namespace TheChefDay.Tests
{
    public class UserTests
    {
        [Fact]
        public void ProfileEditSavesLocationPreferencesAndPhoto()
        {
            var user = Site.Register("User");
            var id = Site.UserId(user).ToString();
            // Repeating the SelectedPreferencesIds key sends both values. The form at
            // EdituserDetail must then show both checkboxes as checked.
            user.Post("/User/EdituserDetail", ("user.Id", id), ("user.FirstName", "Mia"), ("user.Phone", "777"), ("user.Lat", "51.5"),
                ("user.Lon", "-0.12"), ("SelectedPreferencesIds", "2"), ("SelectedPreferencesIds", "4"), ("file", "me.png"));

            var profile = user.Page("/User/UserProfile");
            Assert.Contains("Mia", profile);
            Assert.Contains("(51.5, -0.12)", profile);
            // The stored image gets a generated name made of hex digits and dashes, but the
            // uploaded file's .png extension is kept.
            Assert.Matches("src=\"../../Images/[0-9a-f-]+\\.png\"", profile);
            var form = user.Page("/User/EdituserDetail/" + id);
            Assert.Contains("value=\"2\" checked", form);
            Assert.Contains("value=\"4\" checked", form);

            // The stored image name is read first. This lets the check below show that posting a
            // .txt file leaves the saved image unchanged.
            var image = Db.Scalar<string>("select \"Image\" from \"User\" where \"Id\" = @p0", int.Parse(id));
            user.Post("/User/EdituserDetail", ("user.Id", id), ("user.FirstName", "Mia"), ("file", "notes.txt"));
            Assert.Equal(image, Db.Scalar<string>("select \"Image\" from \"User\" where \"Id\" = @p0", int.Parse(id)));
            // The same form posted from another account changes nothing
            Site.Register("User").Post("/User/EdituserDetail", ("user.Id", id), ("user.FirstName", "Other"));
            // The other account's post used this user's id, but the first name stays as this user
            // saved it.
            Assert.Equal("Mia", Db.Scalar<string>("select \"FirstName\" from \"User\" where \"Id\" = @p0", int.Parse(id)));
        }

        [Fact]
        public void ChefsListsNearChefsWithDistanceAndMatchButNotFarOnes()
        {
            // A corner of the map of its own: no other test's chef is near
            var near = Site.ChefId(Site.ReadyChef("-33.87", "151.21", speciality: "5"));
            // This chef is hundreds of miles from the searching user, so its detail link must be
            // absent from the list.
            var far = Site.ChefId(Site.ReadyChef("-37.81", "144.96"));
            var page = Site.LocatedUser("-33.90", "151.20", preference: "5").Page("/User/Chefs");

            // The closing quote stops a longer chef id that starts with the same digits from also
            // matching.
            Assert.Contains("/User/ChefDetail/" + near + "\"", page);
            Assert.Contains("2.2 miles away", page);
            // The user's preference and the near chef's speciality use the same value, so the
            // match label appears.
            Assert.Contains("Matches your preferences", page);
            Assert.Contains("Baking", page);
            Assert.DoesNotContain("/User/ChefDetail/" + far + "\"", page);

            // A freshly registered user has no location, so the page asks for one instead of
            // listing chefs.
            Assert.Contains("Add your location", Site.Register("User").Page("/User/Chefs"));
            Assert.Contains("There is no chef in your area yet.", Site.LocatedUser("-60", "-140").Page("/User/Chefs"));
        }

        [Fact]
        public void RecentChefsAnswersApprovedChefsAsJson()
        {
            var chef = Site.ChefId(Site.ReadyChef());
            var unapproved = Site.ChefId(Site.Register("Chef"));
            // Both ids go in one comma-separated query, but the chef who only registered is left
            // out of the JSON array.
            var json = Site.Register("User").Page("/User/GetRecentChefs?recentChefIds=" + chef + "," + unapproved);

            var chefs = JsonDocument.Parse(json).RootElement;
            Assert.Equal(1, chefs.GetArrayLength());
            Assert.Equal(chef, chefs[0].GetProperty("ChefID").GetInt32());
            Assert.Equal(100m, chefs[0].GetProperty("Pricing").GetDecimal());
        }

        [Fact]
        public void ReviewIsAddedThenUpdatedAndCountsAsVerifiedOnceServiceIsCompleted()
        {
            var chef = Site.ReadyChef();
            var chefId = Site.ChefId(chef);
            var user = Site.LocatedUser("40.73", "-73.99");
            user.Post("/User/AddReview", ("chfId", chefId.ToString()), ("review.Rating", "3"), ("review.ReviewText", "Fine"));
            // A second review of the same chef by the same user replaces the first one. The
            // database keeps one row, and the page shows only the latest text.
            user.Post("/User/AddReview", ("chfId", chefId.ToString()), ("review.Rating", "4"), ("review.ReviewText", "Very good"));

            var page = user.Page("/User/ChefDetail/" + chefId);
            Assert.Contains("4/5: Very good", page);
            Assert.DoesNotContain("Fine", page);
            Assert.Contains("Update review", page);
            // No booking has been completed yet, so the review is not counted as verified.
            Assert.Contains("Verified rating: 0 (0 verified reviews)", page);
            Assert.Equal(1, Db.Scalar<int>("select count(*) from \"Reviews\" where \"ChefID\" = @p0", chefId));
            // Each submission creates its own notification, even though only one review row
            // remains.
            Assert.Equal(2, Db.Scalar<int>("select count(*) from \"Notifications\" where \"UserId\" = @p0 and \"Title\" like 'Review Submitted%'", Site.UserId(user)));

            Site.Book(user, chefId, "2030-03-03");
            var booking = Db.Scalar<int>("select \"BookingID\" from \"Bookings\" where \"ChefID\" = @p0", chefId);
            chef.Post("/Chef/AcceptOrder/" + booking);
            Assert.Contains("Mark service completed", user.Page("/User/BookingDetails/" + booking));
            // Another user posting completeService for this booking leaves it open, and the owner
            // still sees the button.
            Site.LocatedUser("40.73", "-73.99").Post("/User/completeService/" + booking);
            Assert.Contains("Mark service completed", user.Page("/User/BookingDetails/" + booking));
            // When the owner completes the booking, the response redirects to the profile. After
            // that, the existing review counts as verified.
            Assert.Equal("/User/UserProfile", Browser.Location(user.Post("/User/completeService/" + booking)));

            page = user.Page("/User/ChefDetail/" + chefId);
            Assert.Contains("Verified rating: 4 (1 verified reviews)", page);
            Assert.Matches("Very good\\s+<strong>Verified</strong>", page);
        }

        [Fact]
        public void BookingIsMadeShownAndCanceled()
        {
            var chefId = Site.ChefId(Site.ReadyChef());
            var user = Site.LocatedUser("40.73", "-73.99");
            var other = Site.LocatedUser("40.73", "-73.99");

            // A redirect to the profile means the booking was accepted.
            Assert.Equal("/User/UserProfile", Browser.Location(Site.Book(user, chefId, "2030-06-15", formOpenedBy: other)));
            var booking = Db.Scalar<int>("select \"BookingID\" from \"Bookings\" where \"ChefID\" = @p0", chefId);
            Assert.Contains("2030-06-15", user.Page("/User/BookingSummary/" + chefId));
            Assert.Contains("/User/BookingDetails/" + booking, user.Page("/User/BookingList"));
            Assert.Contains("$200.00 (UPI, Completed)", user.Page("/User/UserProfile"));
            var details = user.Page("/User/BookingDetails/" + booking);
            Assert.Contains("Booking #" + booking + ": Pending", details);
            Assert.Contains("Payment: $200.00 (UPI, Completed)", details);
            Assert.Equal(1, Db.Scalar<int>("select count(*) from \"Notifications\" where \"ChefId\" = @p0 and \"Title\" like 'New Booking%'", chefId));

            // An account that does not own the booking does not get an OK response for its
            // details.
            Assert.NotEqual(HttpStatusCode.OK, other.Get("/User/BookingDetails/" + booking).StatusCode);
            other.Post("/User/CancelOrder/" + booking);
            // Neither a post from another account nor a GET from the owner cancels the booking.
            // Only the owner's POST below changes the status.
            user.Get("/User/CancelOrder/" + booking);
            Assert.Contains("Booking #" + booking + ": Pending", user.Page("/User/BookingDetails/" + booking));
            Assert.Equal("/User/UserProfile", Browser.Location(user.Post("/User/CancelOrder/" + booking)));
            Assert.Contains("Booking #" + booking + ": Cancel", user.Page("/User/BookingDetails/" + booking));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from \"Notifications\" where \"ChefId\" = @p0 and \"Title\" like 'Booking Canceled%'", chefId));
        }

        [Fact]
        public void BookingIsRefusedForMissingOrPastDateTakenDayAndUnapprovedChef()
        {
            var chefId = Site.ChefId(Site.ReadyChef());
            var unapproved = Site.ChefId(Site.Register("Chef"));
            var user = Site.LocatedUser("40.73", "-73.99");
            // This booking at 10:00 takes the whole day. Because of it, the 18:00 request on the
            // same date is refused below.
            Site.Book(user, chefId, "2030-07-01T10:00");

            var cases = new[] { (chefId, "", "Please select a valid date and chef."),
                (chefId, "2020-01-01", "Cannot book for past dates."),
                (chefId, "2030-07-01T18:00", "This chef is already booked for the selected date."),
                (unapproved, "2030-07-02", "Selected chef is not available for booking.") };
            foreach (var (chef, date, error) in cases)
            {
                // Each refused attempt redirects back to that chef's booking summary, which then
                // shows the matching error message.
                Assert.Equal("/User/BookingSummary/" + chef, Browser.Location(Site.Book(user, chef, date)));
                Assert.Contains(error, user.Page("/User/BookingSummary/" + chef));
            }
            // Only the first successful booking was stored for this user. None of the refused
            // attempts added a row.
            Assert.Equal(1, Db.Scalar<int>("select count(*) from \"Bookings\" where \"UserID\" = @p0", Site.UserId(user)));
        }
    }
}
