// Stand-in for Silverlight 5 (System.IO.IsolatedStorage); not Silverlight.
// The store is a folder (Silverlight.StandIn.Host.IsolatedStorageRoot); the quota comes from the host.
// Silverlight.Xaml.targets drops .NET's own System.IO.IsolatedStorage reference so that these types are the ones seen.
using System;
using System.IO;
using System.Linq;
using Silverlight.StandIn;

namespace System.IO.IsolatedStorage
{
	public sealed class IsolatedStorageFile : IDisposable
	{
		private readonly string _root;

		private IsolatedStorageFile(string root) { _root = root; }

		public static IsolatedStorageFile GetUserStoreForApplication()
		{
			Directory.CreateDirectory(Host.IsolatedStorageRoot);
			return new IsolatedStorageFile(Host.IsolatedStorageRoot);
		}

		public long Quota => Host.IsolatedStorageQuota;
		public long AvailableFreeSpace => Quota - new DirectoryInfo(_root).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);

		/// <summary>
		/// Any larger quota is granted at once, whereas Silverlight asks the user and returns false
		/// if the user declines.
		/// </summary>
		public bool IncreaseQuotaTo(long newQuotaSize)
		{
			if (newQuotaSize <= Quota)
				throw new ArgumentException("The new quota must be larger than the old quota.", "newQuotaSize");
			Host.IsolatedStorageQuota = newQuotaSize;
			return true;
		}

		public bool FileExists(string path) => File.Exists(map(path));
		public bool DirectoryExists(string path) => Directory.Exists(map(path));
		public void CreateDirectory(string dir) => Directory.CreateDirectory(map(dir));
		public void DeleteFile(string file) => File.Delete(map(file));
		public void DeleteDirectory(string dir) => Directory.Delete(map(dir));
		public string[] GetFileNames(string searchPattern) => names(searchPattern, false);
		public string[] GetDirectoryNames(string searchPattern) => names(searchPattern, true);
		public IsolatedStorageFileStream CreateFile(string path) => new IsolatedStorageFileStream(map(path), FileMode.Create, FileAccess.ReadWrite);
		public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access) => new IsolatedStorageFileStream(map(path), mode, access);
		public void Dispose() { }

		private string map(string path) => Path.Combine(_root, path.Replace('\\', '/').TrimStart('/'));

		private string[] names(string searchPattern, bool directories)
		{
			string full = map(searchPattern), dir = Path.GetDirectoryName(full), pattern = Path.GetFileName(full);
			if (!Directory.Exists(dir))
				return new string[0];
			return (directories ? Directory.GetDirectories(dir, pattern) : Directory.GetFiles(dir, pattern)).Select(Path.GetFileName).ToArray();
		}
	}

	/// <summary>
	/// Writes are not held to the quota here, whereas Silverlight throws IsolatedStorageException
	/// once a write would go past it.
	/// </summary>
	public class IsolatedStorageFileStream : FileStream
	{
		internal IsolatedStorageFileStream(string path, FileMode mode, FileAccess access) : base(path, mode, access, FileShare.Read) { }
	}
}
