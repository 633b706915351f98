/*
 * Drives the chef side of the site end to end. It covers the public pricing page, buying a plan by
 * card through the local checkout server, redeeming a promo code, editing the profile, managing
 * documents, answering bookings and reading reviews. Each test registers fresh accounts through
 * Site and checks the results both in rendered pages and by querying the database with Db. Several
 * tests also act as a second chef to show that one chef cannot change another chef's records.
 */
using System.Net;

namespace TheChefDay.Tests
{
    public class ChefTests
    {
        [Fact]
        public void GuestSeesSeededPlansOnPricing()
        {
            var page = new Browser().Page("/Chef/Pricing");
            // Pricing is open to guests. "$149.99 / 1 Year" shows the price printed with two
            // decimals next to the Duration text.
            foreach (var text in new[] { "Starter", "1 Month", "3 Months", "6 Months", "Annual", "$149.99 / 1 Year", "Log in to subscribe" })
                Assert.Contains(text, page);
        }

        [Fact]
        public void CardPurchaseActivatesPlanOnlyOncePaid()
        {
            var chef = Site.Register("Chef");
            // Plan 2 is the seeded Standard plan, three months at 49.99.
            var session = Site.StartCheckout(chef, 2);

            // Before Site.Pay the session is still unpaid, so the completion page sends the chef
            // back to Pricing with a message and activates nothing.
            Assert.Equal("/Chef/Pricing", Browser.Location(chef.Get("/Chef/PaymentCompleted/2?session_id=" + session)));
            Assert.Contains("Payment not completed.", chef.Page("/Chef/Pricing"));
            // Without an active plan, ChefProfile itself redirects to Pricing.
            Assert.Equal("/Chef/Pricing", Browser.Location(chef.Get("/Chef/ChefProfile")));
            chef.Get("/Chef/CheckoutCancel");
            Assert.Contains("Payment canceled.", chef.Page("/Chef/Pricing"));

            // Marks the session paid on the checkout server, which is what lets the following
            // CheckoutSuccess call activate the plan.
            Site.Pay(session);
            Assert.Equal("/Home/SubscriptionConfirmation", Browser.Location(chef.Get("/Chef/CheckoutSuccess/2?session_id=" + session)));
            Assert.Contains("payment went through", chef.Page("/Home/SubscriptionConfirmation"));
            var chefId = Site.ChefId(chef);
            Assert.True(Db.Scalar<bool>("select \"IsApproved\" from \"Chefs\" where \"ChefID\" = @p0", chefId));
            // age() between EDate and SDate gives an interval whose month part is 3 for plan 2. A
            // one-year plan would show 0 months here, so this form of check only suits plans
            // shorter than twelve months.
            Assert.Equal(3, Db.Scalar<int>("select extract(month from age(\"EDate\", \"SDate\")) from \"Subscriptions\" where \"ChefId\" = @p0", chefId));
            // Exactly one Payment Completed notification is expected after a single success call.
            Assert.Equal(1, Db.Scalar<int>("select count(*) from \"Notifications\" where \"ChefId\" = @p0 and \"Title\" like 'Payment Completed%'", chefId));
            Assert.Contains("Standard (3 Months)", chef.Page("/Chef/ChefProfile"));
        }

        [Fact]
        public void PromoCodeGivesOneYearOnceAndUnknownCodeIsRefused()
        {
            var code = Guid.NewGuid().ToString("N");
            Db.Scalar<int>("insert into \"PromoCodes\" (\"Code\", \"IsUsed\") values (@p0, false) returning \"Id\"", code);
            var chef = Site.Register("Chef");

            Assert.Equal("/Home/SubscriptionConfirmation", Browser.Location(chef.Post("/Chef/RedeemPromoCode", ("code", code))));
            Assert.Contains("free 1-year subscription", chef.Page("/Home/SubscriptionConfirmation"));
            // Plan 4 is the seeded Annual plan, which the promo grants without payment.
            Assert.Equal(4, Db.Scalar<int>("select \"PlanId\" from \"Subscriptions\" where \"ChefId\" = @p0", Site.ChefId(chef)));
            Assert.Contains("Annual (1 Year)", chef.Page("/Chef/ChefProfile"));

            // Redeeming the same code a second time is refused with a message on Pricing, and so
            // is an unknown code.
            chef.Post("/Chef/RedeemPromoCode", ("code", code));
            Assert.Contains("This promo code has already been used.", chef.Page("/Chef/Pricing"));
            chef.Post("/Chef/RedeemPromoCode", ("code", "no-such-code"));
            Assert.Contains("Promo code not found.", chef.Page("/Chef/Pricing"));
        }

