/*
 * Serves the signed-in customer's pages: profile, profile editing with food-preference sync, chef
 * browsing and detail, booking, cancelling, completing a service, and reviews. Every action takes
 * the current user from the "userId" cookie through GetCookie and matches it against the User
 * table's string UserID, then uses that row's numeric Id as the key in Bookings, Payments, Reviews
 * and UserPreferenceAssigneds. All reads and writes go through one shared database context field.
 * BookingSummary shows a chef with already booked dates, and BookOrder then writes a booking, a
 * payment row and two notifications in sequence. Chefs, ChefDetail and the chef list all compute a
 * verified rating from reviews whose author has a completed booking with that chef.
 */
using Stripe;
using Stripe.Checkout;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TheChefDay.Models;

namespace TheChefDay.Controllers
{
    /// <summary>
    /// Every action here goes through CustomAuthorize with the "User" role; AddReview repeats the
    /// same attribute.
    /// </summary>
    [CustomAuthorize("User")]
    public class UserController : Controller
    {
        /// <summary>
        /// One context per controller instance, so every query and SaveChanges within a request
        /// share the same change tracker; entities loaded in one step are the ones later saved.
        /// </summary>
        ApplicationDbContext context = new ApplicationDbContext();

        /// <summary>
        /// Loads the cookie's user with First, which throws when no row matches, then lists that
        /// user's bookings and payments newest first, keyed by the numeric Id rather than the
        /// cookie string.
        /// </summary>
        public ActionResult UserProfile()
        {
            var UserId = GetCookie("userId");
            ProjectViewModel model = new ProjectViewModel();
            model.user = context.User.First(s => s.UserID == UserId);
            model.bookings = context.Bookings.Where(p => p.UserID == model.user.Id).OrderByDescending(y => y.BookingDate).ToList();
            model.payments = context.Payments.Where(p => p.UserId == model.user.Id).OrderByDescending(y => y.PaymentDate).ToList();
            ViewBag.UserId = model.user.UserID;
            return View(model);
        }

        /// <summary>
        /// Shows the edit form only when the route id belongs to the cookie's user; the combined
        /// filter makes First throw for anyone else's id.
        /// </summary>
        public ActionResult EdituserDetail(int id)
        {
            var UserId = GetCookie("userId");
            var user = context.User.First(p => p.Id == id && p.UserID == UserId);
            // Every preference is loaded for the form, while preferenceIds marks the ones this
            // user already has.
            var userpreferences = context.UserPreferences.ToList();

            var preferenceIds = context.UserPreferenceAssigneds.Where(a => a.UserId == id).Select(a => a.PreferenceId).ToList();

            var model = new ProjectViewModel
            {
                user = user,
                userpreferences = userpreferences,
                SelectedPreferencesIds = preferenceIds
            };

            return View(model);
        }

