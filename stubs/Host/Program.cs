// Stand-in for the phone: no MAUI platform runs here, so this console program plays its part.
// It gives the app a dispatcher and a connectivity, creates the App's window, loads the web
// view's pages by HTTP GET, and turns commands read from standard input into taps and
// connectivity changes. `show` prints the screen as text.
using System.Reflection;
using Garvilix.Moneysite.Veldera;
using Garvilix.Ms.Generic2;

namespace Garvilix.Stubs.Host
{
    public class Phone : IDispatcher, IDispatcherProvider, IConnectivity
    {
        private static readonly HttpClient _httpClient = new();
        private readonly Stack<string> _history = new();
        private MainPage _page = null!;
        private WebView _webView = null!;
        private string _url = "";

        public static void Main(string[] args)
        {
            var phone = new Phone { NetworkAccess = args.Contains("--offline") ? NetworkAccess.None : NetworkAccess.Internet };
            DispatcherProvider.SetCurrent(phone);
            typeof(Connectivity).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [phone]);

            var app = MauiProgram.CreateMauiApp().Services.GetRequiredService<IApplication>();
            var window = (Window)app.CreateWindow(null!);
            phone._page = (MainPage)((NavigationPage)window.Page!).CurrentPage;
            phone._webView = phone._page.FindByName<WebView>("MainWebView");
            phone._webView.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(WebView.Source) && phone._webView.Source is UrlWebViewSource { Url: not "" } source)
                {
                    _ = phone.Load(source.Url, WebNavigationEvent.NewPage);
                }
            };
            ((IWebViewController)phone._webView).ReloadRequested += (s, e) => _ = phone.Load(phone._url, WebNavigationEvent.Refresh);
            ((IWebViewController)phone._webView).GoBackRequested += (s, e) =>
            {
                phone._history.Pop();
                _ = phone.Load(phone._history.Peek(), WebNavigationEvent.Back);
            };

            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                phone.Run(line.Trim());
            }
        }

        /// <summary>
        /// Unlike a real web view, this one renders nothing: it only GETs the page and reports
        /// Success for a success status, or Failure for any other status or an
        /// HttpRequestException.
        /// </summary>
        private async Task Load(string url, WebNavigationEvent navigationEvent)
        {
            url = new Uri(new Uri(_url == "" ? "http://localhost/" : _url), url).ToString();
            var result = WebNavigationResult.Failure;
            try
            {
                using var response = await _httpClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    result = WebNavigationResult.Success;
                }
            }
            catch (HttpRequestException)
            {
            }
            if (navigationEvent == WebNavigationEvent.NewPage)
            {
                _history.Push(url);
            }
            _url = url;
            ((IWebViewController)_webView).CanGoBack = _history.Count > 1;
            Console.WriteLine($"page {url}: {result}");
            ((IWebViewController)_webView).SendNavigated(new WebNavigatedEventArgs(navigationEvent, _webView.Source, url, result));
        }

        private void Run(string line)
        {
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case "open" when words.Length == 2:
                    _ = Load(words[1], WebNavigationEvent.NewPage);
                    break;
                case "tap" when words.Length == 2 && words[1] is "1" or "2" or "3" or "4" or "5" or "6":
                    Tap(Image($"moon_0{words[1]}.png"), line);
                    break;
                case "spaceman":
                    Tap(Image("spaceman_button.png"), line);
                    break;
                case "refresh":
                case "home":
                case "back":
                    var button = _page.GetVisualTreeDescendants().OfType<ImageButton>()
                        .Single(x => ((FileImageSource)x.Source).File == $"icon_{words[0]}.png");
                    if (Shown(button) && button.IsEnabled)
                        ((IButton)button).Clicked();
                    else
                        Console.WriteLine($"{line}: disabled or hidden, nothing happens");
                    break;
                case "offline":
                case "online":
                    NetworkAccess = words[0] == "online" ? NetworkAccess.Internet : NetworkAccess.None;
                    ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, []));
                    break;
                case "show":
                    Show(_page, "");
                    break;
                case null:
                    break;
                default:
                    Console.WriteLine($"unknown command: {line}");
                    break;
            }
        }

        private Image Image(string file)
        {
            return _page.GetVisualTreeDescendants().OfType<Image>().Single(x => (x.Source as FileImageSource)?.File == file);
        }

        private static bool Shown(Element? element)
        {
            for (; element != null; element = element.Parent)
            {
                if (element is VisualElement { IsVisible: false })
                    return false;
            }
            return true;
        }

        private void Tap(Image image, string line)
        {
            if (!Shown(image))
            {
                Console.WriteLine($"{line}: hidden, nothing happens");
                return;
            }
            var recognizer = image.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(recognizer, [image, null]);
        }

        private void Show(IVisualTreeElement element, string indent)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            var text = element switch
            {
                WebView => _url,
                ImageButton button => $"{((FileImageSource)button.Source).File} {(button.IsEnabled ? "enabled" : "disabled")}",
                Image image => (image.Source as FileImageSource)?.File,
                Label label => $"\"{label.Text}\"",
                _ => ""
            };
            if (element is BindableObject child && ((Element)child).Parent is AbsoluteLayout)
                text = $"{text} {AbsoluteLayout.GetLayoutBounds(child)}".Trim();
            Console.WriteLine($"{indent}{element.GetType().Name} {text}".TrimEnd());
            foreach (var visualChild in element.GetVisualChildren())
            {
                Show(visualChild, indent + "  ");
            }
        }

        /// <summary>
        /// Always false here, whereas MAUI gives true on any thread other than the dispatcher's
        /// own.
        /// </summary>
        public bool IsDispatchRequired => false;

        /// <summary>
        /// Runs the action at once on the calling thread, where MAUI's dispatcher queues it to the
        /// UI thread.
        /// </summary>
        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        /// <summary>
        /// The action runs on a thread-pool thread after the delay, not on the UI thread as in
        /// MAUI.
        /// </summary>
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }

        /// <summary>
        /// Throws, where MAUI returns a working timer.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        /// <summary>
        /// Gives this dispatcher on any thread, where MAUI gives null on a thread that has none.
        /// </summary>
        public IDispatcher? GetForCurrentThread() => this;

        public NetworkAccess NetworkAccess { get; private set; }

        /// <summary>
        /// Never reports a connection profile, unlike a real device.
        /// </summary>
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [];

        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
    }
}
