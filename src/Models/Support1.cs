namespace Garvilix.Ms.Generic2.Models
{
    public class Support1
    {
        /// <summary>
        /// The category, a key of MainPageViewModel.CategoryAlerts.
        /// </summary>
        public int Id { get; set; }

        public int Level { get; set; }

        /// <summary>
        /// Rounds since the category last came.
        /// </summary>
        public int Elapsed { get; set; }

        public double GapAvg { get; set; }
    }
}
