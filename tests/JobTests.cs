/*
 * xUnit tests that run the whole app against the Phone helper, which answers the back end from its
 * Answers table and lets a test fake web-view navigations, taps, clicks and connectivity changes.
 * Each test builds a Phone from a locations JSON, and optionally a support1 JSON, then starts the
 * app. It waits for the view model to take in the game URLs and then drives the page, asserting on
 * view-model properties, visual-tree elements and request counts. Thread.Sleep checks what must
 * not happen yet, and Phone.WaitUntil what must happen within a bound.
 */
using Garvilix.Ms.Generic2.ViewModels;

namespace Garvilix.Moneysite.Veldera.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Two site locations (typeId 1) and two game paths (typeId 2) in mixed order: the first
        /// site URL is expected to be opened, and both game paths kept in their order.
        /// </summary>
        private const string Locations = """
            [{"typeId":2,"url":"/e-games/spaceman"},{"typeId":1,"url":"http://site.test/"},
             {"typeId":1,"url":"http://other.test/"},{"typeId":2,"url":"/e-games/other"}]
            """;

        /// <summary>
        /// Port 8080 differs from the site location's URL, so URLs derived from the navigated page
        /// can be told apart from those taken from the locations.
        /// </summary>
        private const string GameUrl = "http://site.test:8080/e-games/spaceman";

        [Fact]
        public void Start_LoadsMainPageAndHidesTheIntroAfterFiveSeconds()
        {
            using var phone = new Phone(Locations).Start();

            Assert.IsType<MainPageViewModel>(phone.Page.BindingContext);
            Assert.True(phone.Image("intro.jpg").IsVisible);
            // Sleeping 4 s and then allowing 3 s more bounds the intro's hiding to between about 4
            // and 7 seconds after start.
            Thread.Sleep(4000);
            Assert.True(phone.Image("intro.jpg").IsVisible);
            Phone.WaitUntil(() => !phone.Image("intro.jpg").IsVisible, 3);
        }

        [Fact]
        public void Site_OpensTheFirstSiteLocationAndKeepsTheGameUrls()
        {
            using (var phone = new Phone(Locations).Start())
            {
                // The first request the back end sees must be the locations query with this app's
                // web id.
                Assert.Equal($"/api/locations?webId={AppX.WebId}", phone.Requests[0]);
                // GameUrls filling up shows that the locations reply has been handled, so waiting
                // on it avoids racing the asynchronous load.
                Phone.WaitUntil(() => phone.ViewModel.GameUrls.Length > 0);
                Assert.Equal("http://site.test/", ((UrlWebViewSource)phone.WebView.Source).Url);
                Assert.Equal(["/e-games/spaceman", "/e-games/other"], phone.ViewModel.GameUrls);
            }

            using (var phone = new Phone("""[{"typeId":2,"url":"/e-games/spaceman"}]""").Start())
            {
                Phone.WaitUntil(() => phone.ViewModel.GameUrls.Length > 0);
                // With no typeId 1 location, the web view's source is expected to stay an empty
                // URL.
                Assert.Equal("", ((UrlWebViewSource)phone.WebView.Source).Url);
            }
        }

        [Fact]
        public void Navigation_SetsTheUrlsAndLaysTheHelperOverGamePages()
        {
            using var phone = new Phone(Locations).Start();
            // The top bar is taken as the logo's parent.
            var topBar = phone.Image("logo.png").Parent as VisualElement;
            // Each sidebar is taken as the third ancestor of a moon image. Moons 1 and 4 come from
            // the left (1–3) and right (4–6) groups, as the popup tests place them.
            var sidebars = new[] { phone.Image("moon_01.png"), phone.Image("moon_04.png") }.Select(x => (VisualElement)x.Parent.Parent.Parent);
            var shortcut = phone.Image("spaceman_button.png");
            var back = phone.Find<ImageButton>(x => ((FileImageSource)x.Source).File == "icon_back.png");
            Phone.WaitUntil(() => phone.ViewModel.GameUrls.Length > 0);

            // On a home page, HomePageUrl and SpacemanUrl are expected to take scheme, host and
            // port from the navigated page, not from the locations' site. The web view keeps 94%
            // of the height, and only the shortcut is shown.
            phone.Navigated("http://site.test:8080/");
            Phone.WaitUntil(() => phone.ViewModel.OnHomePage);
            Assert.Equal("http://site.test:8080/", phone.ViewModel.HomePageUrl);
            Assert.Equal("http://site.test:8080/e-games/spaceman", phone.ViewModel.SpacemanUrl);
            Assert.Equal(new Rect(0, 0, 1, 0.94), AbsoluteLayout.GetLayoutBounds(phone.WebView));
            Assert.False(topBar!.IsVisible || sidebars.Any(x => x.IsVisible));
            Assert.True(shortcut.IsVisible);
            Assert.False(back.IsEnabled);

            ((IWebViewController)phone.WebView).CanGoBack = true;
            // CanGoBack is set before this navigation is reported, because the back button is
            // expected to follow it once the next Navigated event arrives. On a game page the web
            // view fills the screen, the top bar and sidebars show, and the shortcut hides.
            phone.Navigated(GameUrl);
            Phone.WaitUntil(() => back.IsEnabled);
            Assert.Equal(new Rect(0, 0, 1, 1), AbsoluteLayout.GetLayoutBounds(phone.WebView));
            Assert.True(topBar.IsVisible && sidebars.All(x => x.IsVisible));
            Assert.False(shortcut.IsVisible);
            Assert.True(back.IsEnabled);

            // A failed load of the game page is expected to cause exactly one reload: none in the
            // first 1.5 s, and one within 3.5 s.
            phone.Navigated(GameUrl, WebNavigationResult.Failure);
            Thread.Sleep(1500);
            Assert.Equal(0, phone.ReloadCount);
            Phone.WaitUntil(() => phone.ReloadCount == 1, 2);
        }

        [Fact]
        public void BottomBar_RefreshesGoesHomeBackAndToSpaceman()
        {
            using var phone = new Phone(Locations).Start();
            Phone.WaitUntil(() => phone.ViewModel.GameUrls.Length > 0);
            phone.Navigated("http://site.test:8080/promo");

            phone.Click("icon_refresh.png");
            Assert.Equal(1, phone.ReloadCount);

            // CanGoBack is still false here, so back is expected to send no GoBack request.
            phone.Click("icon_back.png");
            Assert.Equal(0, phone.GoBackCount);
            ((IWebViewController)phone.WebView).CanGoBack = true;
            // Reporting the same page again lets the view model pick up CanGoBack = true.
            phone.Navigated("http://site.test:8080/promo");
            Phone.WaitUntil(() => phone.ViewModel.CanGoBack);
            phone.Click("icon_back.png");
            Assert.Equal(1, phone.GoBackCount);

            // Home is expected to point the web view at the current page's origin, site.test:8080,
            // not at the site location.
            phone.Click("icon_home.png");
            Assert.Equal("http://site.test:8080/", ((UrlWebViewSource)phone.WebView.Source).Url);

            // The Spaceman shortcut is expected to lead to the game path on that same origin.
            phone.Tap(phone.Image("spaceman_button.png"));
            Assert.Equal("http://site.test:8080/e-games/spaceman", ((UrlWebViewSource)phone.WebView.Source).Url);
        }

        [Fact]
        public void Alerts_ShowEachLevelAndFollowThePollOnlyOnGamePages()
        {
            // Categories 1 and 2 alert at levels 1 and 2. Category 3 is at level 0, and 4 has no
            // entry, so neither is expected to show.
            using var phone = new Phone(Locations, """[{"id":1,"level":1},{"id":2,"level":2},{"id":3,"level":0}]""").Start();
            // Each moon image sits in a Grid whose second child is taken as that moon's alert
            // image.
            Image Alert(int moon) => (Image)((Grid)phone.Image($"moon_0{moon}.png").Parent).Children[1];
            Phone.WaitUntil(() => phone.ViewModel.GameUrls.Length > 0);
            // No support1 request is expected before a game page is reached.
            Assert.Equal(0, phone.Count("/api/support1"));

            phone.Navigated(GameUrl);
            Phone.WaitUntil(() => Alert(1).IsVisible);
            Assert.Equal("exclamation_1.png", ((FileImageSource)Alert(1).Source).File);
            Assert.True(Alert(2).IsVisible);
            Assert.Equal("exclamation_2.png", ((FileImageSource)Alert(2).Source).File);
            Assert.False(Alert(3).IsVisible || Alert(4).IsVisible);

            // Changing the answer mid-test shows that polling repeats: category 1 drops to 0 and
            // hides, and 4 appears. Level 3 is expected to use the level-2 image.
            phone.Answers["/api/support1"] = """[{"id":1,"level":0},{"id":4,"level":3}]""";
            Phone.WaitUntil(() => !Alert(1).IsVisible && Alert(4).IsVisible);
            Assert.Equal("exclamation_2.png", ((FileImageSource)Alert(4).Source).File);

            // After leaving the game page, the request count must not move for 2.5 s, which shows
            // that polling stops off game pages.
            phone.Navigated("http://site.test:8080/");
            Phone.WaitUntil(() => !phone.ViewModel.OnGamePage);
            var fetched = phone.Count("/api/support1");
            Thread.Sleep(2500);
            Assert.Equal(fetched, phone.Count("/api/support1"));
        }

        [Fact]
        public void Alerts_StayHiddenAndLoadingEndsWhenTheBackEndFails()
        {
            using var phone = new Phone(Locations).Start();
            // Without an answer, the helper's server returns status 500 for support1.
            phone.Answers.Remove("/api/support1");
            Phone.WaitUntil(() => phone.ViewModel.GameUrls.Length > 0);

            phone.Navigated(GameUrl);
            // ReadyToLoad together with IsLoading being false marks that the failed fetch has
            // finished.
            Phone.WaitUntil(() => phone.ViewModel.ReadyToLoad && !phone.ViewModel.IsLoading);
            Assert.Equal(1, phone.Count("/api/support1"));
            Assert.DoesNotContain(phone.ViewModel.CategoryAlerts.Values, x => x.IsVisible);

            // Polling goes on after the failure, and a later good answer is expected to show the
            // alert.
            Phone.WaitUntil(() => phone.Count("/api/support1") > 1);
            phone.Answers["/api/support1"] = """[{"id":1,"level":1}]""";
            Phone.WaitUntil(() => phone.ViewModel.CategoryAlerts[1].IsVisible);
        }

        [Fact]
        public void Popup_OpensPerMoonSwitchesAndClosesOnTheSameMoon()
        {
            // Category 2 is in the left group and 5 in the right. The popup is expected to show
            // elapsed as is, and gapAvg as a whole number: 6.5 shows as 6 and 12.6 as 13.
            using var phone = new Phone(Locations, """
                [{"id":2,"level":1,"elapsed":14,"gapAvg":6.5},{"id":5,"level":0,"elapsed":3,"gapAvg":12.6}]
                """).Start();
            // The popup is found as the grandparent of the label "Terakhir kali muncul". Figure
            // reads the first child of the layout that holds a given unit label.
            var rows = (Grid)phone.Find<Label>(x => x.Text == "Terakhir kali muncul").Parent;
            var popup = (Grid)rows.Parent;
            string Figure(string unit) => ((Label)((Layout)phone.Find<Label>(x => x.Text == unit).Parent).Children[0]).Text;
            Phone.WaitUntil(() => phone.ViewModel.GameUrls.Length > 0);
            phone.Navigated(GameUrl);
            Phone.WaitUntil(() => phone.ViewModel.Support1Results.Count > 0);

            phone.Tap(phone.Image("moon_02.png"));
            Assert.True(popup.IsVisible);
            Assert.Equal("popup_left.png", ((FileImageSource)((Image)popup.Children[0]).Source).File);
            // Category 2 sits at y 0.285, the middle of the rows 0.21, 0.285 and 0.37 that
            // RulesTests checks.
            Assert.Equal(new Rect(0.5, 0.285, 0.6, 0.06), AbsoluteLayout.GetLayoutBounds(popup));
            Assert.Equal(new Thickness(20, 6, 0, 0), rows.Padding);
            Assert.Equal(("14", "6"), (Figure(" RONDE LALU"), Figure(" RONDE")));

            // Tapping another moon while the popup is open is expected to switch it to that moon,
            // not close it.
            phone.Tap(phone.Image("moon_05.png"));
            Assert.True(popup.IsVisible);
            Assert.Equal("popup_right.png", ((FileImageSource)((Image)popup.Children[0]).Source).File);
            Assert.Equal(new Thickness(10, 6, 0, 0), rows.Padding);
            Assert.Equal(("3", "13"), (Figure(" RONDE LALU"), Figure(" RONDE")));

            // Tapping the moon whose popup is open closes it.
            phone.Tap(phone.Image("moon_05.png"));
            Assert.False(popup.IsVisible);
        }

        [Fact]
        public void Connectivity_StartsLoadingOfflineAndFetchesAgainOnReconnect()
        {
            // Started offline, the view model is expected to show loading until connectivity
            // returns.
            using var phone = new Phone(Locations, online: false).Start();
            Assert.True(phone.ViewModel.IsLoading);

            // On reconnect a support1 fetch is expected even before any game page, unlike the
            // online start in the alert tests.
            phone.SetOnline(true);
            Phone.WaitUntil(() => !phone.ViewModel.IsLoading);
            Assert.Equal(1, phone.Count("/api/support1"));

            // Going offline turns loading back on at once, with no wait.
            phone.SetOnline(false);
            Assert.True(phone.ViewModel.IsLoading);

            Phone.WaitUntil(() => phone.ViewModel.GameUrls.Length > 0);
            phone.Navigated(GameUrl);
            Phone.WaitUntil(() => phone.ViewModel.ReadyToLoad && !phone.ViewModel.IsLoading);
            // On a game page, after an offline-then-online cycle, loading is expected to be off
            // already when SetOnline returns.
            phone.SetOnline(false);
            phone.SetOnline(true);
            Assert.False(phone.ViewModel.IsLoading);
        }
    }
}
