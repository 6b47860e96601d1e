/*
 * Contract for fetching Support1 results asynchronously as an observable collection.
 */
using System.Collections.ObjectModel;
using Garvilix.Ms.Generic2.Models;

namespace Garvilix.Ms.Generic2.Services
{
    public interface ISupport1Service
    {
        public Task<ObservableCollection<Support1>> GetSupport1ResultAsync();
    }
}
