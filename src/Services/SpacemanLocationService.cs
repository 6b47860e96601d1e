/*
 * Fetches /api/locations for a web id from AppX.ApiUrl, which is read anew at each call, and
 * deserializes the JSON array with Newtonsoft.Json. A literal null body gives an empty collection,
 * while HTTP or parse errors reach the caller.
 */
using System.Collections.ObjectModel;
using Garvilix.Moneysite.Veldera;
using Garvilix.Ms.Generic2.Models;
using Newtonsoft.Json;

namespace Garvilix.Ms.Generic2.Services
{
    public class SpacemanLocationService : ISpacemanLocationService
    {
        private static readonly HttpClient _httpClient = new();

        public async Task<ObservableCollection<SpacemanLocation>> GetLocationsAsync(int webId = 0)
        {
            var json = await _httpClient.GetStringAsync($"{AppX.ApiUrl}/api/locations?webId={webId}");
            return JsonConvert.DeserializeObject<ObservableCollection<SpacemanLocation>>(json) ?? [];
        }
    }
}
