/*
 * Rebuilds an XML listing of audio wave slots from a compiled metadata file. The constructor
 * resolves a single input, either a stream or a platform-specific path, and opens it as a
 * MetadataFile. Run then fills three lookups in order: bank paths keyed by hash from the pack list
 * XML, the WAVESLOTSLIST object, and every Slot object keyed by the hash of its name.
 * GenerateResult walks the hash list stored in WAVESLOTSLIST and resolves each hash to a Slot
 * object, which WriteObjectToFile decodes into a Slot element, turning its static bank hash back
 * into a pack\bank path. Any failed lookup prints a console message and produces a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using MetadataLib;

using rage.ToolLib;
using rage.ToolLib.Reader;

using WaveSlotDataLib.Enums;

using BinaryReader = rage.ToolLib.Reader.BinaryReader;

namespace WaveSlotDataLib
{
    public class WaveSlotDataGenerator
    {
        /// <summary>
        /// Default input when neither a path nor a stream is given; the constructor replaces
        /// {platform} case-insensitively.
        /// </summary>
        private const String AudioConfigPath = @"x:\dormevan\audio\dev\runtime\{platform}\config\AUDIOCONFIG.DAT4";
        private const String Schema = @"x:\dormevan\audio\dev\assets\objects\definitions\RAGEAudio\SimpleTypes.xml";
        private const String PackListFilePath = @"X:\dormevan\audio\dev\build\{platform}\BuiltWaves\BuiltWaves_PACK_LIST.xml";

        /// <summary>
        /// Passed unchanged as the mode argument to both MetadataFile constructor calls.
        /// </summary>
        private const UInt32 MetadataMode = 0;

        /// <summary>
        /// Key of the hash of the string "0"; WriteObjectToFile treats a bank hash equal to this,
        /// like a raw 0, as meaning no static bank.
        /// </summary>
        private readonly UInt32 zeroHash;
        private readonly String platform;

        public String InputPath { get; private set; }
        public MemoryStream InputStream { get; private set; }
        public String OutputPath { get; private set; }
        public Boolean BigEndian { get; private set; }

        public IDictionary<UInt32, String> Banks { get; private set; }
        public MetadataFile MetadataFile { get; private set; }
        public IDictionary<UInt32, MetadataObject> WaveSlotObjects { get; private set; }
        public MetadataObject WaveSlotsObject { get; private set; }

        /// <summary>
        /// Passing both inputPath and inputStream throws. A given stream is used as is; otherwise
        /// inputPath, or the default config path, is used and must already exist. bigEndian governs
        /// the metadata file and every later binary read.
        /// </summary>
        public WaveSlotDataGenerator(String platform, Boolean bigEndian, String inputPath = null, String outputPath = null, MemoryStream inputStream = null)
        {
            this.platform = platform;
            if (!String.IsNullOrEmpty(inputPath) && inputStream != null)
            {
                throw new Exception("Cannot have both inputPath and inputStream set");
            }

            InputStream = inputStream;
            if (inputStream == null)
            {
                InputPath = inputPath ?? AudioConfigPath;
                InputPath = Regex.Replace(InputPath, "{platform}", platform, RegexOptions.IgnoreCase);
                if (!File.Exists(InputPath))
                {
                    throw new Exception("Failed to find file: " + InputPath);
                }
            }
            OutputPath = outputPath;
            BigEndian = bigEndian;
            // The metadata file is parsed here, so Run only works with objects that are already
            // loaded.
            MetadataFile = inputStream != null ? new MetadataFile(InputStream, bigEndian, Schema, MetadataMode) : new MetadataFile(InputPath, bigEndian, Schema, MetadataMode);
            zeroHash = new Hash { Value = "0" }.Key;
        }

        /// <summary>
        /// Steps run in this order because GenerateResult needs Banks, WaveSlotsObject and
        /// WaveSlotObjects all filled. The first failure prints a message and returns null without
        /// saving. The document is written to disk only when OutputPath is non-empty.
        /// </summary>
        public XDocument Run()
        {
            // Load banks
            if (!LoadWaveBanks())
            {
                Console.WriteLine("Failed to load wave bank data");
                return null;
            }

            // Load wave slots
            MetadataObject waveSlotsObject;
            if (!MetadataFile.ObjectLookup.TryGetValue("WAVESLOTSLIST", out waveSlotsObject))
            {
                Console.WriteLine("Failed to find WaveSlots object in metadata file");
                return null;
            }
            WaveSlotsObject = waveSlotsObject;

            // Load wave slot objects
            if (!LoadWaveSlotObjects())
            {
                Console.WriteLine("Failed to load wave slot objects");
                return null;
            }

            XDocument result = GenerateResult();

            if (result != null && !String.IsNullOrEmpty(OutputPath))
            {
                result.Save(OutputPath);
            }

            return result;
        }

        /// <summary>
        /// Keys each bank by the hash of "packName\bankName", e.g. pack SFX with bank FOO gives the
        /// key of hash("SFX\FOO"), mapped to that same path string. WriteObjectToFile looks up each
        /// slot's static bank hash in this map. Pack file names are resolved against the pack
        /// list's own directory.
        /// </summary>
        private Boolean LoadWaveBanks()
        {
            Banks = new Dictionary<UInt32, String>();

            String packListFilePath = Regex.Replace(PackListFilePath, "{platform}", platform, RegexOptions.IgnoreCase);
            if (!File.Exists(packListFilePath))
            {
                Console.WriteLine("Failed to find pack list file: " + packListFilePath);
                return false;
            }

            String packDir = new FileInfo(packListFilePath).Directory.FullName;

            XDocument packListXml = XDocument.Load(packListFilePath);
            // A missing pack file or a missing name attribute aborts the whole load and leaves
            // Banks partly filled.
            foreach (XElement packFileElem in packListXml.Descendants("PackFile"))
            {
                String packFilePath = Path.Combine(packDir, packFileElem.Value);
                if (!File.Exists(packFilePath))
                {
                    Console.WriteLine("Failed to find pack file: " + packFilePath);
                    return false;
                }

                XDocument packFileXml = XDocument.Load(packFilePath);
                foreach (XElement packElem in packFileXml.Descendants("Pack"))
                {
                    XAttribute packNameAtt = packElem.Attribute("name");
                    if (packNameAtt == null)
                    {
                        Console.WriteLine("Failed to find pack name attribute");
                        return false;
                    }
                    String packName = packNameAtt.Value;

                    foreach (XElement bankElem in packElem.Descendants("Bank"))
                    {
                        XAttribute bankNameAtt = bankElem.Attribute("name");
                        if (bankNameAtt == null)
                        {
                            Console.WriteLine("Failed to find bank name attribute");
                            return false;
                        }
                        String bankName = bankNameAtt.Value;
                        String bankPath = packName + "\\" + bankName;

                        Hash hash = new Hash { Value = bankPath };
                        // A later bank with the same path, or one whose hash collides, overwrites
                        // the earlier entry.
                        Banks[hash.Key] = bankPath;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Indexes every object of type Slot by the hash of its name, which is how WAVESLOTSLIST
        /// refers to slots. Colliding names overwrite each other, and this method never returns
        /// false.
        /// </summary>
        private Boolean LoadWaveSlotObjects()
        {
            WaveSlotObjects = new Dictionary<UInt32, MetadataObject>();

            foreach (MetadataObject obj in MetadataFile.Objects)
            {
                if (obj.TypeName != "Slot")
                {
                    continue;
                }

                Hash hash = new Hash { Value = obj.Name };

                WaveSlotObjects[hash.Key] = obj;
            }

            return true;
        }

        private XDocument GenerateResult()
        {
            XDocument result = new XDocument();

            XElement rootElem = new XElement("WaveSlots");
            result.Add(rootElem);

            // The WAVESLOTSLIST data starts with a 12-byte header of three 32-bit values, skipped
            // here. It is followed by one 32-bit slot-name hash per slot up to the end of the
            // data. Slots appear in the XML in list order, and an empty list yields a bare
            // WaveSlots root.
            MemoryStream waveSlotsMemoryStream = new MemoryStream(WaveSlotsObject.Data);
            BinaryReader waveSlotsReader = new BinaryReader(waveSlotsMemoryStream, BigEndian);

            waveSlotsReader.ReadUInt();
            waveSlotsReader.ReadUInt();
            waveSlotsReader.ReadUInt();

            while (waveSlotsMemoryStream.Position < waveSlotsMemoryStream.Length)
            {
                UInt32 hash = waveSlotsReader.ReadUInt();

                MetadataObject obj;
                // An unknown hash discards the whole document instead of returning a partial one.
                if (!WaveSlotObjects.TryGetValue(hash, out obj))
                {
                    Console.WriteLine("Failed to find object with hash: " + hash);
                    return null;
                }

                if (!WriteObjectToFile(obj, rootElem))
                {
                    Console.WriteLine("Failed to write object to file: " + obj.Name);
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Decodes one Slot object's data and appends a Slot element to rootElem. The first two
        /// 32-bit values are skipped. The load type byte sits at offset 8, followed by three
        /// padding bytes, then 32-bit MaxHeaderSize (12), Size (16), StaticBank hash (20),
        /// MaxMetadataSize (24) and MaxDataSize (28). The element is attached before the bank
        /// lookup, so a false return leaves a partial Slot in the tree, and GenerateResult then
        /// drops the whole document.
        /// </summary>
        private Boolean WriteObjectToFile(MetadataObject obj, XElement rootElem)
        {
            MemoryStream memoryStream = new MemoryStream(obj.Data);
            BinaryReader reader = new BinaryReader(memoryStream, BigEndian);

            reader.ReadUInt();
            reader.ReadUInt();
            Byte loadType = reader.ReadByte(); // LoadType
            reader.ReadBytes(3, BigEndian); // Padding
            UInt32 maxHeaderSize = reader.ReadUInt(); // MaxHeaderSize
            UInt32 size = reader.ReadUInt(); // Size
            UInt32 bankHash = reader.ReadUInt(); // StaticBank
            UInt32 maxMetadataSize = reader.ReadUInt(); // MaxMetadataSize
            UInt32 maxDataSize = reader.ReadUInt(); // MaxDataSize

            XElement slotElem = new XElement("Slot");
            rootElem.Add(slotElem);

            XElement nameElem = new XElement("Name");
            slotElem.Add(nameElem);
            nameElem.SetAttributeValue("content", "ascii");
            nameElem.Value = obj.Name;

            XElement loadTypeElem = new XElement("LoadType");
            slotElem.Add(loadTypeElem);
            loadTypeElem.SetAttributeValue("content", "ascii");
            // A byte with no SlotLoadType member, such as 5, becomes its number string "5" instead
            // of failing.
            loadTypeElem.Value = ((SlotLoadType)Enum.ToObject(typeof(SlotLoadType), loadType)).ToString();

            // The elements are written in a different order from the binary fields: Size is
            // written last.
            XElement maxHeaderSizeElem = new XElement("MaxHeaderSize");
            slotElem.Add(maxHeaderSizeElem);
            maxHeaderSizeElem.SetAttributeValue("value", maxHeaderSize);

            XElement maxMetadataSizeElem = new XElement("MaxMetadataSize");
            slotElem.Add(maxMetadataSizeElem);
            maxMetadataSizeElem.SetAttributeValue("value", maxMetadataSize);

            XElement maxDataSizeElem = new XElement("MaxDataSize");
            slotElem.Add(maxDataSizeElem);
            maxDataSizeElem.SetAttributeValue("value", maxDataSize);

            XElement sizeElem = new XElement("Size");
            slotElem.Add(sizeElem);
            sizeElem.SetAttributeValue("value", size);

            // Both a raw 0 and the hash of "0" mean no static bank, so the element is left out.
            // Any other hash must resolve through Banks, or the slot fails.
            if (bankHash != 0 && bankHash != zeroHash)
            {
                String bankPath;
                if (!Banks.TryGetValue(bankHash, out bankPath))
                {
                    Console.WriteLine("Failed to find static bank path for hash: " + bankHash);
                    return false;
                }

                XElement staticBankElem = new XElement("StaticBank");
                slotElem.Add(staticBankElem);
                staticBankElem.SetAttributeValue("content", "ascii");
                staticBankElem.Value = bankPath;
            }

            return true;
        }
    }
}
