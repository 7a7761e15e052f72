/*
 * Replays a saved tracking capture through TrackingStreamReader into a TrackerComponent. The lines
 * are written to a file in a fresh temp folder and read back, with every line reported through
 * LineRead. The test then checks the tracker's platform, report, memory figures and allocations.
 * Finally SaveReport writes the whole session out, and the result is compared with the input.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MemTracker;
using MemTrackerControls;
using Xunit;

namespace Tests.MemTracker
{
    [Collection("Allocation names")]
    public class TrackingStreamReaderTests
    {
        [Fact]
        public void TurnsLinesIntoTheTrackersState()
        {
            // The push and pop lines carry the stack name's hash, computed here at run time with
            // the same uint cast of GetHashCode that the tracker's Ps text uses, so the saved copy
            // can be compared field by field.
            uint level = (uint)"Level".GetHashCode();
            string[] lines =
            {
                "0;Pl;PS3;;0;1000;1000;1000;1000;1000;True",
                "1;Ps;" + level + ";Level",
                "1;Ta;4096;1;640",
                "1;In;4096;640;71;72;30;class CProp;prop.cpp",
                "1;In;4096;64;71;72;31;class CProp;prop.cpp",
                "1;In;4160;64;71;72;31;class CProp;prop.cpp",
                "1;Pp;" + level + ";Level",
                "1;Ta;8192;4;100",
                "1;Ua;8192;4;100",
                "1;Ue;12288;8",
                "1;Me;GameVirtual;360;400",
                "1;Re;0. Level (1/2/2026 3:04:05)*;True;0;400;1000;1000;1000;1000",
            };
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string input = Path.Combine(dir, "in.txt");
                File.WriteAllLines(input, lines);
                TrackerComponent tracker = new TrackerComponent();
                TrackingStreamReader reader = new TrackingStreamReader(tracker);
                List<MessageLine> read = new List<MessageLine>();
                reader.LineRead += read.Add;
                reader.ReadFile(input);

                Assert.Equal(lines, read.Select(l => l.Text));
                // Only the first line is marked as the start of the file, and only the last as its
                // end.
                Assert.Equal(new[] { true, false }, new[] { read[0].IsStartFile, read[0].IsEndFile });
                Assert.Equal(new[] { false, true }, new[] { read[11].IsStartFile, read[11].IsEndFile });
                Assert.False(read[5].IsStartFile || read[5].IsEndFile);

                Assert.Equal("PS3", tracker.Platform);
                Assert.True(tracker.TrackDeallocations);
                ReportItem report = tracker.Reports.Single();
                Assert.StartsWith("0. Level (", report.Name);
                Assert.EndsWith(")*", report.Name);
                // The console reports 400 free where 360 are tracked: flagged again.
                Assert.Equal(new uint[] { 0, 400, 1000, 1000, 1000, 1000 }, tracker.AvailableMemory);
                // Index 1 is the first Ta line, since the Ps line comes first. Its two 64-byte
                // info records at 4096 and 4160 (4096 + 64) are expected as its items, with []
                // added to the type name.
                Allocation prop = ((TallyAllocationAction)tracker.Actions[1]).TheAllocation;
                Assert.Equal(new[] { "Level" }, prop.Stack);
                Assert.Equal("class CProp[]", prop.TypeName);
                Assert.Equal(new uint[] { 4096, 4160 }, prop.Items.Select(i => i.DecimalAddress));

                string output = Path.Combine(dir, "out.txt");
                tracker.SaveReport(output, null);
                string[] saved = File.ReadAllLines(output);
                // The first eleven lines come back unchanged. In the report line, only the name
                // field is compared against the tracker's report name, and every field after it
                // must match the input.
                Assert.Equal(lines.Take(11), saved.Take(11));
                Assert.Equal(report.Name, saved[11].Split(';')[2]);
                Assert.Equal(lines[11].Split(';').Skip(3), saved[11].Split(';').Skip(3));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
