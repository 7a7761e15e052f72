using System;
using System.Xml;

namespace rage
{
    /// <summary>
    /// One project of the project list. Its values are kept as attributes of its node, so that
    /// audProjectList.Save writes them; a missing attribute reads as null or false.
    /// </summary>
    public class audProjectEntry
    {
        private readonly XmlElement m_Node;

        public audProjectEntry(XmlNode node)
        {
            this.m_Node = (XmlElement)node;
        }

        public string Name
        {
            get { return this.GetValue("name"); }
            set { this.m_Node.SetAttribute("name", value); }
        }

        public string Password
        {
            get { return this.GetValue("password"); }
            set { this.m_Node.SetAttribute("password", value); }
        }

        /// <summary>
        /// The path of the project's settings file.
        /// </summary>
        public string ProjectSettings
        {
            get { return this.GetValue("projectSettings"); }
            set { this.m_Node.SetAttribute("projectSettings", value); }
        }

        public bool GrabLatestPS3
        {
            get { return this.GetFlag("grabLatestPS3"); }
            set { this.m_Node.SetAttribute("grabLatestPS3", value.ToString()); }
        }

        public bool GrabLatestX360
        {
            get { return this.GetFlag("grabLatestX360"); }
            set { this.m_Node.SetAttribute("grabLatestX360", value.ToString()); }
        }

        public bool GrabLatestPC
        {
            get { return this.GetFlag("grabLatestPC"); }
            set { this.m_Node.SetAttribute("grabLatestPC", value.ToString()); }
        }

        private string GetValue(string name)
        {
            return this.m_Node.HasAttribute(name) ? this.m_Node.GetAttribute(name) : null;
        }

        private bool GetFlag(string name)
        {
            return String.Compare(this.GetValue(name), "true", true) == 0;
        }
    }
}
