using System.Text;

namespace rage.ToolLib
{
    /// <summary>
    /// A 32-bit hash of a string, used as the key of object, type, slot and bank names. Set Value
    /// and read Key. The algorithm is Bob Jenkins' one-at-a-time hash over the UTF-8 bytes of the
    /// string; an empty or null string hashes to 0.
    /// </summary>
    public class Hash
    {
        public string Value { get; set; }

        public uint Key
        {
            get
            {
                uint hash = 0;
                if (string.IsNullOrEmpty(Value))
                {
                    return hash;
                }
                foreach (byte b in Encoding.UTF8.GetBytes(Value))
                {
                    hash += b;
                    hash += hash << 10;
                    hash ^= hash >> 6;
                }
                hash += hash << 3;
                hash ^= hash >> 11;
                hash += hash << 15;
                return hash;
            }
        }
    }
}
