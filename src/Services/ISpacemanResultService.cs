/*
 * Contract for reading spaceman results, either stored ones by a count of last rows or the latest
 * ones relative to a timestamp.
 */
using System.Collections.ObjectModel;
using Garvilix.Ms.Generic2.Models;

namespace Garvilix.Ms.Generic2.Services
{
    public interface ISpacemanResultService
    {
        public Task<ObservableCollection<SpacemanResult>> GetStoredResultAsync(int lastRowCount);

        public Task<ObservableCollection<SpacemanResult>> GetLatestResultAsync(DateTime timeStamp);
    }
}
