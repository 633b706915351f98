/*
 * Serves the pages and form posts a logged-in chef uses: the profile dashboard, review and booking
 * lists, profile editing, accepting or declining bookings, supporting documents, and buying a plan
 * with a promo code or a Stripe Checkout payment. Most actions find the chef by reading the
 * "userId" cookie through GetCookie and looking up the Chefs row whose UserID matches it. Actions
 * that take a record id also require that record's chef to belong to that user. All actions share
 * one ApplicationDbContext field, so edits to loaded entities are saved by later SaveChanges
 * calls, including the one inside ActivatePlanForChef. A purchase goes from Pricing to
 * CreateCheckoutSession, then Stripe redirects to CheckoutSuccess or CheckoutCancel; only
 * CheckoutSuccess approves the chef and adds the Subscriptions row that ChefProfile needs before
 * it shows the dashboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TheChefDay.Models;
using Stripe;
using Stripe.Checkout;
using System.Configuration;

namespace TheChefDay.Controllers
{
    /// <summary>
    /// The custom attribute covers every action in the class; Pricing is the only action marked
    /// with AllowAnonymousCustom, and it has a separate branch for requests without a userId
    /// cookie.
    /// </summary>
    [CustomAuthorize("Chef")]
    public class ChefController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by every action and by ActivatePlanForChef.
        /// Entities fetched through it stay tracked, so any SaveChanges on it persists all pending
        /// edits made to them, such as IsApproved set before ActivatePlanForChef saves.
        /// </summary>
        ApplicationDbContext context = new ApplicationDbContext();
        /// <summary>
        /// Returns the named cookie's value, or null when the request has no such cookie. Some
        /// callers check for null or empty before querying; others rely on the chef lookup finding
        /// no row.
        /// </summary>
        private string GetCookie(string key)
        {
            var cookie = Request.Cookies[key];
            return cookie?.Value;
        }
        /// <summary>
        /// Lists the signed-in chef's reviews, newest CreatedAt first, and sends a user with no
        /// Chefs row to Pricing. Unlike ChefProfile, it does not check approval or an active
        /// subscription.
        /// </summary>
        public ActionResult UserReviews()
        {
            string UserId = GetCookie("userId");

            var chef = context.Chefs.FirstOrDefault(s => s.UserID == UserId);
            if (chef == null) return RedirectToAction("Pricing");
            var projmodel = new ProjectViewModel
            {
                reviews = context.Reviews
                   .Where(i => i.ChefID == chef.ChefID)
                   .OrderByDescending(y => y.CreatedAt)
                   .ToList()
            };
            return View(projmodel);
        }

        /// <summary>
        /// Same lookup and redirect as UserReviews, but lists the chef's bookings, newest first.
        /// </summary>
        public ActionResult ChefBookings()
        {
            string UserId = GetCookie("userId");

            var chef = context.Chefs.FirstOrDefault(s => s.UserID == UserId);
            if (chef == null) return RedirectToAction("Pricing");
            var projmodel = new ProjectViewModel
            {
                bookings = context.Bookings
                     .Where(p => p.ChefID == chef.ChefID)
                     .OrderByDescending(y => y.CreatedAt)
                     .ToList()
            };
            return View(projmodel);
        }

        /// <summary>
        /// Builds the dashboard only when three conditions hold: a Chefs row exists for the cookie
        /// user, IsApproved is true, and a subscription has an EDate of now or later. If any
        /// condition fails, the user goes to Pricing. Documents are loaded only on the success
        /// path, sorted by Title.
        /// </summary>
        public ActionResult ChefProfile()
        {
            var projmodel = new ProjectViewModel();
            string UserId = GetCookie("userId");

            var chef = context.Chefs.FirstOrDefault(s => s.UserID == UserId);
            if (chef != null && chef.IsApproved == true)
            {
                projmodel.chef = chef;
                projmodel.reviews = context.Reviews
                      .Where(i => i.ChefID == chef.ChefID)
                      .OrderByDescending(y => y.CreatedAt)
                      .ToList();
                projmodel.bookings = context.Bookings
                     .Where(p => p.ChefID == chef.ChefID)
                     .OrderByDescending(y => y.CreatedAt)
                     .ToList();
                projmodel.payments = context.Payments
                    .Where(r => r.ChefId == chef.ChefID)
                     .OrderByDescending(y => y.PaymentDate)
                     .ToList();
                projmodel.subscriptions = context.Subscriptions
                     .Where(s => s.ChefId == chef.ChefID)
                     .OrderByDescending(y => y.SDate)
                     .ToList();

                // This filter runs in memory on the list already loaded. Among the subscriptions
                // still running (EDate at or after now), it picks the one ending last. Example:
                // rows ending last month and in ten months give the ten-month one. If every row
                // has ended, the result is null and the chef is redirected.
                var activeSubscription = projmodel.subscriptions
                     .Where(sub => sub.EDate >= DateTime.Now)
                     .OrderByDescending(sub => sub.EDate)
                     .FirstOrDefault();
                if (activeSubscription != null)
                {
                    projmodel.subscription = activeSubscription;

                    // FirstOrDefault, so a PlanId with no matching plan leaves subscriptionplan
                    // null instead of failing the page.
                    projmodel.subscriptionplan = context.SubscriptionPlan.FirstOrDefault(s => s.Id == activeSubscription.PlanId);
                    projmodel.chefdocuments = context.ChefDocuments
                        .Where(d => d.ChefId == chef.ChefID)
                        .OrderBy(d => d.Title)
                        .ToList();
                    ViewBag.UserId = chef.UserID;
                    return View(projmodel);

                }
                else
                {
                    return RedirectToAction("Pricing");
                }
              
            }
            else
            {
                return RedirectToAction("Pricing");
            }
        }


        /// <summary>
        /// First throws when no chef has this id for the cookie user, so an id from another account
        /// fails the request instead of showing that chef. SelectedSpecialityIds holds the ids
        /// already assigned, so the form can mark them among all ChefSpeciality rows.
        /// </summary>
        public ActionResult EditChefDetail(int id)
        {
            string UserId = GetCookie("userId");
            var chef = context.Chefs.First(p => p.ChefID == id && p.UserID == UserId);

            var chefspecialities = context.ChefSpeciality.ToList();

            var chefsalreadyspecialities = context.ChefSpecialityAssigned
                .Where(a => a.ChefId == id)
                .Select(a => a.SpecialityId)
                .ToList();

            var projmodel = new ProjectViewModel
            {
                chef = chef,
                chefspecialities = chefspecialities,
                SelectedSpecialityIds = chefsalreadyspecialities
            };
            return View(projmodel);
        }
        /// <summary>
        /// Handles the edit form. It reloads the chef with the same id-plus-owner check, optionally
        /// replaces the image, copies the editable fields and syncs speciality assignments, then
        /// commits everything with one SaveChanges.
        /// </summary>
        [HttpPost]
        public ActionResult EditChefDetail(ProjectViewModel model, int?[] selectedSpecialities, FormCollection collection, HttpPostedFileBase file)
        {
            int chefId = model.chef.ChefID;
            string UserId = GetCookie("userId");
            var chef = context.Chefs.First(p => p.ChefID == chefId && p.UserID == UserId);
            // A file with any other extension is ignored without an error, and the stored Image
            // stays as it was. The GUID name keeps uploads from overwriting each other. The path
            // is stored with a "../../" prefix, not as a server path.
            if (file != null && new[] { ".png", ".jpg", ".jpeg", ".gif" }.Contains(Path.GetExtension(file.FileName), StringComparer.OrdinalIgnoreCase))
            {
                //saving file
                string fileextension = Path.GetExtension(file.FileName);
                string filename = Guid.NewGuid().ToString() + fileextension;
                var filepath = Path.Combine(Server.MapPath("~/Images/"), filename);
                file.SaveAs(filepath);
                chef.Image = "../../Images/" + filename;
            }


            // Only these fields come from the posted model; other columns, such as UserID and
            // IsApproved, keep their database values.
            chef.LastName = model.chef.LastName;
            chef.MiddleName = model.chef.MiddleName;
            chef.FirstName = model.chef.FirstName;
            chef.Bio = model.chef.Bio;
            chef.Pricing = model.chef.Pricing;
            chef.Language = model.chef.Language;
            chef.ExperienceYears = model.chef.ExperienceYears;
            chef.Address = model.chef.Address;
            chef.Lat = model.chef.Lat;
            chef.Lon = model.chef.Lon;
            chef.PinCode = model.chef.PinCode;
            chef.Phone = model.chef.Phone;
            chef.CuisineSpecialty = model.chef.CuisineSpecialty;

            // Syncs assignments by set difference instead of deleting all of them and re-adding.
            // Example: existing {1,2,3} and selected {2,4} remove 1 and 3, add 4 and leave 2
            // untouched. A null array (nothing ticked) becomes an empty list, which removes every
            // assignment. Except also drops duplicates, so a repeated id is added only once.
            var existingSpecialities = context.ChefSpecialityAssigned
                                 .Where(a => a.ChefId == chefId)
                                 .Select(a => a.SpecialityId).ToList();
            var selectedSpecialitiesList = selectedSpecialities != null ? selectedSpecialities.Select(s => s.Value).ToList() : new List<int>();
            var specialitiesToRemove = existingSpecialities.Except(selectedSpecialitiesList).ToList();
            foreach (var specId in specialitiesToRemove)
            {
                // First is used here because each id came from this chef's own assignment rows
                // loaded just above.
                var assignmentToRemove = context.ChefSpecialityAssigned
                                .First(a => a.ChefId == chefId && a.SpecialityId == specId);
                context.ChefSpecialityAssigned.Remove(assignmentToRemove);
            }
            var specialitiesToAdd = selectedSpecialitiesList.Except(existingSpecialities).ToList();
            foreach (var specId in specialitiesToAdd)
            {
                context.ChefSpecialityAssigned.Add(new ChefSpecialityAssigned
                {
                    ChefId = chefId,
                    SpecialityId = specId
                });
            }
            // Profile fields, the image path, removals and additions are committed together in
            // this single save.
            context.SaveChanges();
            return RedirectToAction("ChefProfile");
        }

        /// <summary>
        /// The plan list is always loaded, ordered by Id. With a userId cookie, the view also gets
        /// the chef and that chef's most recent subscription by SDate, whether or not it has
        /// expired. IsGuest depends only on the cookie being present, not on a Chefs row existing.
        /// The Stripe publishable key is passed to the view through ViewBag.
        /// </summary>
        [CustomAuthorizeAttribute.AllowAnonymousCustom]
        public ActionResult Pricing()

        {
            var model = new ProjectViewModel();
            var userId = GetCookie("userId");
            model.subscriptionplans = context.SubscriptionPlan.OrderBy(p=>p.Id).ToList();
            if (!String.IsNullOrEmpty(userId))
            {
                model.chef = context.Chefs.FirstOrDefault(i => i.UserID == userId);
                if (model.chef != null)
                {
                    model.subscription = context.Subscriptions.OrderByDescending(i => i.SDate).FirstOrDefault(f => f.ChefId == model.chef.ChefID);
                }
                ViewBag.IsGuest = false;
            }
            else
            {
                ViewBag.IsGuest = true;
            }

            ViewBag.StripePublishableKey = ConfigurationManager.AppSettings["StripePublishableKey"];

            return View(model);
        }
        /// <summary>
        /// Forwards the plan id and the session_id query value to CheckoutSuccess, which performs
        /// the payment check. Without a userId cookie, the user is sent to Login instead.
        /// </summary>
        public ActionResult PaymentCompleted(int id)
        {
            string UserId = GetCookie("userId");

            if (UserId != null)
            {
                // Approve and activate the plan only once the checkout session shows it was paid
                return CheckoutSuccess(id, Request.QueryString["session_id"]);
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }

        }
        /// <summary>
        /// Adds a Subscriptions row that starts now, with EDate derived from the plan's Duration
        /// text. First throws if planId matches no plan. Because it uses the shared context, its
        /// SaveChanges also commits any pending edits on chef.
        /// </summary>
        private void ActivatePlanForChef(Chef chef, int planId)
        {
            
            var subplan = context.SubscriptionPlan.First(d => d.Id == planId);
            var subscription = new Subscriptions();
            subscription.PlanId = planId;
            subscription.ChefId = chef.ChefID;
            subscription.SDate = DateTime.Now;
            
           // Only these exact Duration strings set EDate. Any other text leaves EDate at its
           // default, so that subscription never passes ChefProfile's EDate >= now test. AddMonths
           // clamps to the last valid day, so a start on the 31st plus one month can end on the
           // 30th or earlier.
           if (subplan.Duration == "1 Month")
            {
                subscription.EDate= subscription.SDate.AddMonths(1);
            }
            else if (subplan.Duration == "2 Months")
            {
                subscription.EDate = subscription.SDate.AddMonths(2);
            }
            else if (subplan.Duration == "3 Months")
            {
                subscription.EDate = subscription.SDate.AddMonths(3);
            }
            else if (subplan.Duration == "6 Months")
            {
                subscription.EDate = subscription.SDate.AddMonths(6);
            }
            else if (subplan.Duration == "1 Year")
            {
                subscription.EDate = subscription.SDate.AddYears(1);
            }
            else if (subplan.Duration == "2 Years")
            {
                subscription.EDate = subscription.SDate.AddYears(2);
            }
            context.Subscriptions.Add(subscription);
            context.SaveChanges();
        }

        /// <summary>
        /// Loads the booking only if its chef belongs to the cookie user; otherwise First throws.
        /// It also throws when the booking's customer is missing from User. chefs is a list holding
        /// just that booking's chef. Any is checked before First, so payment stays null for a
        /// booking with no payment.
        /// </summary>
        public ActionResult BookingDetails(int id)
        {
            string UserId = GetCookie("userId");
            var model = new ProjectViewModel();
            model.booking = context.Bookings.First(p => p.BookingID == id && context.Chefs.Any(c => c.ChefID == p.ChefID && c.UserID == UserId));

            model.chefs = context.Chefs.Where(o => o.ChefID == model.booking.ChefID).ToList();
            model.user = context.User.First(p => p.Id == model.booking.UserID);
            if (context.Payments.Any(p => p.BookingID == id))
            {
                model.payment = context.Payments.First(p => p.BookingID == id);
            }


            return View(model);
        }
        /// <summary>
        /// The booking status is set to "Declined" and committed before any notification is
        /// written, so the status change stands even if a later notification save throws.
        /// </summary>
        [HttpPost]
        public ActionResult DeclineOrder(int id)
        {
            string UserId = GetCookie("userId");
            var booking = context.Bookings.First(p => p.BookingID == id && context.Chefs.Any(c => c.ChefID == p.ChefID && c.UserID == UserId));
            booking.Status = "Declined";
            context.SaveChanges();


            // The first notification targets the customer through UserId. The block below then
            // retargets the same object to the chef by clearing UserId and setting ChefId, before
            // adding and saving again.
            var notification = new Notifications();
            notification.Title = "Booking Declined! ⛔";
            notification.Msg = $"Booking #{booking.BookingID} was declined by the chef. Try another chef or contact support.";
            notification.DateTime = DateTime.Now;
            notification.UserId = booking.UserID;
            notification.IsSeenUser = false;
            context.Notifications.Add(notification);
            context.SaveChanges();

            notification.Title = "Booking Declined! ⛔";
            notification.Msg = $"You have successfully declined the booking #{booking.BookingID}. The customer has been notified.";
            notification.UserId = null;
            notification.ChefId = booking.ChefID;
            notification.IsSeenUser = false;
            context.Notifications.Add(notification);
            context.SaveChanges();


            return RedirectToAction("ChefProfile");
        }

        /// <summary>
        /// Follows the same flow as DeclineOrder, setting the status to "Booking Confirmed" and
        /// using confirmation messages.
        /// </summary>
        [HttpPost]
        public ActionResult AcceptOrder(int id)
        {
            string UserId = GetCookie("userId");
            var booking = context.Bookings.First(p => p.BookingID == id && context.Chefs.Any(c => c.ChefID == p.ChefID && c.UserID == UserId));
            booking.Status = "Booking Confirmed";
            context.SaveChanges();


            var notification = new Notifications();
            notification.Title = "Booking Confirmed! ✅";
            notification.Msg = $"Your booking #{booking.BookingID} has been confirmed by the chef. Get ready for your service!";
            notification.DateTime = DateTime.Now;
            notification.UserId = booking.UserID;
            notification.IsSeenUser = false;
            context.Notifications.Add(notification);
            context.SaveChanges();

            notification.Title = "Booking Confirmed! ✅";
            notification.Msg = $"You have confirmed booking #{booking.BookingID}. Prepare for the service!";
            notification.UserId = null;
            notification.ChefId = booking.ChefID;
            notification.IsSeenUser = false;
            context.Notifications.Add(notification);
            context.SaveChanges();


            return RedirectToAction("ChefProfile");
        }


        /// <summary>
        /// Grants a one-year subscription for an unused promo code. Checks run in order: cookie,
        /// chef row, code exists, code unused. Each failure stores a message in
        /// TempData["PromoError"] and returns to Pricing. Marking the code used, adding the
        /// subscription and approving the chef share one SaveChanges, so they commit together.
        /// </summary>
        [HttpPost]
        public ActionResult RedeemPromoCode(string code)
        {
            string userId = GetCookie("userId");
            if (string.IsNullOrEmpty(userId))
            {
                TempData["PromoError"] = "You must be logged in as a chef to redeem a promo code.";
                return RedirectToAction("Pricing");
            }

            var chef = context.Chefs.FirstOrDefault(c => c.UserID == userId);
            if (chef == null)
            {
                TempData["PromoError"] = "Chef not found.";
                return RedirectToAction("Pricing");
            }

            var promo = context.PromoCodes.FirstOrDefault(p => p.Code == code);
            if (promo == null)
            {
                TempData["PromoError"] = "Promo code not found.";
                return RedirectToAction("Pricing");
            }
            if (promo.IsUsed)
            {
                TempData["PromoError"] = "This promo code has already been used.";
                return RedirectToAction("Pricing");
            }

            // Mark promo code as used
            promo.IsUsed = true;
            var subscription = new Subscriptions();
            // The plan id and the one-year length are fixed here rather than read from the promo
            // code or SubscriptionPlan, so ActivatePlanForChef's Duration mapping is not involved.
            subscription.PlanId = 4;
            subscription.ChefId = chef.ChefID;
            subscription.SDate = DateTime.Now;
            subscription.EDate = subscription.SDate.AddYears(1);
            context.Subscriptions.Add(subscription);
            chef.IsApproved = true;
            context.SaveChanges();
            // Clears any error left by an earlier failed attempt before setting the success
            // message.
            TempData["PromoError"] = null;
            TempData["PromoSuccess"] = "Promo code applied! You have received a free 1-year subscription.";
            return RedirectToAction("SubscriptionConfirmation", "Home");

        }
        /// <summary>
        /// Every outcome, including exceptions, returns JSON carrying either id (the Stripe
        /// Checkout session id) or error, never an HTTP error status. Missing cookie, chef or plan
        /// each produce a distinct error code.
        /// </summary>
        [HttpPost]
        public ActionResult CreateCheckoutSession(int id)
        {
            try
            {
                string userId = GetCookie("userId");
                if (string.IsNullOrEmpty(userId)) return Json(new { error = "not_authenticated" });

                var chef = context.Chefs.FirstOrDefault(c => c.UserID == userId);
                if (chef == null) return Json(new { error = "chef_not_found" });

                var plan = context.SubscriptionPlan.FirstOrDefault(p => p.Id == id);
                if (plan == null) return Json(new { error = "plan_not_found" });

                // StripeConfiguration is static, so the secret key set here applies to every
                // Stripe call in the process, not just this request.
                StripeConfiguration.ApiKey = ConfigurationManager.AppSettings["StripeSecretKey"];

                // Stripe needs absolute URLs. The literal {CHECKOUT_SESSION_ID} placeholder is
                // appended after Url.Action so it is not URL-encoded; Stripe replaces it with the
                // session id, which CheckoutSuccess receives as session_id. The cancel URL is made
                // absolute by the protocol overload of Url.Action.
                var baseUrl = Request.Url.GetLeftPart(UriPartial.Authority);
                var successUrl = baseUrl + Url.Action("CheckoutSuccess", "Chef", new { id = id }) + "?session_id={CHECKOUT_SESSION_ID}";
                var cancelUrl = Url.Action("CheckoutCancel", "Chef", null, Request.Url.Scheme);

                // Stripe takes amounts in the smallest currency unit, which is cents for usd. For
                // example, a Price of 25 becomes 2500. The cast drops any fraction left after
                // multiplying by 100.
                long unitAmount = (long)(plan.Price * 100);

                // Payment mode means a one-time charge. The single line item is priced inline from
                // the plan's Header, Desc and amount, so no Stripe product or price object has to
                // exist beforehand.
                var options = new SessionCreateOptions
                {
                    Mode = "payment",
                    SuccessUrl = successUrl,
                    CancelUrl = cancelUrl,
                    LineItems = new List<SessionLineItemOptions>
            {
                new SessionLineItemOptions
                {
                    Quantity = 1,
                    PriceData = new SessionLineItemPriceDataOptions
                    {
                        Currency = "usd",
                        UnitAmount = unitAmount,
                        ProductData = new SessionLineItemPriceDataProductDataOptions
                        {
                            Name = plan.Header,
                            Description = plan.Desc
                        }
                    }
                }
            }
                };

                var service = new SessionService();
                var session = service.Create(options);

                return Json(new { id = session.Id });
            }
            catch (Exception ex)
            {
                return Json(new { error = ex.Message });
            }
        }

        
        /// <summary>
        /// Reached through Stripe's redirect or through PaymentCompleted, with the plan id and
        /// session id. It retrieves the session using the secret key and counts it as paid when
        /// PaymentStatus is "paid". Only a paid session approves the chef, adds a notification and
        /// activates the plan. An unpaid session, or any exception such as from a missing or
        /// unknown session_id, sets PromoError and returns to Pricing.
        /// </summary>
        public ActionResult CheckoutSuccess(int id, string session_id)
        {
            try
            {
                string userId = GetCookie("userId");
                if (string.IsNullOrEmpty(userId)) return RedirectToAction("Login", "Account");

                var chef = context.Chefs.FirstOrDefault(c => c.UserID == userId);
                if (chef == null) return RedirectToAction("Pricing");

                StripeConfiguration.ApiKey = ConfigurationManager.AppSettings["StripeSecretKey"];

                var sessionService = new SessionService();
                var session = sessionService.Get(session_id);
                bool paid = string.Equals(session.PaymentStatus, "paid", StringComparison.OrdinalIgnoreCase);
                // Fallback for a session whose PaymentStatus is not "paid" but which carries a
                // PaymentIntent; that intent's "succeeded" status then decides.
                if (!paid && !string.IsNullOrEmpty(session.PaymentIntentId))
                {
                    var piService = new PaymentIntentService();
                    var pi = piService.Get(session.PaymentIntentId);
                    paid = string.Equals(pi.Status, "succeeded", StringComparison.OrdinalIgnoreCase);
                }

                if (paid)
                {
                    // Two saves happen in this path. The first commits approval and the
                    // notification; then ActivatePlanForChef saves the subscription. If the plan
                    // lookup inside it throws, the approval has already been stored.
                    chef.IsApproved = true;
                    var notification = new Notifications();
                    notification.Title = "Payment Completed! ✅";
                    notification.Msg = "Your payment has been successfully processed. Check your dashboard for details.";
                    notification.DateTime = DateTime.Now;
                    notification.ChefId = chef.ChefID;
                    notification.IsSeenChef = false;
                    context.Notifications.Add(notification);
                    context.SaveChanges();
                    ActivatePlanForChef(chef, id);
                    return RedirectToAction("SubscriptionConfirmation", "Home");
                }
            }
            catch (Exception ex)
            {
                TempData["PromoError"] = ex.Message;
                return RedirectToAction("Pricing");
            }

            // Reached only when neither the session nor its PaymentIntent reports a completed
            // payment.
            TempData["PromoError"] = "Payment not completed.";
            return RedirectToAction("Pricing");
        }

        /// <summary>
        /// Target of Stripe's cancel URL; it only sets the message and returns to Pricing, writing
        /// nothing to the database.
        /// </summary>
        public ActionResult CheckoutCancel()
        {
            TempData["PromoError"] = "Payment canceled.";
            return RedirectToAction("Pricing");
        }

        /// <summary>
        /// Uploads a supporting document for the chef matching both chefId and the cookie user.
        /// Checks run in order: owner match, non-empty file, then allowed extension (PDF or image).
        /// Each failure sets DocError. Every outcome, exceptions included, returns to ChefProfile.
        /// </summary>
        [HttpPost]
        public ActionResult AddChefDocument(int chefId, string title, HttpPostedFileBase file)
        {
            try
            {
                string userId = GetCookie("userId");
                var chef = context.Chefs.FirstOrDefault(c => c.ChefID == chefId && c.UserID == userId);
                if (chef == null)
                {
                    TempData["DocError"] = "Chef not found.";
                    return RedirectToAction("ChefProfile");
                }

                if (file == null || file.ContentLength == 0)
                {
                    TempData["DocError"] = "Please select a file.";
                    return RedirectToAction("ChefProfile");
                }

                var extension = Path.GetExtension(file.FileName);
                var allowed = new[] { ".pdf", ".png", ".jpg", ".jpeg", ".gif" };

                if (!allowed.Contains(extension, StringComparer.OrdinalIgnoreCase))
                {
                    TempData["DocError"] = "Only PDF or image files are allowed.";
                    return RedirectToAction("ChefProfile");
                }

                // The folder is created on first use, since SaveAs cannot write into a directory
                // that does not exist.
                var directory = Server.MapPath("~/Images/ChefDocs/");
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var filename = Guid.NewGuid().ToString() + extension;
                var path = Path.Combine(directory, filename);
                file.SaveAs(path);

                var docRecord = new ChefDocuments
                {
                    ChefId = chef.ChefID,
                    Title = title,
                    File = "../../Images/ChefDocs/" + filename
                };

                context.ChefDocuments.Add(docRecord);
                context.SaveChanges();

                TempData["DocSuccess"] = "Document uploaded.";
            }
            catch (Exception ex)
            {
                TempData["DocError"] = ex.Message;
            }

            return RedirectToAction("ChefProfile");
        }

        /// <summary>
        /// Updates a document whose chef belongs to the cookie user. The title is always replaced,
        /// and a new file is optional.
        /// </summary>
        [HttpPost]
        public ActionResult EditChefDocument(int id, string title, HttpPostedFileBase file)
        {
            try
            {
                string userId = GetCookie("userId");
                var doc = context.ChefDocuments.FirstOrDefault(d => d.Id == id && context.Chefs.Any(c => c.ChefID == d.ChefId && c.UserID == userId));
                if (doc == null)
                {
                    TempData["DocError"] = "Document not found.";
                    return RedirectToAction("ChefProfile");
                }

                // Update title
                doc.Title = title;

                // If a new file is provided, replace the stored file
                if (file != null && file.ContentLength > 0)
                {
                    var extension = Path.GetExtension(file.FileName);
                    var allowed = new[] { ".pdf", ".png", ".jpg", ".jpeg", ".gif" };

                    // Returning here skips SaveChanges, so the title assigned above is not saved
                    // either.
                    if (!allowed.Contains(extension, StringComparer.OrdinalIgnoreCase))
                    {
                        TempData["DocError"] = "Only PDF or image files are allowed.";
                        return RedirectToAction("ChefProfile");
                    }

                    var directory = Server.MapPath("~/Images/ChefDocs/");
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // The new file is written before the old one is removed. If SaveAs throws, the
                    // old file and the record stay as they were.
                    var filename = Guid.NewGuid().ToString() + extension;
                    var path = Path.Combine(directory, filename);
                    file.SaveAs(path);

                    // Delete old file from disk (best effort)
                    try
                    {
                        if (!string.IsNullOrEmpty(doc.File))
                        {
                            // Converts the stored page-relative path into an app-relative one for
                            // MapPath, so "../../Images/ChefDocs/a.pdf" becomes
                            // "~/Images/ChefDocs/a.pdf". Errors here are swallowed, so the record
                            // still points to the new file.
                            var oldRelative = doc.File.Replace("../../", "~/");
                            var oldPath = Server.MapPath(oldRelative);
                            if (System.IO.File.Exists(oldPath)) System.IO.File.Delete(oldPath);
                        }
                    }
                    catch { }

                    doc.File = "../../Images/ChefDocs/" + filename;
                }

                context.SaveChanges();
                TempData["DocSuccess"] = "Document updated.";
            }
            catch (Exception ex)
            {
                TempData["DocError"] = ex.Message;
            }

            return RedirectToAction("ChefProfile");
        }

        /// <summary>
        /// Checks ownership the same way as EditChefDocument. The file is deleted first, with
        /// failures ignored, then the record, so a file that cannot be deleted does not block
        /// removing the entry.
        /// </summary>
        [HttpPost]
        public ActionResult DeleteChefDocument(int id)
        {
            try
            {
                string userId = GetCookie("userId");
                var doc = context.ChefDocuments.FirstOrDefault(d => d.Id == id && context.Chefs.Any(c => c.ChefID == d.ChefId && c.UserID == userId));
                if (doc == null)
                {
                    TempData["DocError"] = "Document not found.";
                    return RedirectToAction("ChefProfile");
                }

                // Delete file from disk (best effort)
                try
                {
                    if (!string.IsNullOrEmpty(doc.File))
                    {
                        // Same "../../" to "~/" conversion as in EditChefDocument, so MapPath gets
                        // an app-relative path.
                        var relative = doc.File.Replace("../../", "~/");
                        var path = Server.MapPath(relative);
                        if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
                    }
                }
                catch { }

                context.ChefDocuments.Remove(doc);
                context.SaveChanges();
                TempData["DocSuccess"] = "Document deleted.";
            }
            catch (Exception ex)
            {
                TempData["DocError"] = ex.Message;
            }

            return RedirectToAction("ChefProfile");
        }
    }
}
