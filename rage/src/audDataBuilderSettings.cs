/*
 * Parses the build machine's settings XML. A required "Mail" child becomes an
 * AudioDataBuilderMailSettings holding the host, the sender and the recipient list. Both
 * constructors walk child nodes by element name and skip names they do not know. They validate
 * after the loop, so missing or invalid data throws during construction rather than on later use.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace rage
{
    public class audDataBuilderSettings
    {
        public audDataBuilderSettings(XmlNode settingsNode)
        {
            if (settingsNode == null) throw new ArgumentNullException("settingsNode");

            // If several "Mail" children appear, each one replaces the previous, so the last one
            // wins.
            foreach (XmlNode node in settingsNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Mail":
                        MailSettings = new AudioDataBuilderMailSettings(node);
                        break;
                }
            }

            // Checked after the loop because "Mail" may appear in any position among the children.
            if (MailSettings == null) throw new ApplicationException("Missing required \"Mail\" node from AudioDataBuilderSettings");
        }

        /// <summary>
        /// Mail settings for the build machine
        /// </summary>
        public AudioDataBuilderMailSettings MailSettings { get; private set; }
    }

    public class AudioDataBuilderMailSettings
    {
        public AudioDataBuilderMailSettings(XmlNode mailNode)
        {
            if (mailNode == null) throw new ArgumentNullException("mailNode");

            // Addresses are gathered in a local list and published only at the end, after
            // validation, as a read-only wrapper.
            var addressList = new List<string>();

            foreach (XmlNode node in mailNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Host":
                        this.Host = node.InnerText;
                        break;

                    case "FromAddress":
                        this.FromAddress = node.InnerText;
                        break;

                    case "Addresses":
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            if (childNode.Name != "Address") continue;

                            var address = childNode.InnerText;
                            if (!Regex.IsMatch(address, @".+\@.+\..+")) throw new ArgumentException(String.Format("Invalid e-mail address in AudioDataBuilderSettings: {0}", address));

                            addressList.Add(address);
                        }
                        break;
                }
            }

            // FromAddress is not validated and stays null when its child element is absent.
            if (String.IsNullOrEmpty(this.Host)) throw new ApplicationException("Invalid mail host specified in AudioDataBuilderSettings");
            if (addressList.Count == 0) throw new ApplicationException("No e-mail addresses specified in AudioDataBuilderSettings");

            Addresses = addressList.AsReadOnly();
        }

        /// <summary>
        /// Mail host
        /// </summary>
        public string Host { get; private set; }

        /// <summary>
        /// Sender e-mail address
        /// </summary>
        public string FromAddress { get; private set; }

        /// <summary>
        /// Mail recipients
        /// </summary>
        public IList<string> Addresses { get; private set; }
    }
}
