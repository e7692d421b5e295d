// Stand-in for the PCLStorage package, which no registry serves: the members the app calls,
// over real folders on disk. LocalStorage is the app's data folder.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public interface IFolder
    {
        string Path { get; }

        Task<IFolder> GetFolderAsync(string name, CancellationToken cancellationToken = default(CancellationToken));
    }

    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// The named subfolder; throws DirectoryNotFoundException when it is not there.
        /// </summary>
        public Task<IFolder> GetFolderAsync(string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(path);
            }
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }
    }

    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage
        {
            get
            {
                return new FileSystemFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create));
            }
        }
    }
}
