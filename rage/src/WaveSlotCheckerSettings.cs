/*
 * Reads wave slot checker configuration from an XML element: who to notify, the sender and SMTP
 * endpoint, and per-platform size limits for named wave slots. All parsing happens once in the
 * constructor, which walks the direct children of the given node and fills properties that only
 * the constructor sets. Limits are stored as ordered lists of slot/size pairs, one list per
 * platform, so the same slot may appear more than once in a list.
 */
using System;
using System.Collections.Generic;

namespace rage
{
    public class WaveSlotCheckerSettings
    {
        public WaveSlotCheckerSettings(System.Xml.XmlNode settingsNode)
        {
            if (settingsNode == null)
            {
                throw new ArgumentNullException("settingsNode");
            }

            // The collections are created before the loop so they are empty rather than null when
            // the matching elements are absent.
            NotificationRecipients = new HashSet<string>();
            WaveSlotLimitsPs3 = new List<KeyValuePair<string, uint>>();
            WaveSlotLimitsXbox360 = new List<KeyValuePair<string, uint>>();
            WaveSlotLimitsPc = new List<KeyValuePair<string, uint>>();
            
            // Children with other names are ignored. A repeated scalar element such as SmtpHost
            // overwrites the earlier value, while repeated NotificationRecipients or Limits blocks
            // add to what is already collected.
            foreach (System.Xml.XmlNode childNode in settingsNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "NotificationRecipients":
                        foreach (System.Xml.XmlNode recipientNode in childNode.ChildNodes)
                        {
                            if (recipientNode.Name == "Recipient")
                            {
                                // The set drops recipients whose text matches exactly; with the
                                // default comparer, entries differing only in case are kept
                                // separately.
                                NotificationRecipients.Add(recipientNode.InnerText);
                            }
                        }
                        break;

                    case "NotificationSender":
                        NotificationSender = childNode.InnerText;
                        break;

                    case "SmtpHost":
                        SmtpHost = childNode.InnerText;
                        break;

                    case "SmtpPort":
                        int port;
                        // If SmtpPort is absent the property stays 0; a present but non-numeric
                        // value stops construction.
                        if (!int.TryParse(childNode.InnerText, out port))
                        {
                            throw new Exception("Failed to get SMTP port: " + childNode.InnerText);
                        }
                        SmtpPort = port;
                        break;

                    case "Limits":
                        foreach (System.Xml.XmlNode limitNode in childNode.ChildNodes)
                        {
                            if (limitNode.Name != "Limit")
                            {
                                continue;
                            }

                            if (limitNode.Attributes == null)
                            {
                                throw new Exception("<Limit> element expected to have attributes");
                            }

                            // Each Limit must carry non-empty slot, maxSize and platform
                            // attributes; any missing one throws, so a single bad entry aborts
                            // loading the whole settings node.
                            var slotAttribute = limitNode.Attributes["slot"];
                            if (slotAttribute == null || String.IsNullOrEmpty(slotAttribute.Value))
                            {
                                throw new Exception("<Limit> element requires 'slot' attribute");
                            }
                            
                            var maxSizeAttribute = limitNode.Attributes["maxSize"];
                            if (maxSizeAttribute == null || String.IsNullOrEmpty(maxSizeAttribute.Value))
                            {
                                throw new Exception("<Limit> element requires 'maxSize' attribute");
                            }

                            var platformAttribute = limitNode.Attributes["platform"];
                            if (platformAttribute == null || String.IsNullOrEmpty(platformAttribute.Value))
                            {
                                throw new Exception("<Limit> element requires 'platform' attribute");
                            }
                            
                            var slot = slotAttribute.Value;
                            uint maxSize;
                            // maxSize must fit a uint, so a negative value or one above 4294967295
                            // fails parsing and throws.
                            if (!uint.TryParse(maxSizeAttribute.Value, out maxSize))
                            {
                                throw new Exception("Failed to parse limit 'maxSize' value: " + maxSizeAttribute.Value);
                            }

                            // platform is a semicolon-separated list, so one Limit can apply to
                            // several platforms; empty segments, such as those from a trailing
                            // ';', are skipped.
                            var platforms = platformAttribute.Value.Split(new char[] { ';' });
                            foreach (var platform in platforms)
                            {
                                if (String.IsNullOrEmpty(platform))
                                {
                                    continue;
                                }

                                // Example: slot="ambSpeech" maxSize="1048576" platform="PS3;pc"
                                // adds ("AMBSPEECH", 1048576) to both the Ps3 and Pc lists; the
                                // slot name is upper-cased and the platform match ignores case.
                                var pair = new KeyValuePair<string, uint>(slot.ToUpper(), maxSize);
                                switch (platform.ToLower())
                                {
                                    case "ps3":
                                        WaveSlotLimitsPs3.Add(pair);
                                        break;

                                    case "xbox360":
                                        WaveSlotLimitsXbox360.Add(pair);
                                        break;

                                    case "pc":
                                        WaveSlotLimitsPc.Add(pair);
                                        break;

                                    default:
                                        // Any platform other than ps3, xbox360 or pc throws, even
                                        // after earlier platforms in the same attribute were
                                        // already added to their lists.
                                        throw new Exception("Invalid platform specified in Limit: " + platform);
                                }
                            }
                        }
                        break;
                }
            }            
        }

        // Key   : Slot (ex: "AMBSPEECH"). Value : Size in bytes        
        public IList<KeyValuePair<string, uint>> WaveSlotLimitsPs3 { get; private set; }
        public IList<KeyValuePair<string, uint>> WaveSlotLimitsXbox360 { get; private set; }
        public IList<KeyValuePair<string, uint>> WaveSlotLimitsPc { get; private set; }

        public HashSet<string> NotificationRecipients { get; private set; }
        public string NotificationSender { get; private set; }

        public string SmtpHost { get; private set; }
        public int SmtpPort { get; private set; }
    }
}