        /// <summary>
        /// Saves profile edits, an optional image, and the preference set, all in one SaveChanges
        /// at the end.
        /// </summary>
        [HttpPost]
        public ActionResult EdituserDetail(ProjectViewModel model, int?[] SelectedPreferencesIds, FormCollection collection, HttpPostedFileBase file)
        {
            // The posted model supplies the numeric id, but the row is only found when it also
            // matches the cookie's UserID.
            int userId = model.user.Id;
            var UserId = GetCookie("userId");
            var user = context.User.First(p => p.Id == userId && p.UserID == UserId);

            // Only .png, .jpg, .jpeg or .gif uploads, in any letter case, replace the image; any
            // other file, or none, leaves the stored image as it was.
            if (file != null && new[] { ".png", ".jpg", ".jpeg", ".gif" }.Contains(Path.GetExtension(file.FileName), StringComparer.OrdinalIgnoreCase))
            {
                // Get the file extension
                string extension = Path.GetExtension(file.FileName);

                // Generate a unique short filename
                string uniqueFileName = Guid.NewGuid().ToString() + extension;
                // Full path to save the file
                string path = Path.Combine(Server.MapPath("~/Images/"), uniqueFileName);

                // Save the file
                file.SaveAs(path);

                // The stored value is a relative URL to the saved file under ~/Images, not the
                // server path used to write it.
                user.Image = "../../Images/" + uniqueFileName;
            }
            // All these fields are copied from the form, so a field left blank is saved blank
            // rather than kept.
            user.LastName = model.user.LastName;
            user.MiddleName = model.user.MiddleName;
            user.FirstName = model.user.FirstName;
            user.Address = model.user.Address;
            user.Email = model.user.Email;
            user.Phone = model.user.Phone;
            user.PinCode = model.user.PinCode;
            user.Lon = model.user.Lon;
            user.Lat = model.user.Lat;
            user.UpdatedAt = DateTime.Now;

            // The current assignments are read before any change so that only the difference is
            // applied.
            var existingPreferenceIds = context.UserPreferenceAssigneds
                                        .Where(a => a.UserId == userId)
                                        .Select(a => a.PreferenceId)
                                        .ToList();

            // No boxes ticked posts null, which becomes an empty list and removes every existing
            // preference; each posted element must have a value, since .Value throws on null.
            List<int> selectedPreferenceIds = SelectedPreferencesIds != null
                ? SelectedPreferencesIds.Select(s => s.Value).ToList()
                : new List<int>();

            // Example: existing {1, 2, 3} and selected {2, 4} give removed {1, 3} here and added
            // {4} below; 2 is left untouched.
            var removedPreferences = existingPreferenceIds.Except(selectedPreferenceIds).ToList();

            // Remove unselected
            foreach (var specId in removedPreferences)
            {
                // First throws if the row vanished between the read above and this lookup; with
                // duplicate rows only one is removed per id.
                var unselected = context.UserPreferenceAssigneds
                    .First(a => a.UserId == userId && a.PreferenceId == specId);
                context.UserPreferenceAssigneds.Remove(unselected);
            }

            // Except also removes duplicates, so a preference ticked twice is added once.
            var addedPreferences = selectedPreferenceIds.Except(existingPreferenceIds).ToList();

            // Add new selected
            foreach (var specId in addedPreferences)
            {
                // New rows and the removals above are only written by the single SaveChanges that
                // follows.
                context.UserPreferenceAssigneds.Add(new UserPreferenceAssigneds
                {
                    UserId = userId,
                    PreferenceId = specId
                });
            }

            context.SaveChanges();

            // The profile page reloads the user and shows the saved values.
            return RedirectToAction("UserProfile");
        }

        // Helper method to get cookies
        private string GetCookie(string key)
        {
            // A missing cookie returns null, and the callers that use First then throw because no
            // user matches null.
            HttpCookie cookie = Request.Cookies[key];
            return cookie?.Value;
        }

        /// <summary>
        /// Returns the distinct calendar days from today on where the chef has a Pending, Booking
        /// Confirmed or Service Completed booking; Cancel and any other status free the day.
        /// </summary>
        private List<DateTime> GetBookedDatesForChef(int chefId)
        {
            var today = DateTime.Today;

            var bookedDates = context.Bookings
                .Where(b => b.ChefID == chefId
                            && (
                                b.Status == "Pending"
                                || b.Status == "Booking Confirmed"
                                || b.Status == "Service Completed"
                               )
                            && b.EventDate >= today)
                .ToList();

            // Time of day is dropped, so two bookings at 10:00 and 18:00 on the same day yield one
            // date.
            return bookedDates.Select(b => b.EventDate.Date).Distinct().ToList();
        }


        // GET: BookingSummary
        public ActionResult BookingSummary(int id)
        {
            // Both lookups use First, so an unknown chef id or user throws rather than showing an
            // empty page.
            string UserId = GetCookie("userId");
            var model = new ProjectViewModel();
            model.chef = context.Chefs.First(o => o.ChefID == id);
            model.user = context.User.First(p => p.UserID == UserId);
            var bookedDates = GetBookedDatesForChef(id);
            // The view receives the blocked dates through ViewBag; BookOrder checks again on
            // submit.
            ViewBag.BookedDates = bookedDates;
            return View(model);
        }

