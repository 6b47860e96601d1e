/*
 * Hosts a web view and keeps a view model in step with network state and with each page the view
 * reaches. Connectivity changes switch the loading flag and, while ReadyToLoad is false, run the
 * prediction calculation once internet access returns. Each successful navigation takes the site
 * root from the current address and builds the game URL from it. It then asks the view model
 * whether that address is the game page or the home page, and on the game page marks it ready and
 * runs the calculation. Buttons and a tap point the web view at the stored URLs.
 */
namespace Garvilix.Ms.Generic2
{
    using ViewModels;
    public partial class MainPage : ContentPage
    {
        private readonly MainPageViewModel _viewModel;
        public MainPage(MainPageViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            BindingContext = _viewModel;

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            // Starts in the loading state when there is no internet access at construction; later
            // changes arrive through the handler subscribed above.
            _viewModel.IsLoading = Connectivity.Current.NetworkAccess != NetworkAccess.Internet;
        }

        private async void ContentPage_Loaded(object? sender, EventArgs e)
        {
            await _viewModel.LoadDefaults();
        }

        private async void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
        {
            if(e.NetworkAccess == NetworkAccess.Internet)
            {
                // ReadyToLoad is set only after the game page has been reached, so once it is true
                // a reconnect just clears the loading flag without recalculating.
                if(!_viewModel.ReadyToLoad)
                {
                    _viewModel.IsLoading = true;
                    await _viewModel.CalculatePredictionResults();
                }
                _viewModel.IsLoading = false;
            }
            else
            {
                _viewModel.IsLoading = true;
            }
        }

        private async void WebView_Navigated(object? sender, WebNavigatedEventArgs e)
        {
            var webView = sender as WebView;
            if (webView != null)
            {
                // A failed load waits two seconds and reloads; each later failure raises Navigated
                // again, so retries repeat until a load succeeds.
                if(e.Result != WebNavigationResult.Success)
                {
                    Console.WriteLine("Page failed to load. Refreshing...");
                    await Task.Delay(2000);
                    webView.Reload();
                }
                else
                {
                    _viewModel.HomePageUrl = GetHomepageUrl(e.Url);
                    _viewModel.SpacemanUrl = _viewModel.HomePageUrl + "e-games/spaceman";
                    await _viewModel.CheckIfIsOnGamePage(e.Url);
                    await _viewModel.CheckIfIsOnHomePage(e.Url);

                    _viewModel.CanGoBack = MainWebView.CanGoBack;

                    if (_viewModel.OnGamePage)
                    {
                        _viewModel.ReadyToLoad = true;
                        _viewModel.IsLoading = true;
                        await _viewModel.CalculatePredictionResults();
                        _viewModel.IsLoading = false;
                    }
                }
            }
        }

        public static string? GetHomepageUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                var homepageUrl = new UriBuilder
                {
                    Scheme = uri.Scheme,
                    Host = uri.Host
                };


                // An unset UriBuilder port means the scheme's default, so it is copied only when
                // it differs from 80 for http or 443 for https.
                if (!(uri.Scheme == "http" && uri.Port == 80) && !(uri.Scheme == "https" && uri.Port == 443))
                {
                    homepageUrl.Port = uri.Port;
                }


                return homepageUrl.Uri.ToString();
            }
            return null;
        }

        private async void FloatingButton_Clicked(object? sender, EventArgs e)
        {
            try
            {
                MainWebView.Source = _viewModel.SpacemanUrl;
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Could not open URL", "OK");
            }
        }

        private void HomeButton_Clicked(object? sender, EventArgs e)
        {
            MainWebView.Source = _viewModel.HomePageUrl;
        }

        private void BackButton_Clicked(object? sender, EventArgs e)
        {
            if(MainWebView.CanGoBack)
            {
                MainWebView.GoBack();
            }
        }

        private void RefreshButton_Clicked(object? sender, EventArgs e)
        {
            MainWebView.Reload();
        }

        private void GamePageTapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_viewModel.SpacemanUrl))
            {
                MainWebView.Source = _viewModel.SpacemanUrl;
            }
        }
    }
}
