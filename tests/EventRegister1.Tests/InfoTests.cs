/*
 * Checks the event information page through the Site helpers. The tests cover the text it renders
 * for one seeded event, the number of open connections to the Activity API host after repeated
 * requests, and the redirect for an unknown event.
 */
using System.Net;

namespace EventRegister1.Tests
{
    public class InfoTests
    {
        [Fact]
        public async Task InfoShowsTheEventItsRegTimeItsTypeAndTheOtherShownEvents()
        {
            var page = await Site.Page("Home/Info/reading-2027");
            Assert.Contains("<h1>2027 親子共讀講座</h1>", page);
            Assert.Contains("2026-11-01 (日) 09:00 ~ 2099-12-31 (四) 17:00", page);
            Assert.Contains("實體&amp;線上同步活動", page);
            Assert.Contains("http://127.0.0.1:8080/home/apply/reading-2027", page);
            Assert.Contains("http://127.0.0.1:8080/home/info/science-weekend", page);
            Assert.Contains("實體活動｜報名時間：2026-12-01 (二) 10:00", page);
            Assert.DoesNotContain("線上作家對談", page);
        }

        [Fact]
        public async Task InfoReusesItsConnectionsToTheApi()
        {
            for (int i = 0; i < 20; i++)
                await Site.Page("Home/Info/reading-2027");
            var open = File.ReadLines("/proc/net/tcp").Skip(1).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Count(f => f[2] == "0100007F:13EC" && f[3] == "01");
            Assert.True(open < 10, $"{open} connections to the Activity API stand-in are open");
        }

        [Fact]
        public async Task AnUnknownEventRedirectsToTheErrorPage()
        {
            var response = await Site.Get("Home/Info/no-such-event");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.EndsWith("/Home/Error", response.Headers.Location.ToString());
        }
    }
}
