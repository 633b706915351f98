/*
 * End-to-end checks of the account pages against the running site, done through Browser and Site
 * and by querying the database directly with Db. They cover registering and logging in for each
 * role, the redirects and cookies that follow, the refusal of bad input, and the role gate on chef
 * and user pages.
 */
namespace TheChefDay.Tests
{
    public class AccountTests
    {
        [Theory]
        [InlineData("Chef", "/Chef/ChefProfile")]
        [InlineData("User", "/User/Chefs")]
        public void RegisteredPersonLogsInWithRoleCookieAndLandsOnRolePage(string role, string landing)
        {
            var email = Guid.NewGuid() + "@test.local";
            var browser = new Browser();
            browser.Post("/Account/Register", ("FirstName", "Lee"), ("LastName", "Ray"), ("Email", email), ("Password", "pw"), ("Role", role));
            // Table names are quoted because PostgreSQL folds unquoted names to lower case, and
            // these tables keep mixed-case names.
            var table = role == "Chef" ? "\"Chefs\"" : "\"User\"";

            Assert.Equal(landing, Browser.Location(browser.Post("/Account/Login", ("Email", email), ("Password", "pw"))));
            Assert.Equal(role, browser.Cookie("role"));
            Assert.Equal(1, Db.Scalar<int>("select count(*) from " + table + " where \"UserID\" = @p0", browser.Cookie("userId")));

            browser.Get("/Account/Logout");
            // Logout leaves the cookies expired and empty, so either a null or an empty value
            // counts as gone.
            Assert.True(string.IsNullOrEmpty(browser.Cookie("userId")));
            Assert.True(string.IsNullOrEmpty(browser.Cookie("role")));
        }

        [Fact]
        public void WrongPasswordEmptyFieldAndTakenEmailAreRefused()
        {
            var email = Guid.NewGuid() + "@test.local";
            var browser = new Browser();
            browser.Post("/Account/Register", ("FirstName", "A"), ("LastName", "B"), ("Email", email), ("Password", "right"), ("Role", "User"));

            var taken = browser.Post("/Account/Register", ("FirstName", "A"), ("LastName", "B"), ("Email", email), ("Password", "x"), ("Role", "Chef"));
            Assert.Contains("This email is already registered.", taken.Content.ReadAsStringAsync().Result);
            // "wrong" fails at the password check, while "" is refused by the empty-field check
            // before any sign-in is attempted.
            foreach (var password in new[] { "wrong", "" })
            {
                var page = browser.Post("/Account/Login", ("Email", email), ("Password", password)).Content.ReadAsStringAsync().Result;
                Assert.Contains("Invalid email or password.", page);
            }
            Assert.Null(browser.Cookie("userId"));
            Assert.Null(browser.Cookie("role"));
        }

        [Fact]
        public void RoleGateSendsGuestsAndWrongRoleToLoginButPricingStaysOpen()
        {
            Assert.Equal("/Account/Login", Browser.Location(new Browser().Get("/Chef/ChefProfile")));
            // A logged-in User asking for a chef page and a Chef asking for a user page are both
            // redirected, not only guests.
            Assert.Equal("/Account/Login", Browser.Location(Site.Register("User").Get("/Chef/ChefBookings")));
            Assert.Equal("/Account/Login", Browser.Location(Site.Register("Chef").Get("/User/UserProfile")));
            Site.Register("User").Page("/Chef/Pricing");
        }

        [Fact]
        public void HomePageIsServed()
        {
            Assert.Contains("Find a chef", new Browser().Page("/"));
        }
    }
}
