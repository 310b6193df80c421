/*
 * Moves a directory tree by creating the destination, moving each file into it, and recursing into
 * subdirectories. The emptied source is then deleted.
 */
using System;
using System.IO;

namespace SeldeTix.Helpers.Configs
{
    public class IOHelpers
    {
        public static void MoveDirectory(string sourceDir, string destinationDir)
        {
            // A missing source prints a fixed message and moves nothing.
            if (!Directory.Exists(sourceDir))
            {
                Console.WriteLine("Directory 'interp' not found in the extracted files.");
                return;
            }
            Directory.CreateDirectory(destinationDir);
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string destinationFile = Path.Combine(destinationDir, Path.GetFileName(file));
                // File.Move throws if a file with the same name already exists at the destination.
                File.Move(file, destinationFile);
            }

            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                string destinationSubDir = Path.Combine(destinationDir, Path.GetFileName(subDir));
                MoveDirectory(subDir, destinationSubDir);
            }

            Directory.Delete(sourceDir, true);
        }
    }
}
