/*
 * Contract for fetching spaceman locations as an observable collection, with a web id defaulting
 * to zero.
 */
using System.Collections.ObjectModel;
using Garvilix.Ms.Generic2.Models;

namespace Garvilix.Ms.Generic2.Services
{
    public interface ISpacemanLocationService
    {
        public Task<ObservableCollection<SpacemanLocation>> GetLocationsAsync(int webId = 0);
    }
}
