namespace Garvilix.Moneysite.Veldera
{
    public static class AppX
    {
        /// <summary>
        /// The money site's id at the back end.
        /// </summary>
        public const int WebId = 1;

        /// <summary>
        /// The back end's address: GARVILIX_API_URL, else the local default.
        /// </summary>
        public static string ApiUrl => Environment.GetEnvironmentVariable("GARVILIX_API_URL") ?? "http://localhost:5080";
    }
}
