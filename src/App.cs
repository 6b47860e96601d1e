using Garvilix.Ms.Generic2;

namespace Garvilix.Moneysite.Veldera
{
    public class App : Application
    {
        private readonly MainPage _mainPage;

        public App(MainPage mainPage)
        {
            _mainPage = mainPage;
        }

        /// <summary>
        /// MainPage hides the navigation bar, so it is shown inside a NavigationPage.
        /// </summary>
        protected override Window CreateWindow(IActivationState? activationState)
        {
            return new Window(new NavigationPage(_mainPage));
        }
    }
}
