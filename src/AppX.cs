namespace Garvilix.Moneysite.Veldera
{
    public static class AppX
    {
        /// <summary>
        /// The money site's id at the back end.
        /// </summary>
        public const int WebId = 1;
    }
}
