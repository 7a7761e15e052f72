using System;
using System.IO;
using System.Text.RegularExpressions;
using MemTrackerControls;

namespace MemTracker
{
	/// <summary>
	/// Reads a tracking file (the lines TrackerComponent.SaveReport writes, see the README) and
	/// turns each line into the component's calls. Every line read is handed on as a
	/// MessageLine, the first and last of a file flagged as its start and end.
	/// </summary>
	class TrackingStreamReader
	{
		public delegate void MessageLineEventHandler( MessageLine line );

		/// <summary>
		/// A saved report's name reads "N. name (time)", with "*" when tracking deallocations;
		/// the report gets its number and time again when it is read back.
		/// </summary>
		static readonly Regex s_reportName = new Regex( @"^\d+\. (.*) \([^()]*\)\*?$" );

		TrackerComponent m_tracker;
		uint m_lineCount;

		public TrackingStreamReader( TrackerComponent tracker )
		{
			m_tracker = tracker;
		}

		public event MessageLineEventHandler LineRead;

		public void ReadFile( string filename )
		{
			string[] lines = File.ReadAllLines( filename );
			for ( int i = 0; i < lines.Length; i++ )
			{
				ReadLine( lines[i] );
				MessageLine.FileFlag flag = MessageLine.FileFlag.None;
				if ( i == 0 )
					flag = MessageLine.FileFlag.Start;
				else if ( i == lines.Length - 1 )
					flag = MessageLine.FileFlag.End;
				if ( LineRead != null )
					LineRead( new MessageLine( m_lineCount++, lines[i], flag ) );
			}
		}

		/// <summary>
		/// Error lines (Te, Me) only record what the tracker found; reading them back does
		/// nothing, the tracker finds the same again.
		/// </summary>
		public void ReadLine( string line )
		{
			string[] parts = line.Split( ';' );
			if ( parts.Length < 2 )
				return;
			uint threadId = uint.Parse( parts[0] );
			switch ( parts[1] )
			{
				case "Pl":
					// The available figures follow an empty field; the last field is the tracking flag.
					m_tracker.Platform = parts[2];
					m_tracker.SetAvailableMemory( threadId, ParseFigures( parts, 4, parts.Length - 1 ), false );
					m_tracker.TrackDeallocations = bool.Parse( parts[parts.Length - 1] );
					break;
				case "Ps":
					m_tracker.PushStackAction( threadId, parts[3] );
					break;
				case "Pp":
					m_tracker.PopStackAction( threadId );
					break;
				case "Ta":
					m_tracker.TallyAllocationAction( threadId, uint.Parse( parts[2] ), int.Parse( parts[3] ), uint.Parse( parts[4] ) );
					break;
				case "In":
					m_tracker.AddDataType( parts[7], uint.Parse( parts[4] ) );
					m_tracker.AddFilename( parts[8], uint.Parse( parts[5] ) );
					m_tracker.AddInfoAction( threadId, uint.Parse( parts[2] ), uint.Parse( parts[3] ), uint.Parse( parts[4] ), uint.Parse( parts[5] ), int.Parse( parts[6] ) );
					break;
				case "Ua":
					m_tracker.UntallyAllocationAction( threadId, uint.Parse( parts[2] ), uint.Parse( parts[4] ) );
					break;
				case "Ue":
					m_tracker.UntallyAllocationAction( threadId, uint.Parse( parts[2] ), uint.Parse( parts[3] ) );
					break;
				case "Re":
					Match match = s_reportName.Match( parts[2] );
					m_tracker.AddReportAction( threadId, match.Success ? match.Groups[1].Value : parts[2], ParseFigures( parts, 4, parts.Length ), bool.Parse( parts[3] ) );
					break;
			}
		}

		static uint[] ParseFigures( string[] parts, int start, int end )
		{
			uint[] figures = new uint[end - start];
			for ( int i = start; i < end; i++ )
				figures[i - start] = uint.Parse( parts[i] );
			return figures;
		}
	}
}
