using System.IO;
using System.Text;
using System.Threading.Tasks;
using PCLStorage;

namespace SharedCode.Utilities
{
    /// <summary>
    /// File helpers over PCLStorage. Folder names are relative to the app's local storage.
    /// </summary>
    public static class PCLHelper
    {
        public static Task<bool> IsFolderExistAsync(string folderName)
        {
            return Task.FromResult(Directory.Exists(Path.Combine(FileSystem.Current.LocalStorage.Path, folderName)));
        }

        /// <summary>
        /// Creates the folder, if it is not there yet, and returns it.
        /// </summary>
        public static Task<IFolder> CreateFolder(string folderName)
        {
            Directory.CreateDirectory(Path.Combine(FileSystem.Current.LocalStorage.Path, folderName));
            return FileSystem.Current.LocalStorage.GetFolderAsync(folderName);
        }

        public static Task<bool> IsFileExistAsync(string fileName, IFolder folder)
        {
            return Task.FromResult(File.Exists(Path.Combine(folder.Path, fileName)));
        }

        public static async Task<string> ReadAllTextAsync(string fileName, IFolder folder)
        {
            using (var reader = new StreamReader(Path.Combine(folder.Path, fileName), Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Writes content to the file, replacing what it held.
        /// </summary>
        public static async Task WriteTextAllAsync(string fileName, string content, IFolder folder)
        {
            using (var writer = new StreamWriter(Path.Combine(folder.Path, fileName), false, new UTF8Encoding(false)))
            {
                await writer.WriteAsync(content);
            }
        }
    }
}
