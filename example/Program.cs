/*
 * Picks a storage backend by name and copies a local folder into a remote folder with the same
 * last name. It prints the upload log and the remote listing. It then calls the web API's
 * Example/Echo action with the storage and folder names and prints each key and value it returns.
 */
using SeldeTix.Optimizer.Logic.Storage;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using WelriLio.WebTools.Client;

namespace Example
{
    /// <summary>
    /// Mirrors a folder into a storage, lists it back, and sends one call to the web API.
    /// Usage: Example.exe local|ftp|s3|web FOLDER
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With anything other than exactly two arguments, or with a type the factory does not
            // know, storage is null; the usage text is printed and the exit code is 1.
            var storage = args.Length == 2 ? StorageManagerFactory.CreateInstance(args[0]) : null;
            if (storage == null)
            {
                Console.WriteLine("Usage: Example.exe local|ftp|s3|web FOLDER");
                return 1;
            }

            // The remote folder name is the last segment of the full local path: "data/in/" keeps
            // its trailing slash through GetFullPath, loses it here and gives "in".
            var remoteFolder = Path.GetFileName(Path.GetFullPath(args[1]).TrimEnd('/'));
            storage.CreateDirectory(remoteFolder);
            var log = new StringBuilder();
            StorageManagerFactory.UploadDirectory(args[1], remoteFolder, storage, log);
            Console.Write(log);

            Console.WriteLine("In " + remoteFolder + ":");
            storage.ExploreDirectory(remoteFolder).ForEach(Console.WriteLine);

            using (var client = new ModernAPIClient(ConfigurationManager.AppSettings["ApiURL"]))
            {
                var parameters = new Dictionary<string, object> { { "storage", args[0] }, { "folder", remoteFolder } };
                // The final true makes the client send the srqK security key with the call.
                var data = client.GetAction<Dictionary<string, string>>("Example", "Echo", parameters, true);
                foreach (var pair in data)
                {
                    Console.WriteLine("API: " + pair.Key + " = " + pair.Value);
                }
            }
            return 0;
        }
    }
}
