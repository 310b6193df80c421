/*
 * Implements the storage calls on the local file system, under the folder named by the
 * LocalStoragePath setting, with FullPath turning each "/"-separated path into a path under that
 * root. Every method catches and logs exceptions and returns false, an empty list or null rather
 * than throwing. Unlike the FTP manager, UploadFile makes the parent folders itself and overwrites
 * an existing file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace SeldeTix.Optimizer.Logic.Storage
{
    /// <summary>
    /// Storage backend over a folder on this machine, the LocalStoragePath setting; remote paths
    /// are "/"-separated and relative to that folder.
    /// </summary>
    public class LocalStorageManager : IStorageManager
    {
        private readonly string _rootPath;

        public LocalStorageManager()
        {
            _rootPath = ConfigurationManager.AppSettings["LocalStoragePath"];
        }

        private string FullPath(string remotePath)
        {
            // The leading '/' is removed because Path.Combine drops the root when its second part
            // is rooted. So "/a/b.txt" gives the root plus "a" and "b.txt", joined by the platform
            // separator. A null root makes Path.Combine throw, which each caller catches.
            return Path.Combine(_rootPath, remotePath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        public bool CreateDirectory(string directoryName)
        {
            try
            {
                Directory.CreateDirectory(FullPath(directoryName));
                return true;
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return false;
            }
        }

        public bool DeleteFile(string remoteFilePath)
        {
            try
            {
                var path = FullPath(remoteFilePath);
                // A missing file gives false without an exception, which the tests rely on.
                if (!File.Exists(path))
                {
                    return false;
                }
                File.Delete(path);
                return true;
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return false;
            }
        }

        /// <summary>
        /// Gives "directoryName/name" for each file, as S3 gives full keys.
        /// </summary>
        public List<string> ExploreDirectory(string directoryName)
        {
            try
            {
                var path = FullPath(directoryName);
                if (!Directory.Exists(path))
                {
                    return new List<string>();
                }
                // Only files directly in the folder are listed; subfolders and their contents are
                // not.
                return Directory.GetFiles(path).Select(p => directoryName + "/" + Path.GetFileName(p)).ToList();
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return new List<string>();
            }
        }

        public bool UploadFile(string localFilePath, string remoteFilePath)
        {
            try
            {
                var path = FullPath(remoteFilePath);
                // The target's parent folder is created first, so a path into a new folder works
                // without an earlier CreateDirectory.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(localFilePath, path, true);
                return true;
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return false;
            }
        }

        public byte[] DownloadFile(string remoteFilePath)
        {
            try
            {
                return File.ReadAllBytes(FullPath(remoteFilePath));
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
                return null;
            }
        }
    }
}
