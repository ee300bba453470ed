/*
 * Follows members through sign-in. An anonymous visitor is sent on to the portal's sign-in page, a
 * signed-in member goes from Login to Apply, a member with no profile row goes back to Login, and
 * Logout expires the profile cookie.
 */
using System.Net;

namespace EventRegister1.Tests
{
    public class MemberTests
    {
        [Fact]
        public async Task AnAnonymousVisitorIsSentFromTheInfoPagesLinkToLoginWhichLinksToTheSignInPage()
        {
            var response = await Site.Get("home/apply/reading-2027");
            // The client never follows redirects, so the first hop from the apply link is followed
            // by hand and only the second Location is checked.
            response = await Site.Get(response.Headers.Location.ToString());
            Assert.Equal("/Home/Login/reading-2027", response.Headers.Location.ToString());

            var page = await Site.Page("Home/Login/reading-2027");
            // ReturnUrl is the absolute apply URL, percent-encoded with lower-case hex, so the
            // portal sends the member back to Apply.
            Assert.Contains("http://127.0.0.1:5100/Account/Login?ReturnUrl=http%3a%2f%2f127.0.0.1%3a8080%2fhome%2fapply%2freading-2027", page);
        }

        [Fact]
        public async Task ASignedInMemberGoesFromLoginToApplyWithTheirPhonesAndTheSessionsByDate()
        {
            var cookie = await Site.SignIn("ben");
            var response = await Site.Get("Home/Login/reading-2027", cookie);
            Assert.Equal("/Home/Apply/reading-2027", response.Headers.Location.ToString());

            var page = await Site.Page("Home/Apply/reading-2027", cookie);
            Assert.Contains("阿斌（ben@example.com）住家電話：04-2222-3333 手機：0933-222-111", page);
            // Each date heading and session name must be found, and their positions must ascend,
            // so sessions appear under their dates in date order.
            var order = new[] { "<h2>2027-01-16</h2>", "第一場", "第二場", "<h2>2027-01-23</h2>", "第三場" }.Select(t => page.IndexOf(t)).ToList();
            Assert.DoesNotContain(-1, order);
            Assert.Equal(order.OrderBy(i => i), order);
            Assert.DoesNotContain("已取消場次", page);
        }

        [Fact]
        public async Task AMemberWithoutAMemberProfileRowIsSentToLogin()
        {
            // The sign-in cookie is valid, yet missing profile data alone sends this member to
            // Login.
            var response = await Site.Get("Home/Apply/reading-2027", await Site.SignIn("dora"));
            Assert.Equal("/Home/Login/reading-2027", response.Headers.Location.ToString());
        }

        [Fact]
        public async Task LogoutExpiresTheProfileCookieAndGoesToLogin()
        {
            var response = await Site.Get("Home/Logout/reading-2027", await Site.SignIn("ben"));
            Assert.Equal("/Home/Login/reading-2027", response.Headers.Location.ToString());
            var cookie = response.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("profile="));
            var expires = DateTime.Parse(cookie.Split("expires=")[1].Split(';')[0]);
            Assert.True(expires < DateTime.Now);
        }
    }
}
