/*
 * Fakes the device and the back end. The constructor picks a free loopback port, starts an
 * HttpListener there and points GARVILIX_API_URL at it. It then installs itself as the current
 * dispatcher provider and connectivity, so the app built by Start talks to this listener and sees
 * this connectivity. Serve records every request and answers it from Answers by path. The helper
 * methods reach into the page's visual tree to fake taps, clicks and navigations. Tests run one at
 * a time because the environment variable, the dispatcher and the connectivity are process-wide.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Garvilix.Ms.Generic2;
using Garvilix.Ms.Generic2.ViewModels;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garvilix.Moneysite.Veldera.Tests
{
    /// <summary>
    /// Plays the platform's part for one run of the app: a dispatcher that runs each action at
    /// once, a connectivity that the test switches, and the back end answered on loopback.
    /// </summary>
    public sealed class Phone : IDisposable, IDispatcher, IDispatcherProvider, IConnectivity
    {
        private readonly HttpListener _listener = new();

        /// <summary>
        /// Response bodies keyed by request path without its query. A test may change or remove one
        /// while the app runs, and a missing key gives status 500.
        /// </summary>
        public Dictionary<string, string> Answers { get; } = [];
        /// <summary>
        /// Path and query of each request in arrival order. Serve adds to it, and Count reads it,
        /// under a lock on this list.
        /// </summary>
        public List<string> Requests { get; } = [];

        public MainPage Page { get; private set; } = null!;
        public MainPageViewModel ViewModel => (MainPageViewModel)Page.BindingContext;
        public WebView WebView => Page.FindByName<WebView>("MainWebView");
        public int ReloadCount { get; private set; }
        public int GoBackCount { get; private set; }

        /// <summary>
        /// support1 defaults to an empty JSON array, so no alerts show unless a test supplies data.
        /// </summary>
        public Phone(string locations, string support1 = "[]", bool online = true)
        {
            Answers["/api/locations"] = locations;
            Answers["/api/support1"] = support1;
            NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;

            // Binding port 0 lets the OS choose a free port, and the probe is stopped so
            // HttpListener can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            _listener.Prefixes.Add(url + "/");
            _listener.Start();
            // Serve runs in the background without being awaited, and it loops only while the
            // listener is listening, so the listener is started first.
            _ = Serve();
            // AppX.ApiUrl reads this variable at each request, so setting it before Start points
            // both services at this listener.
            Environment.SetEnvironmentVariable("GARVILIX_API_URL", url);

            DispatcherProvider.SetCurrent(this);
            // Connectivity.SetCurrent is looked up as non-public, so it is invoked by reflection
            // to make this object Connectivity.Current.
            typeof(Connectivity).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [this]);
        }

        /// <summary>
        /// Starts the app as a platform does and waits for its locations.
        /// </summary>
        public Phone Start()
        {
            // App's window wraps MainPage in a NavigationPage, which is why the page is read as
            // the NavigationPage's CurrentPage.
            var app = (IApplication)MauiProgram.CreateMauiApp().Services.GetRequiredService<IApplication>();
            var window = (Window)app.CreateWindow(null!);
            Page = (MainPage)((NavigationPage)window.Page!).CurrentPage;
            ((IWebViewController)WebView).ReloadRequested += (s, e) => ReloadCount++;
            ((IWebViewController)WebView).GoBackRequested += (s, e) => GoBackCount++;
            // Returns once the app has sent its first request, which the tests expect to be the
            // locations query.
            WaitUntil(() => Requests.Count > 0);
            return this;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                lock (Requests)
                    Requests.Add(context.Request.Url!.PathAndQuery);
                // Matching uses AbsolutePath, so a query such as webId never changes the answer.
                if (Answers.TryGetValue(context.Request.Url.AbsolutePath, out var body))
                {
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(bytes);
                }
                else
                {
                    context.Response.StatusCode = 500;
                }
                // The response is sent only when closed, and a 500 reply goes out with no body.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Counts by prefix on path plus query, so a path also matches itself with any query
        /// appended.
        /// </summary>
        public int Count(string path)
        {
            lock (Requests)
                return Requests.Count(x => x.StartsWith(path));
        }

        /// <summary>
        /// Raises Navigated as if the web view had loaded url, without changing Source or loading
        /// anything.
        /// </summary>
        public void Navigated(string url, WebNavigationResult result = WebNavigationResult.Success)
        {
            ((IWebViewController)WebView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, WebView.Source, url, result));
        }

        /// <summary>
        /// Single throws unless exactly one element matches, so a test fails on a missing or
        /// ambiguous element.
        /// </summary>
        public T Find<T>(Func<T, bool> match) where T : IVisualTreeElement
        {
            return Page.GetVisualTreeDescendants().OfType<T>().Single(match);
        }

        public Image Image(string file)
        {
            return Find<Image>(x => (x.Source as FileImageSource)?.File == file);
        }

        /// <summary>
        /// Invokes the recognizer's non-public SendTapped by reflection with a null parameter, as a
        /// real tap would. The view must carry exactly one TapGestureRecognizer.
        /// </summary>
        public void Tap(View view)
        {
            var recognizer = view.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(recognizer, [view, null]);
        }

        public void Click(string icon)
        {
            ((IButton)Find<ImageButton>(x => ((FileImageSource)x.Source).File == icon)).Clicked();
        }

        /// <summary>
        /// Polls every 20 ms and fails the test with "timed out" once the given seconds pass. A
        /// condition that is already true returns at once.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int seconds = 5)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Raises ConnectivityChanged on the calling thread even when access is unchanged, so each
        /// call notifies.
        /// </summary>
        public void SetOnline(bool online)
        {
            NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, []));
        }

        /// <summary>
        /// OnGamePage is set false before the listener closes. In the alert tests, leaving a game
        /// page stops the support1 polling.
        /// </summary>
        public void Dispose()
        {
            ViewModel.OnGamePage = false;
            _listener.Close();
        }

        public bool IsDispatchRequired => false;

        /// <summary>
        /// Runs the action inline, so view-model updates happen on whatever thread asked for
        /// dispatch.
        /// </summary>
        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        /// <summary>
        /// The action runs on a thread-pool thread after the delay, and the returned Task is
        /// dropped.
        /// </summary>
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        /// <summary>
        /// Gives this dispatcher on every thread.
        /// </summary>
        public IDispatcher? GetForCurrentThread() => this;

        public NetworkAccess NetworkAccess { get; private set; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles => [];

        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
    }
}
