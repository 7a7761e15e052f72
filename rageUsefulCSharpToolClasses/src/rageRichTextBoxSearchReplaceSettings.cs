/*
 * Keeps one set of search options plus the find and replace history lists, and turns them to and
 * from an XML string with XmlSerializer. Serialize writes the object to a temporary file and reads
 * the text back. Deserialize writes the text to a temporary file, parses a fresh instance from it
 * and copies that into this one with CopyFrom, so this object changes only after a full parse. The
 * history lists reach the XML through string-array mirror properties, while the serializer ignores
 * the list properties themselves.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace rageUsefulCSharpToolClasses
{
    public class rageRichTextBoxSearchReplaceSettings
    {
        /// <summary>
        /// Created here and guarded by the setter below, so FindReplaceOptions never returns null.
        /// </summary>
        rageRichTextBoxSearchReplaceOptions m_searchReplaceOptions = new rageRichTextBoxSearchReplaceOptions();
        List<string> m_findHistory = new List<string>();
        List<string> m_replaceHistory = new List<string>();

        public rageRichTextBoxSearchReplaceSettings()
        {
            Reset();
        }

        public rageRichTextBoxSearchReplaceOptions FindReplaceOptions
        {
            get
            {
                return m_searchReplaceOptions;
            }
            set
            {
                // A null assignment is dropped and the current options object is kept.
                if (null != value)
                    m_searchReplaceOptions = value;
            }
        }

        [XmlIgnore]
        public List<string> FindHistory
        {
            get
            {
                return m_findHistory;
            }
            set
            {
                m_findHistory = value;
            }
        }

        /// <summary>
        /// XmlSerializer handles this array in place of the list. The getter hands out a copy for
        /// writing, and the setter refills the existing list, so a List reference obtained earlier
        /// from FindHistory sees the loaded entries. A null array leaves the list empty.
        /// </summary>
        [XmlArray("FindHistory")]
        public string[] FindHistoryXml
        {
            get
            {
                return m_findHistory.ToArray();
            }
            set
            {
                m_findHistory.Clear();
                if (null != value)
                    m_findHistory.AddRange(value);
            }
        }

        [XmlIgnore]
        public List<string> ReplaceHistory
        {
            get
            {
                return m_replaceHistory;
            }
            set
            {
                m_replaceHistory = value;
            }
        }

        /// <summary>
        /// The same mirror as FindHistoryXml, for the replace history, written under a
        /// ReplaceHistory element.
        /// </summary>
        [XmlArray("ReplaceHistory")]
        public string[] ReplaceHistoryXml
        {
            get
            {
                return m_replaceHistory.ToArray();
            }
            set
            {
                m_replaceHistory.Clear();
                if (null != value)
                    m_replaceHistory.AddRange(value);
            }
        }

        /// <summary>
        /// Puts every option back to empty text and false flags and empties both histories. The
        /// constructor runs this too, and XmlSerializer goes through that constructor when it
        /// creates an instance, so loaded values start from this state.
        /// </summary>
        public void Reset()
        {
            FindReplaceOptions.FindText = string.Empty;
            FindReplaceOptions.MatchCase = false;
            FindReplaceOptions.NoHighlight = false;
            FindReplaceOptions.ReplaceText = string.Empty;
            FindReplaceOptions.Reverse = false;
            FindReplaceOptions.WholeWord = false;
            m_findHistory.Clear();
            m_replaceHistory.Clear();
        }

        /// <summary>
        /// Copies the option values one at a time into this object's own options instead of taking
        /// f's options object, so the two settings never share an options instance. The histories
        /// are copied into the existing lists. A null f leaves this object unchanged.
        /// </summary>
        public void CopyFrom(rageRichTextBoxSearchReplaceSettings f)
        {
            if (null == f)
                return;

            FindReplaceOptions.FindText = f.FindReplaceOptions.FindText;
            FindReplaceOptions.MatchCase = f.FindReplaceOptions.MatchCase;
            FindReplaceOptions.NoHighlight = f.FindReplaceOptions.NoHighlight;
            FindReplaceOptions.ReplaceText = f.FindReplaceOptions.ReplaceText;
            FindReplaceOptions.Reverse = f.FindReplaceOptions.Reverse;
            FindReplaceOptions.WholeWord = f.FindReplaceOptions.WholeWord;

            FindHistory.Clear();
            FindHistory.AddRange(f.FindHistory);
            ReplaceHistory.Clear();
            ReplaceHistory.AddRange(f.ReplaceHistory);
        }

        /// <summary>
        /// Returns the XML text, or null if writing or reading the temporary file fails. The file
        /// created by Path.GetTempFileName is deleted on every path out.
        /// </summary>
        public string Serialize()
        {
            string tempfilename = Path.GetTempFileName();
            TextWriter tw = null;
            try
            {
                tw = new StreamWriter(tempfilename);
                XmlSerializer s = new XmlSerializer(GetType());
                s.Serialize(tw, this);
                // The writer is closed before the file is reopened for reading below, so the
                // reader sees all of the written XML.
                tw.Close();
            }
            catch (Exception e)
            {
                if (null != tw)
                    tw.Close();
                Console.WriteLine("rageRichTextBoxSearchReplaceSettings Error serializing to tempfile '{0}': {1}", tempfilename, e.Message);
                File.Delete(tempfilename);
                return null;
            }

            string serializedText = null;
            TextReader tr = null;
            try
            {
                tr = new StreamReader(tempfilename);
                serializedText = tr.ReadToEnd();
                tr.Close();
            }
            catch (Exception e)
            {
                if (null != tr)
                    tr.Close();
                Console.WriteLine("rageRichTextBoxSearchReplaceSettings Error loading tempfile '{0}': {1}", tempfilename, e.Message);
                File.Delete(tempfilename);
                return null;
            }

            File.Delete(tempfilename);

            return serializedText;
        }

        /// <summary>
        /// Returns true only after the parsed settings have been copied in. On any failure it logs
        /// to the console, deletes the temporary file and returns false, leaving this object as it
        /// was.
        /// </summary>
        public bool Deserialize(string serializedText)
        {
            string tempfilename = Path.GetTempFileName();
            TextWriter tw = null;
            try
            {
                tw = new StreamWriter(tempfilename);
                tw.Write(serializedText);
                tw.Close();
            }
            catch (Exception e)
            {
                if (null != tw)
                    tw.Close();
                Console.WriteLine("rageRichTextBoxSearchReplaceSettings Error writing tempfile '{0}': {1}", tempfilename, e.Message);
                File.Delete(tempfilename);
                return false;
            }

            FileStream fs = null;
            try
            {
                fs = new FileStream(tempfilename, FileMode.Open, FileAccess.Read);
                XmlSerializer s = new XmlSerializer(GetType());
                // The as cast yields null if the parsed root is not this type, and that case is
                // handled just below.
                rageRichTextBoxSearchReplaceSettings settings = s.Deserialize(fs) as rageRichTextBoxSearchReplaceSettings;
                fs.Close();
                if (null == settings)
                {
                    Console.WriteLine("rageRichTextBoxSearchReplaceSettings unable to deserialize '{0}'", tempfilename);
                    File.Delete(tempfilename);
                    return false;
                }
                CopyFrom(settings);
            }
            catch (Exception e)
            {
                if (null != fs)
                    fs.Close();
                Console.WriteLine("rageRichTextBoxSearchReplaceSettings Error deserializing '{0}': {1}", tempfilename, e.Message);
                File.Delete(tempfilename);
                return false;
            }
            File.Delete(tempfilename);

            return true;
        }
    }
}