        [Fact]
        public void ProfileEditSavesFieldsPhotoAndSpecialities()
        {
            // The chef starts with speciality 2, so the edit below can show it being removed.
            var chef = Site.ReadyChef(speciality: "2");
            var id = Site.ChefId(chef).ToString();
            chef.Post("/Chef/EditChefDetail", ("chef.ChefID", id), ("chef.FirstName", "Rosa"), ("chef.Bio", "Pasta daily"), ("chef.Pricing", "80"),
                ("selectedSpecialities", "1"), ("selectedSpecialities", "3"), ("file", "me.png"));

            var profile = chef.Page("/Chef/ChefProfile");
            Assert.Contains("Rosa", profile);
            Assert.Contains("Pasta daily", profile);
            // The upload is stored under a new Guid name with its extension kept, so only the
            // pattern can be checked.
            Assert.Matches("src=\"../../Images/[0-9a-f-]+\\.png\"", profile);
            var form = chef.Page("/Chef/EditChefDetail/" + id);
            // The edit replaces the whole speciality set: 1 and 3 end up ticked, and the starting
            // 2 is gone.
            Assert.Contains("value=\"1\" checked", form);
            Assert.Contains("value=\"3\" checked", form);
            Assert.DoesNotContain("value=\"2\" checked", form);

            var image = Db.Scalar<string>("select \"Image\" from \"Chefs\" where \"ChefID\" = @p0", int.Parse(id));
            // A .txt upload is not taken as a photo, so the stored image name stays as it was.
            chef.Post("/Chef/EditChefDetail", ("chef.ChefID", id), ("chef.FirstName", "Rosa"), ("file", "notes.txt"));
            Assert.Equal(image, Db.Scalar<string>("select \"Image\" from \"Chefs\" where \"ChefID\" = @p0", int.Parse(id)));
            // A different chef posting this ChefID changes nothing, and the name stays Rosa.
            Site.Register("Chef").Post("/Chef/EditChefDetail", ("chef.ChefID", id), ("chef.FirstName", "Other"));
            Assert.Equal("Rosa", Db.Scalar<string>("select \"FirstName\" from \"Chefs\" where \"ChefID\" = @p0", int.Parse(id)));
        }

        [Fact]
        public void DocumentsAreAddedCheckedEditedAndDeleted()
        {
            var chef = Site.ReadyChef();
            var chefId = Site.ChefId(chef).ToString();

            // Posting without a file part, and then with an .exe, each leaves a message on the
            // profile and stores no document.
            chef.Post("/Chef/AddChefDocument", ("chefId", chefId), ("title", "Licence"));
            Assert.Contains("Please select a file.", chef.Page("/Chef/ChefProfile"));
            chef.Post("/Chef/AddChefDocument", ("chefId", chefId), ("title", "Virus"), ("file", "run.exe"));
            Assert.Contains("Only PDF or image files are allowed.", chef.Page("/Chef/ChefProfile"));
            chef.Post("/Chef/AddChefDocument", ("chefId", chefId), ("title", "Licence"), ("file", "licence.pdf"));
            var page = chef.Page("/Chef/ChefProfile");
            Assert.Contains("Document uploaded.", page);
            Assert.Matches("Images/ChefDocs/[0-9a-f-]+\\.pdf\">Licence", page);

            var docId = Db.Scalar<int>("select \"Id\" from \"ChefDocuments\" where \"ChefId\" = @p0", int.Parse(chefId)).ToString();
            var other = Site.Register("Chef");
            other.Post("/Chef/AddChefDocument", ("chefId", chefId), ("title", "Other"), ("file", "other.pdf"));
            other.Post("/Chef/DeleteChefDocument", ("id", docId));
            // string_agg over every document id for this chef equals the single id, which shows
            // that the other chef neither added a document here nor deleted this one.
            Assert.Equal(docId, Db.Scalar<string>("select string_agg(\"Id\"::text, ',') from \"ChefDocuments\" where \"ChefId\" = @p0", int.Parse(chefId)));
            // Editing can replace both the title and the file; the new link keeps the .png
            // extension under a fresh Guid name.
            chef.Post("/Chef/EditChefDocument", ("id", docId), ("title", "Hygiene"), ("file", "hygiene.png"));
            page = chef.Page("/Chef/ChefProfile");
            Assert.Contains("Document updated.", page);
            Assert.Matches("Images/ChefDocs/[0-9a-f-]+\\.png\">Hygiene", page);

            chef.Post("/Chef/DeleteChefDocument", ("id", docId));
            page = chef.Page("/Chef/ChefProfile");
            Assert.Contains("Document deleted.", page);
            Assert.DoesNotContain("Hygiene", page);
        }

