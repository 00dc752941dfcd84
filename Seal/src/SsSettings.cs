using System.IO;
using System.Xml.Serialization;

namespace SsSettings
{
	/// <summary>Settings of type T kept in one XML file.</summary>
	public class SsSettings<T> where T : class, new()
	{
		public delegate bool FTryDeserialize(Stream stream, out T data);

		private readonly FTryDeserialize tryDeserialize;

		/// <summary>Reads the file when it exists; tryDeserialize, when not null, replaces the XmlSerializer.</summary>
		public SsSettings(string filename, FTryDeserialize tryDeserialize)
		{
			FileName = filename;
			this.tryDeserialize = tryDeserialize;
			if (File.Exists(filename))
				Read();
		}

		public T Data { get; set; }
		public string FileName { get; private set; }

		/// <summary>Loads Data from the file; false (Data unchanged) on failure.</summary>
		public virtual bool Read()
		{
			try
			{
				using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read))
				{
					T data;
					if (tryDeserialize != null)
					{
						if (!tryDeserialize(fs, out data))
							return false;
					}
					else
						data = (T)new XmlSerializer(typeof(T)).Deserialize(fs);
					Data = data;
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>Saves Data as XML, creating the folder; false on failure.</summary>
		public virtual bool Write()
		{
			try
			{
				string dir = Path.GetDirectoryName(FileName);
				if (!string.IsNullOrEmpty(dir))
					Directory.CreateDirectory(dir);
				using (FileStream fs = new FileStream(FileName, FileMode.Create, FileAccess.Write))
					new XmlSerializer(typeof(T)).Serialize(fs, Data);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
