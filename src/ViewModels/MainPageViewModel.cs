/*
 * Backs a page that hosts a web view and overlays alert badges and an info popup on it.
 * LoadDefaults fills the site and game URLs, and CheckIfIsOnGamePage compares each visited URL
 * against them, so LoadDefaults has to finish first or no URL counts as a game page. Entering a
 * game page starts a two-second poll that refreshes Support1Results, and that list feeds both the
 * per-category alerts and the figures of whichever popup is open. A separate one-shot timer hides
 * the intro after five seconds.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Garvilix.Moneysite.Veldera;
using Garvilix.Ms.Generic2.Dto;
using Garvilix.Ms.Generic2.Models;
using Newtonsoft.Json.Linq;
using Garvilix.Ms.Generic2.Services;

namespace Garvilix.Ms.Generic2.ViewModels
{
    public partial class MainPageViewModel : ObservableObject
    {
        private readonly ISpacemanLocationService _spacemanLocationService;
        private readonly ISupport1Service _support1Service;

        private System.Timers.Timer _introTimer;
        private System.Timers.Timer _updateResultTimer;
        /// <summary>
        /// Set to 1 while a poll fetch is running and back to 0 when it ends, so that ticks cannot
        /// overlap.
        /// </summary>
        private int _updating;


        [ObservableProperty]
        private bool _introVisibility = true;

        [ObservableProperty]
        private string[] _gameUrls = [];

        [ObservableProperty]
        private bool _isLoading = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(WebViewLayoutBounds))]
        [NotifyPropertyChangedFor(nameof(InfoPopupVisibility))]
        [NotifyPropertyChangedFor(nameof(SpacemanShortcutButtonVisibility))]
        private bool _onGamePage = false;

        [ObservableProperty]
        private bool _onHomePage = false;

        /// <summary>
        /// The web view takes the full height on a game page and 0.94 of it anywhere else.
        /// </summary>
        public Rect WebViewLayoutBounds => OnGamePage ? new(0, 0, 1.0, 1.0) : new(0, 0, 1.0, 0.94);

        [ObservableProperty]
        private InfoPopup _infoPopup = new();

        /// <summary>
        /// InfoPopup.CategoryId changes do not raise notifications themselves, so code that changes
        /// it has to raise this property's change by hand.
        /// </summary>
        public bool InfoPopupVisibility => OnGamePage && InfoPopup.CategoryId > 0;

        [ObservableProperty]
        private bool _readyToLoad = false;

        [ObservableProperty]
        private ObservableCollection<int> _rangeItems = [100, 500, 1000, 5000];

        [ObservableProperty]
        private bool _canGoBack = false;

        [ObservableProperty]
        private string _moneySiteUrl = "";

        [ObservableProperty]
        private string _homePageUrl = "";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SpacemanShortcutButtonVisibility))]
        private string _spacemanUrl = "";

        public bool SpacemanShortcutButtonVisibility => !String.IsNullOrEmpty(SpacemanUrl) && !OnGamePage;

        [ObservableProperty]
        private ObservableCollection<Support1> _support1Results = [];

        /// <summary>
        /// Holds one entry for each category Id from 1 to 7; RefreshAlertDisplay looks results up
        /// by Id, so any other Id throws there.
        /// </summary>
        [ObservableProperty]
        private Dictionary<int, CategoryAlert> _categoryAlerts = new()
        {
            { 1, new() },
            { 2, new() },
            { 3, new() },
            { 4, new() },
            { 5, new() },
            { 6, new() },
            { 7, new() }
        };

        [ObservableProperty]
        private int _infoPopupElapsedRounds = 0;

        [ObservableProperty]
        private int _infoPopupGapAvg = 0;

        public MainPageViewModel(ISpacemanLocationService spacemanLocationService,
            ISupport1Service support1Service)
        {
            _spacemanLocationService = spacemanLocationService;

            _support1Service = support1Service;

            // The intro timer fires once, because AutoReset is false, and then disposes itself in
            // its handler.
            _introTimer = new();

            _introTimer.Interval = 5000;
            _introTimer.Elapsed += OnIntroTimerElapsed;
            _introTimer.AutoReset = false;
            _introTimer.Start();

            // The poll timer is only created here; OnOnGamePageChanged starts and stops it.
            _updateResultTimer = new();
            _updateResultTimer.Interval = 2000;
            _updateResultTimer.Elapsed += _updateResultTimer_Elapsed;
            _updateResultTimer.AutoReset = true;
        }

        private async void _updateResultTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // A tick that comes while the last fetch still runs is skipped.
            if (Interlocked.Exchange(ref _updating, 1) == 1)
                return;
            try
            {
                Support1Results = await _support1Service.GetSupport1ResultAsync();
                RefreshAlertDisplay();
                InfoPopupElapsedRounds = GetOpenedInfoPopupElapsedRounds();
                InfoPopupGapAvg = GetOpenedInfoPopupGapAvg();
                OnPropertyChanged(nameof(CategoryAlerts));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Clears the flag in finally so a failed fetch cannot block every later tick.
                _updating = 0;
            }
        }

        private void OnIntroTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            IntroVisibility = false;
            _introTimer.Dispose();
        }

        /// <summary>
        /// Called by the generated OnGamePage setter, so polling only runs while a game page is
        /// shown.
        /// </summary>
        partial void OnOnGamePageChanged(bool value)
        {
            if (value)
            {
                _updateResultTimer.Start();
            }
            else
            {
                _updateResultTimer.Stop();
            }
           
        }

        public async Task LoadDefaults()
        {
            var locations = await _spacemanLocationService.GetLocationsAsync(AppX.WebId);

            // Uses the first location with TypeId 1, or an empty string if there is none; every
            // TypeId 2 location goes into GameUrls.
            MoneySiteUrl = locations.FirstOrDefault(x => x.TypeId == 1)?.Url ?? "";

            GameUrls = [.. locations.Where(x => x.TypeId == 2).Select(x => x.Url)];
        }

        public async Task CheckIfIsOnGamePage(string url)
        {
            await Task.Run(() =>
            {
                // This is a substring match, so a visited URL counts as a game page when any
                // stored game URL appears anywhere inside it.
                OnGamePage = GameUrls.Any(x => url.Contains(x));
            });
        }

        public async Task CheckIfIsOnHomePage(string url)
        {
            await Task.Run(() =>
            {
                OnHomePage = HomePageUrl == url;
            });
        }

        /// <summary>
        /// Does a single fetch outside the poll; unlike the tick, it leaves the popup figures
        /// unchanged.
        /// </summary>
        public async Task CalculatePredictionResults()
        {
            try
            {
                Support1Results = await _support1Service.GetSupport1ResultAsync();
                RefreshAlertDisplay();
                OnPropertyChanged(nameof(CategoryAlerts));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private int GetOpenedInfoPopupElapsedRounds()
        {
            // Returns 0 when no popup is open or when no result has the open category's Id.
            return InfoPopup.CategoryId > 0 ?
                Support1Results.FirstOrDefault(x => x.Id == InfoPopup.CategoryId)?.Elapsed ?? 0 :
                0;
        }

        private int GetOpenedInfoPopupGapAvg()
        {
            if (InfoPopup.CategoryId <= 0)
                return 0;
            var gapAvg = Support1Results.FirstOrDefault(x => x.Id == InfoPopup.CategoryId)?.GapAvg ?? 0;
            // double.Round rounds halves to even here, so a GapAvg of 2.5 gives 2 and 3.5 gives 4.
            return int.Parse(double.Round(gapAvg, 0).ToString());
        }

        private void RefreshAlertDisplay()
        {
            foreach (var item in Support1Results)
            {
                // Changes the existing CategoryAlert objects in place, which is why callers raise
                // CategoryAlerts by hand afterwards. Level 0 hides the badge, Level 1 picks the
                // first image, and any other level picks the second.
                CategoryAlerts[item.Id].IsVisible = item.Level > 0;
                CategoryAlerts[item.Id].ImagePath = item.Level == 1 ? @"exclamation_1.png" : @"exclamation_2.png";
            }
        }

        [RelayCommand]
        private async Task OpenInfoPopUp(string categoryId)
        {
            // The command parameter arrives as a string; anything that is not an integer throws
            // here.
            var id = int.Parse(categoryId);
            // Tapping the category that is already open closes it, because 0 means no popup.
            // Tapping a different category switches to it and loads its figures right away instead
            // of waiting for the next poll.
            if (InfoPopup.CategoryId == id)
            {
                InfoPopup.CategoryId = 0;
            }
            else
            {
                InfoPopup.CategoryId = id;
                InfoPopupElapsedRounds = GetOpenedInfoPopupElapsedRounds();
                InfoPopupGapAvg = GetOpenedInfoPopupGapAvg();
            }
            OnPropertyChanged(nameof(InfoPopupVisibility));
        }
    }
}
