/*
 * Smoke-checks the event list page and the QR code page, which embeds a PNG data URI with and
 * without a serial number.
 */
namespace EventRegister1.Tests
{
    public class PageTests
    {
        [Fact]
        public async Task IndexShowsTheEventList()
        {
            Assert.Contains("活動列表", await Site.Page("Home/Index"));
        }

        [Fact]
        public async Task QRCodeShowsAPngOfTheSerialNumberAndTheNumber()
        {
            var page = await Site.Page("QRCode/Index/ABC123");
            Assert.Contains("src=\"data:image/png;base64,iVBORw0KGgo", page);
            Assert.Contains("<p>ABC123</p>", page);
            Assert.Contains("src=\"data:image/png;base64,iVBORw0KGgo", await Site.Page("QRCode"));
        }
    }
}
