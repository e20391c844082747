/*
 * Hands out the SSPStorage kept under a given storage key.
 */
namespace IXBERO.Cloud
{
    public interface ISSPStorageController
    {
        SSPStorage Get(string storageKey);
    }
}
