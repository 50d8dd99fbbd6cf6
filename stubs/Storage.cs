// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage, which MonoGame does not have: a
// container is a real folder on disk, one per title name.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        /// <summary>The folder that holds every container; ~/.local/share is made where an account lacks it.</summary>
        internal static string sRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SavedGames");

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Path.Combine(sRootPath, titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>The folder the program runs from.</summary>
        public static string TitleLocation
        {
            get { return AppContext.BaseDirectory; }
        }

        public void Dispose()
        {
        }
    }
}
