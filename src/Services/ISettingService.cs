/*
 * Contract for reading one setting value, selected by web id and setting id.
 */
namespace Garvilix.Ms.Generic2.Services
{
    public interface ISettingService
    {
        public Task<string> GetSettingValueAsync(int webId, int settingId);
    }
}