        /// <summary>
        /// Creates a booking, then a payment, then a user and a chef notification, each with its
        /// own SaveChanges so BookingID exists before it is copied into the later rows.
        /// </summary>
        [HttpPost]
        public ActionResult BookOrder(ProjectViewModel model, FormCollection collection)
        {
            var UserId = GetCookie("userId");

            // Validate required form values
            if (string.IsNullOrEmpty(collection["hdEvent"]) || string.IsNullOrEmpty(collection["hdChef"]))
            {
                // When hdChef is absent, Convert.ToInt32 on null gives 0, so the redirect carries
                // id 0.
                TempData["ErrorMessage"] = "Please select a valid date and chef.";
                return RedirectToAction("BookingSummary", new { id = Convert.ToInt32(collection["hdChef"]) });
            }

            // Parse and validate date
            var selectedEventDate = Convert.ToDateTime(collection["hdEvent"]);
            // These fields come from the posted form and are parsed with Convert, which throws on
            // text that isn't a date or number.
            var chefId = Convert.ToInt32(collection["hdChef"]);

            // Compared with the current time, not today's date: a date-only value for today parses
            // to midnight, which is already earlier than now, so it takes this branch.
            if (selectedEventDate < DateTime.Now)
            {
                TempData["ErrorMessage"] = "Cannot book for past dates. Please select a future date.";
                return RedirectToAction("BookingSummary", new { id = chefId });
            }

            // Check if the same chef is already booked for the same date
            // Compare dates ignoring time component to cover the whole day
            var selectedDateStart = selectedEventDate.Date;
            // Example: an event at 18:30 gives a window from midnight that day to midnight the
            // next day, so any booking on that calendar day counts.
            var selectedDateEnd = selectedDateStart.AddDays(1);

            // Only Pending and Booking Confirmed block a day here, while GetBookedDatesForChef
            // also marks Service Completed days in the view.
            var existingBooking = context.Bookings.FirstOrDefault(b =>
                b.ChefID == chefId &&
                (b.Status == "Pending" || b.Status == "Booking Confirmed") &&
                b.EventDate >= selectedDateStart &&
                b.EventDate < selectedDateEnd);

            // Each early return stores a message in TempData, which the redirected BookingSummary
            // request can read once.
            if (existingBooking != null)
            {
                TempData["ErrorMessage"] = "This chef is already booked for the selected date. Please choose a different date.";
                return RedirectToAction("BookingSummary", new { id = chefId });
            }

            // Verify chef exists and is available
            var chef = context.Chefs.FirstOrDefault(c => c.ChefID == chefId);
            // IsApproved is compared with true, so null and false are both refused.
            if (chef == null || chef.IsApproved != true)
            {
                TempData["ErrorMessage"] = "Selected chef is not available for booking.";
                return RedirectToAction("BookingSummary", new { id = chefId });
            }

            // Initialize model objects if null
            if (model.booking == null)
            {
                // The posted model may carry no booking, so one is created; any booking fields it
                // did carry are overwritten below.
                model.booking = new Booking();
            }

            // Set booking properties from form data, the signed-in user and the chef's daily rate
            model.booking.Status = "Pending";
            // Every booking starts Pending; CancelOrder and completeService later move it to
            // Cancel or Service Completed.
            model.booking.ServiceType = "Booking";
            // Same value as selectedEventDate, parsed again from the form.
            model.booking.EventDate = Convert.ToDateTime(collection["hdEvent"]);
            model.booking.BookingDate = DateTime.Now;
            model.booking.CreatedAt = DateTime.Now;
            model.booking.Name = collection["hdName"];
            model.booking.PhoneNo = collection["hdPhone"];
            model.booking.Address = collection["hdAddress"];
            model.booking.PinCode = collection["hdPinCode"];
            // DaysNo must be a posted number; a missing field gives 0 and so a total of 0.
            model.booking.DaysNo = Convert.ToInt32(collection["hdDays"]);
            model.booking.ChefID = Convert.ToInt32(collection["hdChef"]);
            // The cookie user is looked up again to store the numeric Id the other tables use.
            model.booking.UserID = context.User.First(u => u.UserID == UserId).Id;
            // Example: Pricing 150 and DaysNo 3 give a TotalPrice of 450.
            model.booking.TotalPrice = chef.Pricing * model.booking.DaysNo;

            // Save booking to database
            context.Bookings.Add(model.booking);
            // Saving here fills model.booking.BookingID, which the payment and both notifications
            // read.
            context.SaveChanges();

            // Handle payment processing
            if (model.payment == null)
            {
                // As with the booking, a missing payment object is created before its fields are
                // set.
                model.payment = new Payment();
            }

            model.payment.PaymentDate = DateTime.Now;
            // The payment row is written as Completed with method UPI and the booking's total as
            // its amount; no payment call happens in this action.
            model.payment.Status = "Completed";
            model.payment.Amount = model.booking.TotalPrice;
            model.payment.ChefId = Convert.ToInt32(collection["hdChef"]);
            model.payment.UserId = model.booking.UserID;
            model.payment.BookingID = model.booking.BookingID;
            model.payment.PaymentMethod = "UPI";

            // Save payment to database
            context.Payments.Add(model.payment);
            // The payment is committed separately, so a failure here leaves the booking already
            // saved.
            context.SaveChanges();

            // Create notifications
            if (model.notification == null)
            {
                // One notification object serves both messages; it is filled for the user, saved,
                // then changed for the chef and added again.
                model.notification = new Notifications();
            }

            // User notification
            model.notification.Title = "Booking Successful! ✅";
            // The message quotes BookingID, known only because the booking was saved first.
            model.notification.Msg = $"Your reservation #{model.booking.BookingID} has been confirmed. Check your details in your dashboard.";
            model.notification.DateTime = DateTime.Now;
            model.notification.UserId = model.booking.UserID;
            model.notification.IsSeenUser = false;

            // The user notice is saved before its fields are changed for the chef notice.
            context.Notifications.Add(model.notification);
            context.SaveChanges();

            // Chef notification
            model.notification.Title = "New Booking Request! 🛎\uFE0F🍴";
            // The chef notice reuses the same object with new text and time.
            model.notification.Msg = $"You have received a new booking request #{model.booking.BookingID}. Please accept or decline.";
            model.notification.DateTime = DateTime.Now;
            model.notification.ChefId = Convert.ToInt32(collection["hdChef"]);
            // UserId is cleared so this second notice is addressed only through ChefId.
            model.notification.UserId = null;
            model.notification.IsSeenChef = false;

            context.Notifications.Add(model.notification);
            context.SaveChanges();

            // After booking, the user lands on the profile, which lists bookings newest first.
            return RedirectToAction("UserProfile");
        }

