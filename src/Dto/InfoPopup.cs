/*
 * Derives popup presentation from CategoryId. Ids 1 to 3 use the left background image and ids 4
 * to 6 the right one, and each id gets its own row position and padding. The computed properties
 * have no backing fields and are re-evaluated on every read. The notifications declared on
 * CategoryId tell bindings to re-read them. Ids of zero or below yield an empty path and a zero
 * rectangle and padding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;

namespace Garvilix.Ms.Generic2.Dto
{
    public partial class InfoPopup : ObservableObject
    {

        /// <summary>
        /// Setting this also raises change notifications for the three computed properties and for
        /// ElapsedRounds.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(BackgroundImagePath))]
        [NotifyPropertyChangedFor(nameof(LayoutBound))]
        [NotifyPropertyChangedFor(nameof(GridPadding))]
        [NotifyPropertyChangedFor(nameof(ElapsedRounds))]
        private int _categoryId = 0;

        public string BackgroundImagePath {
            get => GetBackgroundImagePath();
        }

        public Rect LayoutBound
        {
            get => GetLayoutBound();
        }

        public Thickness GridPadding
        {
            get => GetGridPadding();
        }

        [ObservableProperty]
        private int _elapsedRounds = 0;

        [ObservableProperty]
        private double _gapAvg = 0;

        private string GetBackgroundImagePath()
        {
            if(CategoryId > 0)
            {
                if(CategoryId <= 3)
                    return "popup_left.png";
                else if(CategoryId > 3)
                    return "popup_right.png";
            }
            return "";
        }

        private Rect GetLayoutBound()
        {
            if(CategoryId > 0)
            {
                // Ids 1 and 4 share the top row, 2 and 5 the middle one and 3 and 6 the lowest;
                // only the Y value differs (0.21, 0.285, 0.37).
                if(CategoryId == 1 || CategoryId == 4)
                    return new Rect(0.5, 0.21, 0.6, 0.06);
                else if(CategoryId == 2 || CategoryId == 5)
                    return new Rect(0.5, 0.285, 0.6, 0.06);
                else if(CategoryId == 3 || CategoryId == 6)
                    return new Rect(0.5, 0.37, 0.6, 0.06);
            }
            // Reached for ids of zero or below and for ids above 6.
            return new Rect(0, 0, 0, 0);
        }

        private Thickness GetGridPadding()
        {
            if(CategoryId > 0)
            {
                // Left-side popups (ids 1 to 3) get 20 of left padding, right-side ones 10.
                if(CategoryId <= 3)
                    return new Thickness(20, 6, 0, 0);
                else if(CategoryId > 3)
                    return new Thickness(10, 6, 0, 0);
            }
            return new Thickness(0, 0, 0, 0);
        }
    }
}
