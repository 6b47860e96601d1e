/*
 * Observable alert state, holding whether the alert shows and which image it uses, with change
 * notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Garvilix.Ms.Generic2.Dto
{
    public partial class CategoryAlert : ObservableObject
    {
        [ObservableProperty]
        private bool _isVisible = false;

        [ObservableProperty]  
        private string _imagePath = "";
    }
}