        // GET: BookingDetails
        public ActionResult BookingDetails(int id)
        {
            // Shows a booking only if it belongs to the cookie's user; the inner Any ties the
            // booking's UserID to that user's row.
            var UserId = GetCookie("userId");
            ProjectViewModel model = new ProjectViewModel();
            model.booking = context.Bookings.First(p => p.BookingID == id && context.User.Any(u => u.Id == p.UserID && u.UserID == UserId));
            // A booking may have no payment, in which case model.payment stays unset for the view.
            if (context.Payments.Any(p => p.BookingID == id))
            {
                model.payment = context.Payments.First(d => d.BookingID == id);
            }
            // Kept as a list, holding at most the one chef with this id.
            model.chefs = context.Chefs.Where(o => o.ChefID == model.booking.ChefID).ToList();
            // Reads the owner by the booking's numeric UserID, already proven to be the cookie's
            // user.
            model.user = context.User.First(p => p.Id == model.booking.UserID);
            return View(model);
        }

        /// <summary>
        /// Sets the user's own booking to Cancel, which frees that day in both the date list and
        /// the conflict check, then notifies user and chef.
        /// </summary>
        [HttpPost]
        public ActionResult CancelOrder(int id)
        {
            var UserId = GetCookie("userId");
            // First throws when the booking id does not belong to the cookie's user, so nothing is
            // changed.
            var booking = context.Bookings.First(p => p.BookingID == id && context.User.Any(u => u.Id == p.UserID && u.UserID == UserId));
            booking.Status = "Cancel";

            // The status is committed before any notification is written.
            context.SaveChanges();

            // A single notification object is saved for the user, then altered and added again for
            // the chef.
            Notifications notification = new Notifications();

            notification.Title = "Booking Canceled! ❌";
            notification.Msg = $"Your reservation #{id} has been canceled. If you have any questions, please contact support.";
            notification.DateTime = DateTime.Now;
            notification.UserId = booking.UserID;
            notification.IsSeenUser = false;

            context.Notifications.Add(notification);
            context.SaveChanges();

            notification.Title = "Booking Canceled! ❌";
            notification.Msg = $"The booking #{id} has been canceled. Check your dashboard for details.";
            notification.DateTime = DateTime.Now;
            notification.UserId = null;
            // UserId is set to null and ChefId to the booking's chef so the second notice goes to
            // the chef.
            notification.ChefId = booking.ChefID;
            notification.IsSeenUser = false;
            context.Notifications.Add(notification);
            context.SaveChanges();

            return RedirectToAction("UserProfile");
        }