        [Fact]
        public void ChefAcceptsAndDeclinesBookingsAndBothSidesAreNotified()
        {
            var chef = Site.ReadyChef();
            var chefId = Site.ChefId(chef);
            var user = Site.LocatedUser("40.73", "-73.99");
            // Two bookings on consecutive days; the lower BookingID is the first one, and the test
            // addresses the second as first + 1.
            Site.Book(user, chefId, "2031-05-01");
            Site.Book(user, chefId, "2031-05-02");
            var bookings = chef.Page("/Chef/ChefBookings");
            var first = Db.Scalar<int>("select min(\"BookingID\") from \"Bookings\" where \"ChefID\" = @p0", chefId);

            Assert.Contains("/Chef/BookingDetails/" + first, bookings);
            var details = chef.Page("/Chef/BookingDetails/" + first);
            Assert.Contains("Customer: Una User", details);
            // Two days at the chef's price of 100.00 give 2 × 100.00 = $200.00.
            Assert.Contains("Payment: $200.00 (UPI, Completed)", details);

            var other = Site.Register("Chef");
            // Another chef gets no OK page for this booking, and that chef's accept and decline
            // posts leave it Pending.
            Assert.NotEqual(HttpStatusCode.OK, other.Get("/Chef/BookingDetails/" + first).StatusCode);
            other.Post("/Chef/AcceptOrder/" + first);
            other.Post("/Chef/DeclineOrder/" + first);
            Assert.Contains("Booking #" + first + ": Pending", chef.Page("/Chef/BookingDetails/" + first));
            Assert.Equal("/Chef/ChefProfile", Browser.Location(chef.Post("/Chef/AcceptOrder/" + first)));
            Assert.Equal("/Chef/ChefProfile", Browser.Location(chef.Post("/Chef/DeclineOrder/" + (first + 1))));
            Assert.Contains("Booking #" + first + ": Booking Confirmed", chef.Page("/Chef/BookingDetails/" + first));
            Assert.Contains("Booking #" + (first + 1) + ": Declined", chef.Page("/Chef/BookingDetails/" + (first + 1)));
            // Each decision notifies both sides once: for each title there is one row matching the
            // user's id and one matching the chef's id.
            foreach (var title in new[] { "Booking Confirmed%", "Booking Declined%" })
            {
                Assert.Equal(1, Db.Scalar<int>("select count(*) from \"Notifications\" where \"UserId\" = @p0 and \"Title\" like @p1", Site.UserId(user), title));
                Assert.Equal(1, Db.Scalar<int>("select count(*) from \"Notifications\" where \"ChefId\" = @p0 and \"Title\" like @p1", chefId, title));
            }
        }

        [Fact]
        public void ReviewsPageShowsReviewsAboutThisChef()
        {
            var chef = Site.ReadyChef();
            var user = Site.LocatedUser("40.73", "-73.99");
            // The review is posted from the user's side and then read on the chef's reviews page.
            user.Post("/User/AddReview", ("chfId", Site.ChefId(chef).ToString()), ("review.Rating", "5"), ("review.ReviewText", "Superb risotto"));

            Assert.Contains("5/5: Superb risotto", chef.Page("/Chef/UserReviews"));
        }
    }
}
