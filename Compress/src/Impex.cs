using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Compress
{
	/// <summary>
	/// Import and export of the project's data files: an object graph in BinaryFormatter,
	/// packed with LZSS.
	/// </summary>
	public class Impex
	{
		public Impex()
		{
		}

		public object ImportData(string path)
		{
			using(MemoryStream ms = new MemoryStream())
			{
				new Lzss.lzss().Decode(path, ms);
				ms.Position = 0;
				return new BinaryFormatter().Deserialize(ms);
			}
		}

		/// <summary>Writes the object to the file; returns the error text, or "" when it was written.</summary>
		public string ExportData(object data, string path)
		{
			try
			{
				string dir = Path.GetDirectoryName(Path.GetFullPath(path));
				Directory.CreateDirectory(dir);
				using(MemoryStream ms = new MemoryStream())
				{
					new BinaryFormatter().Serialize(ms, data);
					ms.Position = 0;
					new Lzss.lzss().Encode(ms, path);
				}
				return "";
			}
			catch(Exception e)
			{
				return e.Message;
			}
		}
	}
}