        /// <summary>
        /// Lets the owner mark a booking Service Completed, which makes that user's reviews of the
        /// chef count as verified in the listing and detail pages.
        /// </summary>
        [HttpPost]
        public ActionResult completeService(int id)
        {
            var UserId = GetCookie("userId");
            // Same ownership filter as CancelOrder; no check is made on the booking's current
            // status.
            var booking = context.Bookings.First(p => p.BookingID == id && context.User.Any(u => u.Id == p.UserID && u.UserID == UserId));
            booking.Status = "Service Completed";
            context.SaveChanges();

            // Notified in the same order as CancelOrder: user notice saved first, then the object
            // is retargeted to the chef.
            Notifications notification = new Notifications();

            notification.Title = "Service Completed! ✅";
            notification.Msg = $"Your service has been successfully completed. Thank you for choosing us!";
            notification.DateTime = DateTime.Now;
            notification.UserId = booking.UserID;
            notification.IsSeenUser = false;

            context.Notifications.Add(notification);
            context.SaveChanges();

            // DateTime keeps the value set for the user notice, since it is not reassigned here.
            notification.Title = "Service Completed! ✅";
            notification.Msg = $"You have successfully completed the service. Great job!";
            notification.UserId = null;
            notification.ChefId = booking.ChefID;
            notification.IsSeenUser = false;
            context.Notifications.Add(notification);
            context.SaveChanges();

            return RedirectToAction("UserProfile");
        }

