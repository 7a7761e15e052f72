/*
 * Holds one ped voice entry read from an XML element: its episode, speech pack, IDE path and game
 * object path, all taken from child element text in the constructor and exposed read-only
 * afterwards.
 */
using System.Xml;

namespace rage {
    public class audPedVoiceSettings {
        public audPedVoiceSettings(XmlNode node)
        {
            // Unrecognised children are ignored, missing ones leave their field null, and a
            // repeated element keeps the last value.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Episode":
                        this.m_Episode = childNode.InnerText;
                        break;
                    case "SpeechPack":
                        this.m_SpeechPack = childNode.InnerText;
                        break;
                    case "IdePath":
                        this.m_IDEPath = childNode.InnerText;
                        break;
                    case "GameObjectPath":
                        this.m_GameObjectPath = childNode.InnerText;
                        break;
                }
            }
        }

        public string Episode
        {
            get
            {
                return this.m_Episode;
            }
        }

        public string SpeechPack
        {
            get
            {
                return this.m_SpeechPack;
            }
        }

        public string IdePath
        {
            get
            {
                return this.m_IDEPath;
            }
        }

        /// <summary>
        /// Returns the text of the GameObjectPath element under a different property name.
        /// </summary>
        public string SpeechObjectPath
        {
            get
            {
                return this.m_GameObjectPath;
            }
        }

        private readonly string m_Episode;
        private readonly string m_SpeechPack;
        private readonly string m_IDEPath;
        private readonly string m_GameObjectPath;
    }
}
