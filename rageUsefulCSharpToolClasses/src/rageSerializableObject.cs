/*
 * Base for objects saved to and loaded from XML with XmlSerializer, using their runtime type, that
 * also tracks where the object lives on disk. SaveFile records the target directory in the
 * serialized OriginalFileLocation. LoadFile reads a new instance, copies it into this one through
 * the virtual CopyFrom, then records the file in the non-serialized CurrentFilename. Serialize and
 * Deserialize reuse those two methods through a temp file so they can work on strings. The path
 * helpers use the two stored locations to turn file references into relative paths and back.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace rageUsefulCSharpToolClasses
{
    [Serializable]
    public abstract class rageSerializableObject : IRageClonableObject, ICloneable
    {
        public abstract object Clone();

        /// <summary>
        /// Directory of the file the object was last saved to. It is part of the XML, so after a
        /// load it holds the directory the file was written from, which can differ from where it
        /// was read.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string OriginalFileLocation
        {
            get { return m_originalFileLocation; }
            set { m_originalFileLocation = value; }
        }
        /// <summary>
        /// Excluded from XML. SaveFile sets it to the name as given, and LoadFile sets it to the
        /// full path.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CurrentFilename
        {
            get { return m_currentFilename; }
            set { m_currentFilename = value; }
        }

        /// <summary>
        /// In this class, every equality path ends in object's reference comparison, so two
        /// distinct instances are never equal. GetHashCode matches that.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Params are null, so equals is false (might make sense to throw an exception here)
            if (obj == null)
            {
                return false;
            }

            if (base.Equals(obj))
            {
                return true;
            }

            return obj is rageSerializableObject && this.Equals(obj as rageSerializableObject);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// This is the overload LoadFile calls. The base version only copies the two path fields
        /// through the typed overload, so a subclass must override it for its own data to survive a
        /// load.
        /// </summary>
        public virtual void CopyFrom(IRageClonableObject other)
        {
            if (other == null)
            {
                return;
            }
            if (other is rageSerializableObject)
            {
                this.CopyFrom(other as rageSerializableObject);
            }
        }

        public virtual void Reset()
        {
            this.OriginalFileLocation = string.Empty;
            this.CurrentFilename = string.Empty;
        }

        public void CopyFrom(rageSerializableObject other)
        {
            if (other == null)
            {
                return;
            }
            // Copying from the same instance does nothing.
            if (base.Equals(other))
            {
                return;
            }
            this.OriginalFileLocation = other.OriginalFileLocation;
            this.CurrentFilename = other.CurrentFilename;
        }

        public bool Equals(rageSerializableObject other)
        {
            if (other == null)
            {
                return false;
            }
            return base.Equals(other);
        }

        /// <summary>
        /// Relative to OriginalFileLocation. With no location set, the path is returned unchanged
        /// apart from its separators.
        /// </summary>
        public string GetRelativePath(string path)
        {
            return rageSerializableObject.GetRelativePath(this.OriginalFileLocation, path);
        }

        /// <summary>
        /// currentPath is the directory of CurrentFilename, or empty when no file has been set.
        /// </summary>
        public string GetAbsolutePath(string path)
        {
            if (!string.IsNullOrEmpty(this.CurrentFilename))
            {
                return rageSerializableObject.GetAbsolutePath(this.OriginalFileLocation, Path.GetDirectoryName(this.CurrentFilename), path);
            }
            return rageSerializableObject.GetAbsolutePath(this.OriginalFileLocation, string.Empty, path);
        }

        /// <summary>
        /// The path fields are set before serializing so the XML records the target's absolute
        /// directory. For example, saving to C:\data\x.xml stores C:\data. On failure the error
        /// goes into status, and the fields may already point at the new file.
        /// </summary>
        public void SaveFile(string filename, out rageStatus status)
        {
            TextWriter serializationWriter = null;
            try
            {
                // The writer is opened first, so a path that cannot be opened fails before the
                // fields change.
                serializationWriter = new StreamWriter(filename);
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                this.OriginalFileLocation = Path.GetDirectoryName(Path.GetFullPath(filename));
                this.CurrentFilename = filename;

                serializer.Serialize(serializationWriter, this);
            }
            catch (Exception exSerial)
            {
                status = new rageStatus(string.Format("Error serializing '{0}': {1}", filename, exSerial.Message));
                return;
            }
            finally
            {
                if (serializationWriter != null)
                {
                    serializationWriter.Close();
                }
            }
            status = new rageStatus();
        }
        /// <summary>
        /// Deserializes a new instance of the runtime type and copies it into this object rather
        /// than replacing it. A null result or any exception gives a failing status.
        /// </summary>
        public void LoadFile(string filename, out rageStatus status)
        {
            FileStream fileReader = null;
            try
            {
                fileReader = new FileStream(filename, FileMode.Open, FileAccess.Read);
                XmlSerializer deserializer = new XmlSerializer(this.GetType());
                object objectToLoad = deserializer.Deserialize(fileReader);
                if (objectToLoad == null)
                {
                    status = new rageStatus(string.Format("Unable to deserialize '{0}'", filename));
                    return;
                }
                this.CopyFrom(objectToLoad as IRageClonableObject);
                // Set after CopyFrom, which would otherwise leave the loaded object's
                // CurrentFilename, empty because XML skips it.
                CurrentFilename = Path.GetFullPath(filename);
            }
            catch (Exception exSerial)
            {
                status = new rageStatus(string.Format("Error deserializing '{0}': {1}", filename, exSerial.Message));
                return;
            }
            finally
            {
                if (fileReader != null)
                {
                    fileReader.Close();
                }
            }
            status = new rageStatus();
        }
        /// <summary>
        /// Returns the XML text, or null on failure with status explaining why. The temp file is
        /// deleted on every path.
        /// </summary>
        public string Serialize(out rageStatus status)
        {
            string tempFile = Path.GetTempFileName();
            // SaveFile points the object at the temp file; its own file is put back after.
            string originalFileLocation = this.OriginalFileLocation;
            string currentFilename = this.CurrentFilename;
            this.SaveFile(tempFile, out status);
            this.OriginalFileLocation = originalFileLocation;
            this.CurrentFilename = currentFilename;
            if (!status.Success())
            {
                File.Delete(tempFile);
                return null;
            }
            string result = null;
            TextReader tempReader = null;

            try
            {
                tempReader = new StreamReader(tempFile);
                result = tempReader.ReadToEnd();
                tempReader.Close();
            }
            catch (Exception exRead)
            {
                if (tempReader != null)
                {
                    tempReader.Close();
                }
                status = new rageStatus(string.Format("{0} Error loading tempfile '{1}': {2}", this.GetType().Name, tempFile, exRead.Message));
                File.Delete(tempFile);
                return null;
            }
            File.Delete(tempFile);
            return result;
        }
        /// <summary>
        /// Parses XML text into this object through a temp file and LoadFile. OriginalFileLocation
        /// comes from the text, while CurrentFilename is restored so the temp name does not stick.
        /// </summary>
        public void Deserialize(string serializedText, out rageStatus status)
        {
            string tempFile = Path.GetTempFileName();
            TextWriter tempWriter = null;

            try
            {
                tempWriter = new StreamWriter(tempFile);
                tempWriter.Write(serializedText);
                tempWriter.Close();
            }
            catch (Exception exWrite)
            {
                if (tempWriter != null)
                {
                    tempWriter.Close();
                }
                status = new rageStatus(string.Format("{0} Error writing tempfile '{1}': {2}", this.GetType().Name, tempFile, exWrite.Message));
                File.Delete(tempFile);
                return;
            }
            string currentFilename = this.CurrentFilename;
            this.LoadFile(tempFile, out status);
            this.CurrentFilename = currentFilename;
            File.Delete(tempFile);
        }
        /// <summary>
        /// Builds path2 relative to the directory path1, comparing segments case-insensitively. For
        /// example, C:\a\b and C:\a\c\f.txt share C: and a, so one .. is emitted for b, followed by
        /// c\ and f.txt, giving ..\c\f.txt.
        /// </summary>
        public static string GetRelativePath(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
            {
                //If the first path is empty then there is no relative path - just return the path we want
                return path2.Replace('/', '\\');
            }
            else if (string.IsNullOrEmpty(path2))
            {
                //If the second one is empty we'll pretend its the current path, which is no relative path
                return string.Empty;
            }

            // Assert that they're on the same drive...
            if (Path.GetPathRoot(path1).ToLower() != Path.GetPathRoot(path2).ToLower())
            {
                // Paths with different roots cannot be related, so path2 comes back whole, with
                // backslashes.
                return path2.Replace('/', '\\');
            }

            string[] paths1 = path1.Replace('/', '\\').Split('\\');
            string[] paths2 = path2.Replace('/', '\\').Split('\\');

            int idx1 = 0;
            int idx2 = 0;
            // Matching stops before path2's last segment, so its final name is always emitted even
            // when every earlier segment matches.
            while (idx1 < paths1.Length && idx2 < paths2.Length - 1 &&
                    paths1[idx1].ToLower() == paths2[idx2].ToLower())
            {
                ++idx1;
                ++idx2;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (; idx1 < paths1.Length; ++idx1)
            {
                sb.Append("..");
                sb.Append('\\');
            }

            for (; idx2 < paths2.Length - 1; ++idx2)
            {
                sb.Append(paths2[idx2]);
                sb.Append('\\');
            }
            sb.Append(paths2[idx2]);

            return sb.ToString();
        }
        /// <summary>
        /// Resolves relativePath against originalPath only when the two bases differ and
        /// relativePath begins with exactly one .. per segment of originalPath after the first.
        /// Otherwise it resolves against currentPath. For example, C:\proj\data has three segments,
        /// so ..\..\x.txt (two ..) resolves from it to C:\x.txt, while ..\x.txt resolves from
        /// currentPath.
        /// </summary>
        public static string GetAbsolutePath(string originalPath, string currentPath, string relativePath)
        {
            if (originalPath != null && originalPath.ToLower() != currentPath.ToLower())
            {
                string[] paths = originalPath.Replace('/', '\\').Split(Path.DirectorySeparatorChar);
                string[] rels = relativePath.Replace('/', '\\').Split(Path.DirectorySeparatorChar);

                int which = 0;
                int idx = 0;
                for (; idx < rels.Length; ++idx)
                {
                    if (rels[idx] != "..")
                    {
                        break;
                    }
                    ++which;
                }
                if (which == paths.Length - 1)
                {
                    return Path.GetFullPath(Path.Combine(originalPath.Replace('/', '\\'), relativePath.Replace('/', '\\')));
                }
            }
            // An empty currentPath makes Path.GetFullPath resolve against the process working
            // directory.
            return Path.GetFullPath(Path.Combine(currentPath.Replace('/', '\\'), relativePath.Replace('/', '\\')));
        }

        private string m_originalFileLocation = string.Empty;
        private string m_currentFilename = string.Empty;

        protected rageSerializableObject()
        {
        }
    }
}
