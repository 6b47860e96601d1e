/*
 * Unit tests of two pure rules: InfoPopup's placement by category, and MainPage.GetHomepageUrl.
 * Categories 1–3 use popup_left.png with left padding 20, and 4–6 use popup_right.png with 10, at
 * rows y 0.21, 0.285 and 0.37. Outside 1–6 the bound is empty, and ids 0 or below also lose the
 * image and the top padding.
 */
using Garvilix.Ms.Generic2;
using Garvilix.Ms.Generic2.Dto;

namespace Garvilix.Moneysite.Veldera.Tests
{
    public class RulesTests
    {
        [Theory]
        [InlineData(1, "popup_left.png", 0.21, 20)]
        [InlineData(3, "popup_left.png", 0.37, 20)]
        [InlineData(4, "popup_right.png", 0.21, 10)]
        [InlineData(5, "popup_right.png", 0.285, 10)]
        [InlineData(6, "popup_right.png", 0.37, 10)]
        public void InfoPopup_PlacesEachCategoryBesideItsSidebarRow(int categoryId, string image, double y, double leftPadding)
        {
            var popup = new InfoPopup { CategoryId = categoryId };

            Assert.Equal(image, popup.BackgroundImagePath);
            Assert.Equal(new Rect(0.5, y, 0.6, 0.06), popup.LayoutBound);
            Assert.Equal(new Thickness(leftPadding, 6, 0, 0), popup.GridPadding);
        }

        [Theory]
        [InlineData(0, "", 0)]
        [InlineData(-1, "", 0)]
        [InlineData(7, "popup_right.png", 10)]
        public void InfoPopup_GivesNoBoundOutsideTheSixMoons(int categoryId, string image, double leftPadding)
        {
            var popup = new InfoPopup { CategoryId = categoryId };

            Assert.Equal(image, popup.BackgroundImagePath);
            Assert.Equal(new Rect(0, 0, 0, 0), popup.LayoutBound);
            // Top padding 6 comes with any positive id, even 7, which also keeps the right-side
            // image.
            Assert.Equal(new Thickness(leftPadding, categoryId > 0 ? 6 : 0, 0, 0), popup.GridPadding);
        }

        /// <summary>
        /// Home URLs keep scheme, host and a non-default port, with a trailing slash. A scheme's
        /// default port is dropped, as 443 for https, but 80 on https is kept. A relative URL gives
        /// null.
        /// </summary>
        [Theory]
        [InlineData("http://site.test/e-games/spaceman?x=1", "http://site.test/")]
        [InlineData("https://site.test:443/a", "https://site.test/")]
        [InlineData("http://127.0.0.1:5080/e-games/spaceman", "http://127.0.0.1:5080/")]
        [InlineData("https://site.test:80/", "https://site.test:80/")]
        [InlineData("e-games/spaceman", null)]
        public void GetHomepageUrl_KeepsSchemeHostAndAnyOtherPort(string url, string? expected)
        {
            Assert.Equal(expected, MainPage.GetHomepageUrl(url));
        }
    }
}
