/*
 * Shared HTTP helpers for the tests: one client for every request and a sign-in that fetches the
 * profile cookie from the portal's login page. GET, POST and page helpers attach the given cookie
 * by hand.
 */
using System.Net;

namespace EventRegister1.Tests
{
    /// <summary>
    /// The site at 127.0.0.1:8080 and the member portal's sign-in stand-in at 127.0.0.1:5100.
    /// Redirects are not followed, so that tests can see them.
    /// </summary>
    public static class Site
    {
        /// <summary>
        /// With UseCookies off, nothing carries over between tests, and each request sends only the
        /// cookie string passed to it.
        /// </summary>
        static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            BaseAddress = new Uri("http://127.0.0.1:8080/")
        };

        /// <summary>Signs in at the sign-in page and returns the "profile" cookie it sets.</summary>
        public static async Task<string> SignIn(string account)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["Account"] = account, ["ReturnUrl"] = "/" });
            // An absolute URL overrides BaseAddress, so this post goes to port 5100.
            var response = await Client.PostAsync("http://127.0.0.1:5100/Account/Login", form);
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            // The login answer must set exactly one cookie. Its name=value part is what later
            // requests put in the Cookie header.
            return response.Headers.GetValues("Set-Cookie").Single().Split(';')[0];
        }

        public static Task<HttpResponseMessage> Get(string path, string cookie = null) =>
            Send(new HttpRequestMessage(HttpMethod.Get, path), cookie);

        public static Task<HttpResponseMessage> Post(string path, Dictionary<string, string> form, string cookie = null) =>
            Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(form) }, cookie);

        public static async Task<string> Page(string path, string cookie = null)
        {
            var response = await Get(path, cookie);
            // Page requires 200, so any redirect fails the calling test here.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        static Task<HttpResponseMessage> Send(HttpRequestMessage request, string cookie)
        {
            if (cookie != null)
                request.Headers.Add("Cookie", cookie);
            return Client.SendAsync(request);
        }
    }
}
