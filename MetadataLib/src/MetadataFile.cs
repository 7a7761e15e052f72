/*
 * Parses a binary metadata file into named objects: a header of schema version and data size, a
 * data block that is skipped at first, a string table, and then an object index whose entries
 * point back into that data block. The constructor runs the loaders in file order on one shared
 * reader. LoadObjectData must come after LoadObjects because it seeks to each indexed object's
 * offset. An optional XML schema supplies type names, matched to each object by its first data
 * byte. Validate checks a ".rel" file against the file at the same path without that extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using rage.ToolLib.Reader;
using System.Windows;
using BinaryReader = rage.ToolLib.Reader.BinaryReader;

namespace MetadataLib
{
	/// <summary>
	/// Holds one entry from the object index plus the raw bytes read from its offset.
	/// </summary>
	public class MetadataObject
	{
		public byte[] Data { get; set; }
		public string Name { get; set; }
		public uint Offset { get; set; }
		public uint Size { get; set; }

		/// <summary>
		/// Used as an index into the schema's TypeDefinition list; it is 0 while Data has not been
		/// loaded.
		/// </summary>
		public byte TypeId
		{
			get { return Data != null ? Data[0] : (byte)0; }
		}
		public string TypeName { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

	public class MetadataFile
	{
		public string FilePath { get; private set; }
		public uint DataSize { get; private set; }
		public bool IsBigEndian { get; private set; }
		public string SchemaPath { get; private set; }
		public uint Mode { get; private set; }
		public Dictionary<string, MetadataObject> ObjectLookup { get; private set; }
		public List<MetadataObject> Objects { get; private set; }
		public uint SchemaVersion { get; private set; }
		public List<string> StringTable { get; private set; }

		/// <summary>
		/// Total stream length, used only as an upper bound when checking counts and sizes read
		/// from the file.
		/// </summary>
		private readonly long streamLength;

		/// <summary>
		/// Only this overload sets FilePath, after the stream constructor has run, so instances
		/// built from a stream pass Validate without any checks.
		/// </summary>
		public MetadataFile(string filePath, bool isBigEndian, string schemaPath, uint mode)
			: this(new MemoryStream(File.ReadAllBytes(filePath)), isBigEndian, schemaPath, mode)
		{
			FilePath = filePath;
		}

		public MetadataFile(Stream stream, bool isBigEndian, string schemaPath, uint mode)
		{
			IsBigEndian = isBigEndian;
			SchemaPath = schemaPath;
			Mode = mode;

			stream.Seek(0, SeekOrigin.Begin);
			streamLength = stream.Length;

			try
			{
				var br = new BinaryReader(stream, isBigEndian);

				SchemaVersion = br.ReadUInt();
				DataSize = br.ReadUInt();
				// The data block is read later by absolute seeks, once the object index gives each
				// object's offset.
				br.Seek(DataSize, SeekOrigin.Current);

				LoadStringTable(br);

				LoadObjects(br);

				// Needs Objects already filled by LoadObjects, and it moves the reader to each
				// object's offset, so it runs last.
				LoadObjectData(br, schemaPath);
			}
			catch (Exception ex)
			{
				// A read failure is reported but not rethrown; the object is then left with no
				// objects, and StringTable may still be null.
				MessageBox.Show("Failed to open file: " + ex.Message);
				Objects = new List<MetadataObject>();
				ObjectLookup = new Dictionary<string, MetadataObject>();
			}
		}

		/// <summary>
		/// Returns true when there is nothing to check: no path, not a .rel file, or no objects.
		/// Otherwise it stops at the first mismatch, showing a message box and returning false.
		/// </summary>
		public bool Validate()
		{
			if (String.IsNullOrEmpty(FilePath))
				return true;

			var fileExtension = Path.GetExtension(FilePath);

			if (!(fileExtension != null && fileExtension.ToLower().EndsWith(".rel")))
				return true;

			var devFilePath = FilePath.Substring(0, FilePath.Length - ".rel".Length);

			if (!File.Exists(devFilePath))
			{
				MessageBox.Show("Failed to find dev version of file: " + devFilePath, "Validation Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			if (!Objects.Any())
			{
				MessageBox.Show("No objects found in metadata file", "Validation Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return true;
			}

			// For example "a.rel" is checked against "a". If that file fails to load, its own
			// constructor reports the error and leaves no objects, so the count check below fails.
			var devMetadata = new MetadataFile(devFilePath, IsBigEndian, SchemaPath, Mode);

			if (Objects.Count != devMetadata.Objects.Count)
			{
				MessageBox.Show("Release version of file has " + Objects.Count +
								" object(s) but the dev version has " + devMetadata.Objects.Count + " object(s) - these should match", 
								"Validation Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			var releaseFileSize = new FileInfo(FilePath).Length;
			var devFileSize = new FileInfo(devFilePath).Length;
			var objectComparisonBytes = 3 * Objects.Count; // release file has three less bytes per object

			// With 4 objects and a 1000-byte release file, the dev file must be exactly 1012
			// bytes.
			if (devFileSize != releaseFileSize + objectComparisonBytes)
			{
				MessageBox.Show("Release file size (" + releaseFileSize + " bytes) does not match expected size (" +
								(devFileSize - objectComparisonBytes) + " bytes)", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			for (var i = 0; i < Objects.Count; ++i)
			{
				var releaseData = Objects[i].Data;
				
				var devData = devMetadata.Objects[i].Data;
				// Objects are paired by position, not by name. Bytes 1 to 3 of the dev data are
				// dropped and the type byte at index 0 is kept, so a 10-byte dev object is
				// compared as 7 bytes.
				var devDataModified = devData.ToList();
				devDataModified.RemoveRange(1, 3);
				devData = devDataModified.ToArray();

				if (releaseData.Length != devData.Length)
				{
					MessageBox.Show("Object data lengths do not match: " + Objects[i].Name, "Validation Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
					return false;
				}

				var comparer = EqualityComparer<byte>.Default;

				for (var byteIndex = 0; byteIndex < releaseData.Length; ++byteIndex)
				{
					if (!comparer.Equals(releaseData[byteIndex], devData[byteIndex]))
					{
						MessageBox.Show("Byte " + byteIndex + " of object data does not match dev version: " + Objects[i].Name, 
										"Validation Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
						return false;
					}
				}
			}

			return true;
		}

		private void LoadObjectData(BinaryReader br, string schemaPath)
		{
			var typeNames = new List<string>();

			if (schemaPath != null)
			{
				var schemaDoc = XDocument.Load(schemaPath);

				foreach (var typeDefNode in schemaDoc.Root.Elements("TypeDefinition"))
					typeNames.Add(typeDefNode.Attribute("name").Value);
			}

			foreach (var obj in Objects)
			{
				// Each size is bounded by the whole stream length before the int cast and the
				// read.
				if (obj.Size > streamLength)
					throw new InvalidDataException("Object size exceeds file size: " + obj.Name);

				// Offsets count from the start of the data block, which follows the 8-byte header
				// of version and size.
				br.Seek(obj.Offset + 8, SeekOrigin.Begin);

				obj.Data = br.ReadBytes((int)obj.Size, false);

				// Objects whose type byte is past the end of the schema's list, or that have no
				// schema, keep a null TypeName.
				if (typeNames.Count > obj.TypeId)
					obj.TypeName = typeNames[obj.TypeId];
			}
		}

		private void LoadObjects(BinaryReader br)
		{
			var objectCount = br.ReadUInt();
			br.ReadUInt(); // unknown

			// each object entry takes at least 9 bytes (name length, offset and size)
			if (objectCount > streamLength / 9)
				throw new InvalidDataException("Object count exceeds file size: " + objectCount);

			// As an example of the bound above, a 900-byte stream allows at most 100 entries.
			Objects = new List<MetadataObject>((int)objectCount);
			ObjectLookup = new Dictionary<string, MetadataObject>((int)objectCount);

			for (var i = 0u; i < objectCount; ++i)
			{
				var nameLength = br.ReadByte();
				var nameBytes = br.ReadBytes(nameLength, false);
				var obj = new MetadataObject { Name = Encoding.ASCII.GetString(nameBytes), Offset = br.ReadUInt(), Size = br.ReadUInt() };

				Objects.Add(obj);
				// Dictionary.Add throws on a duplicate name. The constructor catches this and
				// leaves both collections empty.
				ObjectLookup.Add(obj.Name, obj);
			}
		}

		private void LoadStringTable(BinaryReader br)
		{
			br.ReadUInt(); // unknown
			var strCount = br.ReadUInt();

			// each string takes at least 5 bytes (a 4 byte value and a terminator)
			if (strCount > streamLength / 5)
				throw new InvalidDataException("String count exceeds file size: " + strCount);

			// These values come as one block of 4 bytes per string, ahead of the strings
			// themselves.
			br.Seek(strCount * 4, SeekOrigin.Current); // unknown values

			StringTable = new List<string>((int)strCount);

			for (var i = 0u; i < strCount; ++i)
				StringTable.Add(br.ReadCString());
		}
	}
}
