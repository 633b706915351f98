/*
 * Test helpers that drive the running site the way a browser would. Browser wraps an HttpClient
 * with its own cookie jar and no automatic redirects, so each test sees the 302 response and its
 * Location itself. Site builds ready accounts through the site's own register, login, checkout and
 * profile pages. Db runs a single-value SQL query directly against the PostgreSQL database to
 * check what the pages stored.
 */
using System.Net;
using System.Text.Json;
using Npgsql;

namespace TheChefDay.Tests
{
    // A browser on the started site (http://127.0.0.1:8080): keeps cookies, does not follow redirects.
    public class Browser
    {
        /// <summary>
        /// The container is shared with the handler, so cookies the site sets at Login are sent on
        /// every later request from this Browser.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();
        readonly HttpClient http;

        public Browser()
        {
            http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false })
            { BaseAddress = new Uri("http://127.0.0.1:8080") };
        }

        /// <summary>
        /// Reads the jar for the site's base address; a cookie that is absent gives null rather
        /// than an exception.
        /// </summary>
        public string Cookie(string name) => Cookies.GetCookies(http.BaseAddress)[name]?.Value;

        public HttpResponseMessage Get(string path) => http.GetAsync(path).Result;

        public string Page(string path)
        {
            var response = Get(path);
            // Page requires a 200 response, so it also fails on a redirect; use Get with Location
            // when a redirect is expected.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        // Posts a form; "file" holds an upload as its file name, its content made up here
        public HttpResponseMessage Post(string path, params (string name, string value)[] form)
        {
            var body = new MultipartFormDataContent();
            foreach (var (name, value) in form)
            {
                // Every file part carries the same five fixed bytes, and only the file name passed
                // in value differs between uploads.
                if (name == "file") body.Add(new ByteArrayContent(new byte[] { 37, 80, 68, 70, 45 }), "file", value);
                else body.Add(new StringContent(value), name);
            }
            return http.PostAsync(path, body).Result;
        }

        // Where a redirect sends the browser
        public static string Location(HttpResponseMessage response)
        {
            // Fails unless the response is a 302 Found; the returned Location is the path the site
            // sent, such as /Account/Login.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            return response.Headers.Location.ToString();
        }
    }

    public static class Site
    {
        public static Browser Register(string role, string password = "secret")
        {
            // Each call uses a new Guid email, so repeated registrations do not collide.
            var email = Guid.NewGuid().ToString("N") + "@test.local";
            var browser = new Browser();
            // Registration must redirect to Login; the login that follows sets the userId and role
            // cookies that this Browser keeps.
            Assert.Equal("/Account/Login", Browser.Location(browser.Post("/Account/Register",
                ("FirstName", "Test"), ("LastName", role), ("Email", email), ("Password", password), ("Role", role))));
            browser.Post("/Account/Login", ("Email", email), ("Password", password));
            return browser;
        }

        /// <summary>
        /// ChefId and UserId map the userId cookie, which holds the string account id, to the
        /// integer profile key that other pages expect.
        /// </summary>
        public static int ChefId(Browser chef) => Db.Scalar<int>("select \"ChefID\" from \"Chefs\" where \"UserID\" = @p0", chef.Cookie("userId"));

        public static int UserId(Browser user) => Db.Scalar<int>("select \"Id\" from \"User\" where \"UserID\" = @p0", user.Cookie("userId"));

        // Starts a card checkout for a plan, answers the Stripe stand-in's session id
        public static string StartCheckout(Browser chef, int plan)
        {
            // The site answers CreateCheckoutSession with JSON whose id property is the checkout
            // session id.
            var json = chef.Post("/Chef/CreateCheckoutSession/" + plan).Content.ReadAsStringAsync().Result;
            return JsonDocument.Parse(json).RootElement.GetProperty("id").GetString();
        }

        // The test's own call to the stand-in: the customer paid
        public static void Pay(string sessionId)
        {
            using (var http = new HttpClient())
                Assert.True(http.PostAsync("http://127.0.0.1:12111/test/checkout/sessions/" + sessionId + "/pay", null).Result.IsSuccessStatusCode);
        }

        // A chef with a paid plan, a price and a place, made through the site's own pages
        public static Browser ReadyChef(string lat = "40.7128", string lon = "-74.0060", string speciality = "1")
        {
            // Plan 1 is bought and paid for, so the chef has an active plan before the profile
            // edit.
            var chef = Register("Chef");
            var session = StartCheckout(chef, 1);
            Pay(session);
            chef.Get("/Chef/CheckoutSuccess/1?session_id=" + session);
            chef.Post("/Chef/EditChefDetail", ("chef.ChefID", ChefId(chef).ToString()), ("chef.FirstName", "Chef"),
                ("chef.LastName", "Near"), ("chef.Pricing", "100.00"), ("chef.Lat", lat), ("chef.Lon", lon), ("selectedSpecialities", speciality));
            return chef;
        }

        public static Browser LocatedUser(string lat, string lon, string preference = "1")
        {
            var user = Register("User");
            // Gives the user a name, a location and one preference, as the booking and review
            // tests need.
            user.Post("/User/EdituserDetail", ("user.Id", UserId(user).ToString()), ("user.FirstName", "Una"), ("user.LastName", "User"),
                ("user.Lat", lat), ("user.Lon", lon), ("SelectedPreferencesIds", preference));
            return user;
        }

        // Two days at the chef's $100; hdPrice holds one day's price, as the form does when its script has not run
        public static HttpResponseMessage Book(Browser user, int chefId, string date, Browser formOpenedBy = null) =>
            user.Post("/User/BookOrder", ("hdEvent", date), ("hdChef", chefId.ToString()), ("hdUser", UserId(formOpenedBy ?? user).ToString()),
                ("hdName", "Una"), ("hdPhone", "555"), ("hdAddress", "1 Main St"), ("hdPinCode", "10001"), ("hdDays", "2"), ("hdPrice", "100.00"));
    }

    public static class Db
    {
        public static T Scalar<T>(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection("Host=127.0.0.1;Database=thechefday;Username=thechefday;Password=thechefday"))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    // Parameters are named p0, p1 and so on in argument order, matching @p0, @p1
                    // in the SQL.
                    for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("p" + i, values[i]);
                    // ExecuteScalar reads the first column of the first row, and
                    // Convert.ChangeType turns it into T; for example, a PostgreSQL bigint from
                    // count(*) becomes an int.
                    return (T)Convert.ChangeType(command.ExecuteScalar(), typeof(T));
                }
            }
        }
    }
}