        /// <summary>
        /// Lists approved chefs; a signed-in user gets only chefs within 200 miles with a
        /// preference match flag, anyone else gets all approved chefs with distance -1.
        /// </summary>
        public ActionResult Chefs()
        {
            var userId = GetCookie("userId");
            var role = GetCookie("role");

            // Only chefs with IsApproved true are listed, in either branch.
            var chefsList = context.Chefs.Where(i => i.IsApproved == true).ToList();
            List<ChefViewModel> chefViewModelList = new List<ChefViewModel>();

            // Only process distance filtering for users, not guests or chefs/admins
            if (role == "User" && userId != null)
            {
                var user = context.User.FirstOrDefault(u => u.UserID == userId);

                // If user doesn't have location, return empty list with a message
                double userLat, userLon;
                // Lat and Lon are stored as text; a value that won't parse or equals exactly 0
                // counts as no location, and the view gets an empty list with MissingLocation set.
                if (user == null ||
                    !double.TryParse(user.Lat, out userLat) ||
                    !double.TryParse(user.Lon, out userLon) ||
                    userLat == 0 || userLon == 0)
                {
                    ViewBag.MissingLocation = true;
                    return View(new List<ChefViewModel>());
                }

                var userPreferenceIds = context.UserPreferenceAssigneds
                                .Where(a => a.UserId == user.Id)
                                .Select(a => a.PreferenceId)
                                .ToList();
                // Names are trimmed and lower-cased so " Italian" and "italian" match the chef's
                // specialities.
                var userPreferenceNames = context.UserPreferences
                                .Where(p => userPreferenceIds.Contains(p.Id))
                                .Select(p => p.Name.Trim().ToLower())
                                .ToList();

                // Each chef costs several queries: specialities, reviews, and one Bookings check
                // per review.
                foreach (var chef in chefsList)
                {
                    // Check if chef matches user's preference
                    bool isMatched = false;
                    var chefSpecialityAssigned = context.ChefSpecialityAssigned
                        .Where(a => a.ChefId == chef.ChefID)
                        .ToList();
                    var chefSpecialityIds = chefSpecialityAssigned.Select(a => a.SpecialityId).ToList();
                    // Only four specialities are read here, so the preference match and the card
                    // see at most four, unlike five in the guest branch.
                    var chefspecialities = context.ChefSpeciality
                        .Where(s => chefSpecialityIds.Contains(s.Id))
                        .Take(4)
                        .ToList();
                    var chefSpecNames = chefspecialities.Select(s => s.Name.Trim().ToLower()).ToList();
                    // True when at least one of the user's preference names equals one of those
                    // chef speciality names.
                    isMatched = userPreferenceNames.Intersect(chefSpecNames).Any();

                    // Calculate distance only if both chef and user have valid Lat/Lon
                    double chefLat, chefLon;
                    // A chef whose Lat or Lon won't parse is left out of this list altogether.
                    if (double.TryParse(chef.Lat, out chefLat) && double.TryParse(chef.Lon, out chefLon))
                    {
                        // Calculate distance between user and chef in miles
                        double distance = CalculateDistanceInMiles(chefLat, chefLon, userLat, userLon);

                        // Only include chefs within 200 miles
                        if (distance <= 200)
                        {
                            // Only active reviews are counted and shown on the card.
                            var reviews = context.Reviews.Where(r => r.ChefID == chef.ChefID && r.IsActive == true).ToList();

                            // Get list of verified review IDs (users who completed service)
                            List<int> verifiedReviewIds = new List<int>();
                            foreach (var review in reviews)
                            {
                                // A review counts as verified only when its author has a Service
                                // Completed booking with this chef.
                                bool hasCompletedService = context.Bookings.Any(b =>
                                    b.UserID == review.UserID &&
                                    b.ChefID == review.ChefID &&
                                    b.Status == "Service Completed");

                                if (hasCompletedService)
                                {
                                    verifiedReviewIds.Add(review.ReviewID);
                                }
                            }

                            // Calculate average rating for verified reviews only
                            var verifiedReviews = reviews.Where(r => verifiedReviewIds.Contains(r.ReviewID)).ToList();
                            float verifiedRating = 0;

                            // With no verified reviews the rating stays 0 and the count 0.
                            if (verifiedReviews.Count > 0)
                            {
                                // Example: verified ratings 4, 5 and 5 average 4.667, which rounds
                                // to 4.7.
                                verifiedRating = (float)Math.Round(verifiedReviews.Average(r => r.Rating), 1);
                            }

                            chefViewModelList.Add(new ChefViewModel
                            {
                                chef = chef,
                                distance = distance,
                                IsMatchedToUserPreference = isMatched,
                                reviews = reviews,
                                VerifiedAverageRating = verifiedRating,
                                VerifiedReviewCount = verifiedReviews.Count,
                                chefspecialitiesassigned = chefSpecialityAssigned,
                                chefspecialities = chefspecialities
                            });
                        }
                    }
                }

                // If no chefs found in the area, indicate this in ViewBag
                if (chefViewModelList.Count == 0)
                {
                    // The flag is set only in the signed-in branch; the list is still returned,
                    // empty.
                    ViewBag.NoChefInArea = true;
                }

                return View(chefViewModelList);
            }
            else
            {
                // For guests or non-users, return all approved chefs without distance filtering
                foreach (var chef in chefsList)
                {
                    // Guest branch: the same per-chef steps as above, without location or
                    // preference checks.
                    var chefSpecialityAssigned = context.ChefSpecialityAssigned
                        .Where(a => a.ChefId == chef.ChefID)
                        .ToList();
                    var chefSpecialityIds = chefSpecialityAssigned.Select(a => a.SpecialityId).ToList();
                    // Five specialities are read here, one more than in the signed-in branch.
                    var chefspecialities = context.ChefSpeciality
                        .Where(s => chefSpecialityIds.Contains(s.Id))
                        .Take(5)
                        .ToList();
                    var reviews = context.Reviews.Where(r => r.ChefID == chef.ChefID && r.IsActive == true).ToList();

                    // Get list of verified review IDs (users who completed service)
                    List<int> verifiedReviewIds = new List<int>();
                    foreach (var review in reviews)
                    {
                        // Verified in the same way: the review's author must have a Service
                        // Completed booking with this chef.
                        bool hasCompletedService = context.Bookings.Any(b =>
                            b.UserID == review.UserID &&
                            b.ChefID == review.ChefID &&
                            b.Status == "Service Completed");

                        if (hasCompletedService)
                        {
                            verifiedReviewIds.Add(review.ReviewID);
                        }
                    }

                    // Calculate average rating for verified reviews only
                    var verifiedReviews = reviews.Where(r => verifiedReviewIds.Contains(r.ReviewID)).ToList();
                    float verifiedRating = 0;

                    if (verifiedReviews.Count > 0)
                    {
                        // Rounded to one decimal in the same way as the signed-in branch.
                        verifiedRating = (float)Math.Round(verifiedReviews.Average(r => r.Rating), 1);
                    }

                    chefViewModelList.Add(new ChefViewModel
                    {
                        chef = chef,
                        distance = -1, // Use -1 to indicate distance is not relevant
                        IsMatchedToUserPreference = false,
                        reviews = reviews,
                        VerifiedAverageRating = verifiedRating,
                        VerifiedReviewCount = verifiedReviews.Count,
                        chefspecialitiesassigned = chefSpecialityAssigned,
                        chefspecialities = chefspecialities
                    });
                }

                // Guests, chefs and admins get every approved chef, in database order.
                return View(chefViewModelList);
            }
        }

        /// <summary>
        /// Converts degrees to radians for the trigonometric calls below.
        /// </summary>
        private double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Haversine distance: the angle between two latitude and longitude points times a mean
        /// Earth radius, giving miles; argument order does not change the result.
        /// </summary>
        private double CalculateDistanceInMiles(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = DegreesToRadians(lat2 - lat1);
            double dLon = DegreesToRadians(lon2 - lon1);
            // The latitudes are converted after the differences are taken, because the differences
            // use the degree values.
            lat1 = DegreesToRadians(lat1);
            lat2 = DegreesToRadians(lat2);

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1) * Math.Cos(lat2) *
                       Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // c is the central angle in radians; Atan2 keeps it stable for very small and
            // near-opposite distances.
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return 3958.8 * c; // Earth's radius in miles
        }

