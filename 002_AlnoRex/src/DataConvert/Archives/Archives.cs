using System.IO;
using System.IO.Compression;

namespace AlnoRex.DataConvert.Archives
{
	/// <summary>
	/// Zip archives of a folder (a .kmz is a zip of doc.kml and its images).
	/// </summary>
	public class Archives
	{
		/// <summary>
		/// Writes the files of folder into zipFile, each entry named by its path below folder with
		/// '/' separators. An existing zipFile is replaced.
		/// </summary>
		/// <param name="folder">folder whose files are zipped</param>
		/// <param name="zipFile">zip file to write</param>
		/// <param name="subFolders">true: the files of all subfolders too; false: top folder only</param>
		/// <param name="pattern">file name pattern such as "*.kml"; null takes every file</param>
		public static void ToZip(string folder, string zipFile, bool subFolders, string pattern)
		{
			if (File.Exists(zipFile)) File.Delete(zipFile);
			string root = Path.GetFullPath(folder).TrimEnd('\\', '/');
			SearchOption opt = subFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			using (ZipArchive zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
			{
				foreach (string file in Directory.GetFiles(root, pattern ?? "*", opt))
				{
					string name = Path.GetFullPath(file).Substring(root.Length + 1).Replace('\\', '/');
					zip.CreateEntryFromFile(file, name);
				}
			}
		}
	}
}
