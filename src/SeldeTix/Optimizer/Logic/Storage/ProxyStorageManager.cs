/*
 * Defers choosing a backend. The constructor only keeps the type name, and the StorageManager
 * property asks StorageManagerFactory.CreateInstance for the real manager on first use and then
 * reuses it, so each interface call is a plain forward.
 */
using System.Collections.Generic;

namespace SeldeTix.Optimizer.Logic.Storage
{
    /// <summary>
    /// Keeps the storage type unchecked and makes the real manager through the factory on the
    /// first call, then forwards every call to it.
    /// </summary>
    public class ProxyStorageManager : IStorageManager
    {
        private readonly string _storageType;
        private IStorageManager _storageManager;

        public ProxyStorageManager(string storageType)
        {
            _storageType = storageType;
        }

        private IStorageManager StorageManager
        {
            get
            {
                // When the factory gives null, as it does for an unknown type, the field stays
                // null and the factory is asked again on the next call. The forwarded call then
                // throws a NullReferenceException that is not caught here.
                if (_storageManager == null)
                {
                    _storageManager = StorageManagerFactory.CreateInstance(_storageType);
                }
                return _storageManager;
            }
        }

        public bool CreateDirectory(string directoryName)
        {
            return StorageManager.CreateDirectory(directoryName);
        }

        public bool DeleteFile(string remoteFilePath)
        {
            return StorageManager.DeleteFile(remoteFilePath);
        }

        public List<string> ExploreDirectory(string directoryName)
        {
            return StorageManager.ExploreDirectory(directoryName);
        }

        public bool UploadFile(string localFilePath, string remoteFilePath)
        {
            return StorageManager.UploadFile(localFilePath, remoteFilePath);
        }

        public byte[] DownloadFile(string remoteFilePath)
        {
            return StorageManager.DownloadFile(remoteFilePath);
        }
    }
}