        /// <summary>
        /// Returns up to six approved chefs whose ids appear in a comma-separated list, with only
        /// the fields a card needs, as JSON for GET requests.
        /// </summary>
        public JsonResult GetRecentChefs(string recentChefIds = "")
        {
            if (string.IsNullOrEmpty(recentChefIds))
            {
                // Null or empty input returns an empty JSON array without a query.
                return Json(new List<Chef>(), JsonRequestBehavior.AllowGet);
            }

            // Example: "3,7,12" becomes [3, 7, 12]; any non-numeric piece, including one left by a
            // trailing comma, makes int.Parse throw.
            var chefIdList = recentChefIds.Split(',')
                .Select(int.Parse)
                .ToList();

            // Unapproved or unknown ids are silently dropped, and with no ordering the result
            // order is not tied to the order of the list.
            var filteredChefs = context.Chefs
                .Where(c => chefIdList.Contains(c.ChefID) && c.IsApproved == true)
                .Select(c => new
                {
                    c.ChefID,
                    c.FirstName,
                    c.MiddleName,
                    c.LastName,
                    c.Pricing,
                    c.Image
                })
                .Take(6)
                .ToList();

            return Json(filteredChefs, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds the chef detail page: all specialities, visible reviews, the chef's bookings, the
        /// current user's own review, and the verified rating and count.
        /// </summary>
        public ActionResult ChefDetail(int id)
        {
            var userId = GetCookie("userId");
            var role = GetCookie("role");

            ViewBag.Id = id;
            ProjectViewModel model = new ProjectViewModel();
            // First throws for an unknown chef id.
            model.chef = context.Chefs.First(s => s.ChefID == id);

            // Get chef's specialities
            var chefSpecialityAssigned = context.ChefSpecialityAssigned
                .Where(a => a.ChefId == id)
                .ToList();
            var chefSpecialityIds = chefSpecialityAssigned.Select(a => a.SpecialityId).ToList();
            var chefspecialities = context.ChefSpeciality
                .Where(s => chefSpecialityIds.Contains(s.Id))
                .ToList();

            model.chefspecialitiesassigned = chefSpecialityAssigned;
            model.chefspecialities = chefspecialities;

            // Stays null for guests or when the cookie names no user, which disables the
            // own-review lookup below.
            int? userIntId = null;
            if (userId != null)
            {
                var user = context.User.FirstOrDefault(p => p.UserID == userId);
                if (user != null)
                {
                    userIntId = user.Id;
                }
            }

            // Check if user is a logged-in user (not chef or admin)
            if (userId != null && role == "User")
            {
                // A signed-in user sees active reviews plus their own review even if it is
                // inactive.
                model.reviews = context.Reviews
                    .Where(p => p.ChefID == id)
                    .Where(u => u.UserID == userIntId || u.IsActive == true)
                    .OrderByDescending(y => y.CreatedAt)
                    .ToList();
            }
            else
            {
                // Everyone else sees only active reviews, newest first.
                model.reviews = context.Reviews
                    .Where(p => p.ChefID == id)
                    .Where(y => y.IsActive == true)
                    .OrderByDescending(y => y.CreatedAt).ToList();
            }

            model.bookings = context.Bookings.Where(i => i.ChefID == id).OrderByDescending(y => y.CreatedAt).ToList();
            // This is the chef's UserID, unlike UserProfile where it is the user's.
            ViewBag.UserId = model.chef.UserID;

            // Check if the current user has already reviewed this chef
            if (userIntId != null)
            {
                // At most one review per user and chef is expected, since AddReview updates
                // instead of adding a second.
                var existingReview = context.Reviews.FirstOrDefault(r => r.ChefID == id && r.UserID == userIntId);
                ViewBag.MyReview = existingReview;
            }
            else
            {
                ViewBag.MyReview = null;
            }

            // Get review IDs for users who have completed a booking with this chef
            var verifiedReviewIds = new List<int>();

            // Same verification rule as the chef list, but over the reviews shown here, so a
            // user's own inactive review can count too.
            foreach (var review in model.reviews)
            {
                // Check if this review is from a user who completed a service with this chef
                bool hasCompletedService = context.Bookings.Any(b =>
                    b.UserID == review.UserID &&
                    b.ChefID == review.ChefID &&
                    b.Status == "Service Completed");

                if (hasCompletedService)
                {
                    verifiedReviewIds.Add(review.ReviewID);
                }
            }

            // The view can use these ids to mark individual reviews as verified.
            ViewBag.VerifiedReviewIds = verifiedReviewIds;

            // Calculate verified average rating (only from verified reviews)
            var verifiedReviews = model.reviews.Where(r => verifiedReviewIds.Contains(r.ReviewID)).ToList();
            float verifiedAverageRating = 0;

            if (verifiedReviews.Count > 0)
            {
                // Example: verified ratings 3 and 4 average 3.5, which stays 3.5 after rounding to
                // one decimal.
                verifiedAverageRating = (float)Math.Round(verifiedReviews.Average(r => r.Rating), 1);
            }

            ViewBag.VerifiedAverageRating = verifiedAverageRating;
            ViewBag.VerifiedReviewCount = verifiedReviews.Count;

            return View(model);
        }

        /// <summary>
        /// Creates a review or updates the user's existing one for the chef, then notifies; the
        /// chef is notified only for a new review.
        /// </summary>
        [CustomAuthorize("User")]
        [HttpPost]
        public ActionResult AddReview(ProjectViewModel model, int chfId)
        {
            // Get the currently logged-in user's ID from cookies
            var userId = GetCookie("userId");
            // First throws when the cookie names no user.
            var user = context.User.First(s => s.UserID == userId);
            int userIntId = user.Id;

            // Check if the user already has a review for this chef
            var existingReview = context.Reviews.FirstOrDefault(r => r.ChefID == chfId && r.UserID == userIntId);

            if (model.notification == null)
            {
                model.notification = new Notifications();
            }

            if (existingReview != null)
            {
                // Update the existing review
                existingReview.Rating = model.review.Rating;
                existingReview.ReviewText = model.review.ReviewText;
                existingReview.CreatedAt = DateTime.Now;
                existingReview.IsActive = true;

                context.SaveChanges();

                // Only the user gets a notice on update.
                model.notification.Title = "Review Submitted! ⭐";
                model.notification.Msg = $"You've already reviewed this Chef. Your review has been updated successfully!";
                model.notification.DateTime = DateTime.Now;
                model.notification.UserId = userIntId;
                model.notification.IsSeenUser = false;

                context.Notifications.Add(model.notification);
                context.SaveChanges();
            }
            else
            {
                // Add a new review
                model.review.UserID = userIntId;
                model.review.ChefID = chfId;

                model.review.CreatedAt = DateTime.Now;
                model.review.IsActive = true;
                context.Reviews.Add(model.review);
                // The review is committed before either notice is written.
                context.SaveChanges();

                model.notification.Title = "Review Submitted! ⭐";
                model.notification.Msg = $"Your review has been submitted successfully. Thank you for your feedback!";
                model.notification.DateTime = DateTime.Now;
                model.notification.UserId = userIntId;
                model.notification.IsSeenUser = false;
                context.Notifications.Add(model.notification);
                context.SaveChanges();

                model.notification.Title = "New Review Received! ⭐";
                // The chef notice names the reviewer by first and last name.
                model.notification.Msg = user.FirstName + " " + user.LastName + " has left a review for you. Check it in your dashboard!";
                // The object already saved for the user is retargeted to the chef by clearing
                // UserId and setting ChefId.
                model.notification.UserId = null;
                model.notification.ChefId = chfId;
                model.notification.IsSeenUser = false;

                context.Notifications.Add(model.notification);
                context.SaveChanges();
            }

            // Returns to the page that sent the form, usually the chef detail page, when the
            // browser supplies a referrer.
            if (Request.UrlReferrer != null)
            {
                return Redirect(Request.UrlReferrer.ToString());
            }
            else
            {
                // Fallback: redirect to a default page
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// Same data as UserProfile without payments: the cookie's user and their bookings, newest
        /// booking first.
        /// </summary>
        public ActionResult BookingList()
        {
            var UserId = GetCookie("userId");
            ProjectViewModel model = new ProjectViewModel();
            model.user = context.User.First(s => s.UserID == UserId);
            model.bookings = context.Bookings.Where(p => p.UserID == model.user.Id).OrderByDescending(y => y.BookingDate).ToList();
            ViewBag.UserId = model.user.UserID;
            return View(model);
        }
    }
}
