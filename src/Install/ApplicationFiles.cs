using System;
using System.IO;
using System.Linq;

namespace ZalraTix.Install
{
	/// <summary>
	/// Locates this program's executable and copies its files into an installation folder.
	/// </summary>
	public class ApplicationFiles
	{
		/// <summary>
		/// The full path of this program's executable, taken from its own assembly so that a host
		/// process such as a test runner does not stand in for it.
		/// </summary>
		public static string AppPath => typeof(ApplicationFiles).Assembly.Location;

		/// <summary>
		/// The executable's file name with its extension, for example ZalraTix.exe.
		/// </summary>
		public static string AppFullName => Path.GetFileName(AppPath);

		/// <summary>
		/// Copies the executable, its .config file and the .dll files beside it into the folder,
		/// replacing older copies; nothing is copied when the program already runs from there.
		/// Returns the folder that holds environ.ini, which is the installation folder itself.
		/// </summary>
		public string InstallTo(string folder)
		{
			var sourceFolder = Path.GetDirectoryName(AppPath) ?? "";
			var targetFolder = Path.GetFullPath(folder);

			if (string.Equals(Path.GetFullPath(sourceFolder).TrimEnd(Path.DirectorySeparatorChar),
				targetFolder.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
			{
				return targetFolder;
			}

			Directory.CreateDirectory(targetFolder);

			var files = Directory.GetFiles(sourceFolder, "*.dll")
				.Concat(new[] {AppPath, AppPath + ".config"})
				.Where(File.Exists);
			foreach (var file in files)
			{
				File.Copy(file, Path.Combine(targetFolder, Path.GetFileName(file)), true);
			}

			return targetFolder;
		}
	}
}
