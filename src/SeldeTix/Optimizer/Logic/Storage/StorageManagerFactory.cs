/*
 * Picks a storage backend from a type name and copies a local directory tree into any backend it
 * is given. UploadDirectory walks the tree depth first. At each level it lists the remote
 * directory once and skips files already there by name. It then uploads the rest, creates each
 * subdirectory and recurses into it, optionally logging each step to a StringBuilder.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;

namespace SeldeTix.Optimizer.Logic.Storage
{
    public class StorageManagerFactory
    {
        /// <summary>
        /// Matches storageType case-insensitively, or passes it to ProxyStorageManager when
        /// useproxy is set. An unknown type throws ArgumentException and a null type throws on
        /// ToLower; both are logged and yield null, so callers must check the result.
        /// </summary>
        public static IStorageManager CreateInstance(string storageType, bool useproxy = false)
        {
            try
            {
                if (useproxy)
                {
                    return new ProxyStorageManager(storageType);
                }
                else
                {
                    switch (storageType.ToLower())
                    {
                        case "s3":
                            return new S3StorageManager();

                        case "ftp":
                            return new FtpStorageManager();

                        case "local":
                            return new LocalStorageManager();

                        case "web":
                            // Uses the WebStorageURL app setting, or the built-in address when
                            // that setting is absent.
                            return new WebAPIStorageManager(ConfigurationManager.AppSettings["WebStorageURL"] ?? "http://203.0.113.10/fm");

                        default:
                            throw new ArgumentException("Invalid storage type specified.");
                    }
                }

            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
            }

            return null;
        }

        /// <summary>
        /// For example, with a.txt and b.txt locally and ToDir/a.txt remotely, enforce false
        /// uploads only b.txt to ToDir/b.txt, and enforce true uploads both. Matching uses the file
        /// name only.
        /// </summary>
        public static void UploadDirectory(string FromDir, string ToDir, IStorageManager myStorage, StringBuilder logger = null, bool enforce = false)
        {
            try
            {
                var files = Directory.GetFiles(FromDir);

                var existsFiles = myStorage.ExploreDirectory(ToDir).Select(p => Path.GetFileName(p));

                if (!enforce)
                {
                    files = files.Where(p => !existsFiles.Contains(Path.GetFileName(p))).ToArray();
                }

                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file);
                    string cloudFilePath = ToDir + "/" + fileName;

                    // Only a file that was uploaded is written to the log.
                    if (myStorage.UploadFile(file, cloudFilePath) && logger!=null)
                    {
                        logger.AppendLine("*>:"+cloudFilePath);
                    }
                }

                // Each subdirectory is logged and recursed into whatever CreateDirectory returns.
                // Each call has its own catch, so a failure in one subtree is logged and the loop
                // moves on to the next subdirectory.
                foreach (string subdirectory in Directory.GetDirectories(FromDir))
                {
                    string subdirectoryName = Path.GetFileName(subdirectory);
                    string cloudSubdirectoryPath = ToDir + "/" + subdirectoryName;

                    myStorage.CreateDirectory(cloudSubdirectoryPath);

                    if (logger!=null)
                    {
                        logger.AppendLine(">>:" + cloudSubdirectoryPath);
                    }

                    UploadDirectory(subdirectory, cloudSubdirectoryPath, myStorage, logger, enforce);
                }
            }
            catch (Exception ee)
            {
                Welrilio.Helpers.Logger.Instance.Error(ee);
            }
        }
    }
}
