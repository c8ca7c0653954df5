using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace GloveboxLib
{
    /// <summary>
    /// What the program asks of the device it runs on.
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// True on a Pocket PC (Windows CE) only.
        /// </summary>
        public static bool IsPocketPC
        {
            get { return Environment.OSVersion.Platform == PlatformID.WinCE; }
        }

        /// <summary>
        /// True shows the wait cursor, false ends it.
        /// </summary>
        public static bool Cursor
        {
            set { System.Windows.Forms.Cursor.Current = value ? Cursors.WaitCursor : Cursors.Default; }
        }

        /// <summary>
        /// The storage cards: the folders in the file system's root that are marked temporary.
        /// </summary>
        public static string[] GetStorageCardNames()
        {
            List<string> names = new List<string>();
            try
            {
                foreach (string dir in Directory.GetDirectories(Path.DirectorySeparatorChar.ToString()))
                {
                    if ((File.GetAttributes(dir) & FileAttributes.Temporary) == FileAttributes.Temporary)
                    {
                        names.Add(Path.GetFileName(dir));
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return names.ToArray();
        }
    }
}
