/*
 * Holds one numbered line of message text and whether it starts or ends a file, kept as byte
 * masks.
 */
using System;
using System.Text;
using System.Windows.Forms.Design;

namespace MemTracker
{
	class MessageLine
	{
		public enum FileFlag
		{
			None    = 0,
			Start   = (1 << 0),
			End     = (1 << 1)
		};

		const byte StartFileMask = 0xF;
		const byte EndFileMask = 0xF0;

		uint m_index;
		string m_text;
		byte m_fileFlag = (byte)FileFlag.None;

		public MessageLine(uint index, string text, FileFlag flag)
		{
			m_index = index;
			m_text = text;
			// Start | End (value 3) falls to the default case, so that line is marked neither
			// start nor end.
			switch (flag)
			{
				case FileFlag.Start:
					m_fileFlag = StartFileMask;
					break;

				case FileFlag.End:
					m_fileFlag = EndFileMask;
					break;

				default:
					m_fileFlag = 0x0;
					break;
			}
		}

		public uint Index { get { return m_index; } set { m_index = value; } }
		public string Text { get { return m_text; } }

		public bool IsStartFile
		{
			get { return (m_fileFlag & StartFileMask) == StartFileMask; }
			// The byte is reset first, so the flags are exclusive: setting one true clears the
			// other, and setting either false clears both.
			set { m_fileFlag = 0; if (value) m_fileFlag = StartFileMask; }
		}

		public bool IsEndFile
		{
			get { return (m_fileFlag & EndFileMask) == EndFileMask; }
			set { m_fileFlag = 0; if (value) m_fileFlag = EndFileMask; }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Index 3 with text "abc" gives "3.  abc", with two spaces after the period.
			sb.Append(m_index);
			sb.Append(". ");
			sb.Append(" ");
			sb.Append(m_text);

			return sb.ToString();
		}

		public override int GetHashCode()
		{
			// The hash comes from the text alone, so lines with the same text but different
			// indexes share it.
			return m_text.GetHashCode();
		}
	}
}
