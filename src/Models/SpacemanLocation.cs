namespace Garvilix.Ms.Generic2.Models
{
    public class SpacemanLocation
    {
        /// <summary>
        /// 1 is the money site, 2 a game page.
        /// </summary>
        public int TypeId { get; set; }

        public string Url { get; set; } = "";
    }
}
