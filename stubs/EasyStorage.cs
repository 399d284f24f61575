// Stand-in for the EasyStorage save library: a save device on real files, one folder per
// container under a root folder in the user's data directory.
using System.IO;

namespace EasyStorage
{
    public delegate void FileAction(Stream stream);

    /// <summary>
    /// Only the synchronous FileExists, Save and Load are declared here; EasyStorage's
    /// IAsyncSaveDevice also has asynchronous variants with completion events.
    /// </summary>
    public interface IAsyncSaveDevice
    {
        bool FileExists(string containerName, string fileName);
        void Save(string containerName, string fileName, FileAction saveAction);
        void Load(string containerName, string fileName, FileAction loadAction);
    }

    public class FileSaveDevice : IAsyncSaveDevice
    {
        private readonly string Root;

        public FileSaveDevice(string root)
        {
            Root = root;
        }

        private string PathOf(string containerName, string fileName)
        {
            return Path.Combine(Root, containerName, fileName);
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(PathOf(containerName, fileName));
        }

        public void Save(string containerName, string fileName, FileAction saveAction)
        {
            Directory.CreateDirectory(Path.Combine(Root, containerName));
            using (FileStream stream = File.Create(PathOf(containerName, fileName)))
                saveAction(stream);
        }

        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (FileStream stream = File.OpenRead(PathOf(containerName, fileName)))
                loadAction(stream);
        }
    }
}
