/*
 * Declares the operations every storage backend offers: creating directories, listing them, and
 * uploading, downloading and deleting files by remote path.
 */
using System.Collections.Generic;

namespace SeldeTix.Optimizer.Logic.Storage
{
    public interface IStorageManager
    {
        bool CreateDirectory(string directoryName);                
        bool DeleteFile(string remoteFilePath);
        List<string> ExploreDirectory(string directoryName);            
        bool UploadFile(string localFilePath, string remoteFilePath);
        byte[] DownloadFile(string remoteFilePath);
    }    
}
