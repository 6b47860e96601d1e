/*
 * Fetches /api/support1 from AppX.ApiUrl, read anew at each call, and deserializes the JSON array
 * into Support1 items. A literal null body gives an empty collection, while HTTP or parse errors
 * reach the caller.
 */
using System.Collections.ObjectModel;
using Garvilix.Moneysite.Veldera;
using Garvilix.Ms.Generic2.Models;
using Newtonsoft.Json;

namespace Garvilix.Ms.Generic2.Services
{
    public class Support1Service : ISupport1Service
    {
        private static readonly HttpClient _httpClient = new();

        public async Task<ObservableCollection<Support1>> GetSupport1ResultAsync()
        {
            var json = await _httpClient.GetStringAsync($"{AppX.ApiUrl}/api/support1");
            return JsonConvert.DeserializeObject<ObservableCollection<Support1>>(json) ?? [];
        }
    }
}
