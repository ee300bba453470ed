/*
 * Posts the registration form the way the Apply page would and checks the JSON answer. The tests
 * cover the site's own checks, a successful sign-up with its Complete page and mail, refusals
 * passed through from the Activity API, and Complete without a member.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace EventRegister1.Tests
{
    public class RegisterTests
    {
        /// <summary>
        /// Loads Apply first to get the antiforgery token from the hidden field and its matching
        /// cookie, since both must reach Home/Register. With a null cookie, Apply is loaded as ben
        /// but only the token cookie is posted, so the site sees no member.
        /// </summary>
        static async Task<JsonElement> Register(string cookie, string sessionId, string adults, string children = "0")
        {
            var form = new Dictionary<string, string> { ["SessionID"] = sessionId, ["AdultCount"] = adults, ["ChildCount"] = children, ["Identitys"] = "1", ["Sources"] = "2" };
            var apply = await Site.Get("Home/Apply/reading-2027", cookie ?? await Site.SignIn("ben"));
            form["__RequestVerificationToken"] = (await apply.Content.ReadAsStringAsync()).Split("name=\"__RequestVerificationToken\" type=\"hidden\" value=\"")[1].Split('"')[0];
            // Only the name=value part of the Set-Cookie header is kept; path and other attributes
            // are dropped.
            var token = apply.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("__RequestVerificationToken")).Split(';')[0];
            var response = await Site.Post("Home/Register", form, cookie == null ? token : cookie + "; " + token);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        static string Message(JsonElement result)
        {
            Assert.False(result.GetProperty("IsSuccessful").GetBoolean());
            return result.GetProperty("ResultMessage").GetString();
        }

        [Fact]
        public async Task RegisterChecksTheMemberTheSessionAndTheHeadcount()
        {
            // Each call breaks a single rule and keeps the rest valid: no member, then session 0,
            // then zero adults.
            Assert.Equal("請重新登入會員", Message(await Register(null, "101", "1")));
            var cookie = await Site.SignIn("ben");
            Assert.Equal("請選擇場次", Message(await Register(cookie, "0", "1")));
            Assert.Equal("請確認參加人數", Message(await Register(cookie, "101", "0")));
        }

        [Fact]
        public async Task ASignUpSucceedsIsMailedAndCompleteShowsItsRegNo()
        {
            var cookie = await Site.SignIn("amy");
            var result = await Register(cookie, "101", "1", "1");
            Assert.True(result.GetProperty("IsSuccessful").GetBoolean());
            var regNo = result.GetProperty("RegNo").GetString();
            Assert.False(string.IsNullOrEmpty(regNo));

            var page = await Site.Page("Home/Complete/101", cookie);
            Assert.Contains($"<a href=\"/QRCode/Index/{regNo}\">{regNo}</a>", page);
            Assert.Contains("成人 1 位，兒童 1 位", page);

            // Single fails if the mail log holds anything other than exactly one message to amy.
            var message = File.ReadAllText(Environment.GetEnvironmentVariable("SMTP_LOG")).Split("MESSAGE FOLLOWS").Single(m => m.Contains("To: amy@example.com"));
            // The body follows the first blank line as Base64 split over lines, so line breaks are
            // removed before decoding.
            var body = message.Split("\n\n")[1].Split("------------ END")[0].Replace("\n", "");
            var mail = Encoding.UTF8.GetString(Convert.FromBase64String(body));
            // The site must have filled in the {UserName} and {ImagePath} placeholders of the
            // API's mail template.
            Assert.Contains("王小美 您好", mail);
            Assert.Contains(regNo, mail);
            Assert.Contains("src=\"http://127.0.0.1:5100/images/", mail);
        }

        [Fact]
        public async Task TheApisRefusalsReachTheMember()
        {
            var cookie = await Site.SignIn("cathy");
            var withoutToken = await Site.Post("Home/Register", new Dictionary<string, string> { ["SessionID"] = "201", ["AdultCount"] = "1" }, cookie);
            // Without the antiforgery token the post fails with status 500 rather than a JSON
            // refusal.
            Assert.Equal(HttpStatusCode.InternalServerError, withoutToken.StatusCode);
            // Seeded session 102 is refused as full. Session 201 then succeeds once, and the
            // repeat is refused because the API matches the member and session.
            Assert.Equal("此場次名額已滿", Message(await Register(cookie, "102", "1")));
            Assert.True((await Register(cookie, "201", "1")).GetProperty("IsSuccessful").GetBoolean());
            Assert.Equal("您已報名過此場次", Message(await Register(cookie, "201", "1")));
        }

        [Fact]
        public async Task CompleteWithoutASignedInMemberAsksToSignInAgain()
        {
            var page = await Site.Page("Home/Complete/101");
            Assert.Contains("沒有登入會員", page);
            Assert.Contains("ReturnUrl=http%3a%2f%2f127.0.0.1%3a8080%2fHome%2fComplete%2f101", page);
        }
    }
}
