/*
 * Builds the MAUI app. It registers App as the application and two Poppins fonts under the aliases
 * PoppinsRegular and PoppinsExtraBold. It also registers singletons for both back-end services,
 * MainPageViewModel and MainPage.
 */
using Garvilix.Ms.Generic2;
using Garvilix.Ms.Generic2.Services;
using Garvilix.Ms.Generic2.ViewModels;

namespace Garvilix.Moneysite.Veldera
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("Poppins_400Regular.ttf", "PoppinsRegular");
                    fonts.AddFont("Poppins_800ExtraBold.ttf", "PoppinsExtraBold");
                });

            builder.Services.AddSingleton<ISpacemanLocationService, SpacemanLocationService>();
            builder.Services.AddSingleton<ISupport1Service, Support1Service>();
            builder.Services.AddSingleton<MainPageViewModel>();
            // App takes MainPage in its constructor, so the container resolves this single
            // MainPage for it, and every later resolve gets the same instance.
            builder.Services.AddSingleton<MainPage>();

            return builder.Build();
        }
    }
}
