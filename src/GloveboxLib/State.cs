using System;
using System.IO;

namespace GloveboxLib
{
    /// <summary>
    /// Where the program keeps its files.
    /// </summary>
    public static class State
    {
        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static readonly string appDir = Path.GetDirectoryName(typeof(State).Assembly.Location);

        /// <summary>
        /// The user's documents folder, ending in its separator.
        /// </summary>
        public static readonly string myDocumentsPath =
            Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar;
    }
}
