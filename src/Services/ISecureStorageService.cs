/*
 * Contract for storing a private key and reading it back asynchronously.
 */
namespace Garvilix.Ms.Generic2.Services
{
    public interface ISecureStorageService
    {
        public Task StorePrivateKey();

        public Task<string> GetPrivateKey();
    }
}
