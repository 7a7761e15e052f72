/*
 * Drives TrackerComponent directly through its action methods and checks what it records. The
 * tests look at the action list, the name events, and the available-memory bookkeeping that each
 * report is checked against. They also cover the duplicate-address event, undoing the last action
 * and saving to a file. Every tracker starts from NewTracker, which gives five memory slots the
 * same free figure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MemTrackerControls;
using Xunit;

namespace Tests.MemTrackerControls
{
    // Shares the static name dictionaries of Allocation with the stream reader tests, so the two
    // never run at once.
    [Collection("Allocation names")]
    public class TrackerComponentTests
    {
        const uint GameVirtual = (uint)Allocation.MemoryTypeIndex.GameVirtual;

        static TrackerComponent NewTracker(string platform, uint free)
        {
            TrackerComponent tracker = new TrackerComponent();
            tracker.Platform = platform;
            // Slot 0 of the figures is 0 and slots 1 to 5 hold the free amount; every report below
            // uses the same six-slot layout.
            tracker.SetAvailableMemory(0, new uint[] { 0, free, free, free, free, free }, false);
            return tracker;
        }

        static uint[] Figures(uint gameVirtual, uint free)
        {
            // Report figures in the same six-slot layout, with the game virtual amount in slot 1
            // and the other four slots set to free.
            return new uint[] { 0, gameVirtual, free, free, free, free };
        }

        static string Codes(TrackerComponent tracker)
        {
            // Takes the second semicolon field of each action's text, its two-letter code, so a
            // test can compare the whole action list as one string.
            return string.Join(",", tracker.Actions.Select(a => a.ToString().Split(';')[1]));
        }

        [Fact]
        public void FollowsAStream()
        {
            TrackerComponent tracker = NewTracker("Xenon", 1000);
            List<string> added = new List<string>();
            tracker.StackAdded += (s, e) => added.Add("stack " + e.Name);
            tracker.DatatypeAdded += (s, e) => added.Add("type " + e.Name);
            tracker.FilenameAdded += (s, e) => added.Add("file " + e.Name);

            tracker.AddDataType("class Prop", 11);
            tracker.AddFilename("game\\prop.cpp", 22);
            // The backslash in the stack name is stored as a forward slash, as both the StackAdded
            // event and the Ps text show.
            tracker.PushStackAction(1, "Level\\Props");
            tracker.TallyAllocationAction(1, 0x1000, (int)GameVirtual, 64);
            tracker.AddInfoAction(1, 0x1000, 64, 11, 22, 10);
            tracker.TallyAllocationAction(1, 0x2000, (int)GameVirtual, 128);
            // A 16-byte info record at 0x2010, inside the 128-byte block at 0x2000, turns that
            // allocation into an array type. This raises a further DatatypeAdded for class Prop[]
            // and keeps 0x2010 as its single item.
            tracker.AddInfoAction(1, 0x2010, 16, 11, 22, 12);
            tracker.PopStackAction(1);
            // This tally and its untally meet with no report in between, so both vanish from the
            // list. The untally of 0x4000, which was never tallied, is kept as a Ue error. Info
            // calls add no action of their own.
            tracker.TallyAllocationAction(1, 0x3000, (int)GameVirtual, 8);
            tracker.UntallyAllocationAction(1, 0x3000, 8);
            tracker.UntallyAllocationAction(1, 0x4000, 4);
            // The figure 1000 - 64 - 128 = 808 matches what is still tallied, because the 8-byte
            // block was freed. The report's Index, 5, is its position in Actions.
            ReportItem report = tracker.AddReportAction(1, "Level", Figures(1000 - 64 - 128, 1000), false);

            Assert.Equal(new[] { "type class Prop", "file game\\prop.cpp", "stack Level/Props", "type class Prop[]" }, added);
            Assert.Equal("Ps,Ta,Ta,Pp,Ue,Re", Codes(tracker));
            Assert.Equal("0. Level (", report.Name.Substring(0, 10));
            Assert.Equal(5, report.Index);
            Assert.Same(report, tracker.Reports.Single());

            Allocation prop = ((TallyAllocationAction)tracker.Actions[1]).TheAllocation;
            Assert.Equal(new[] { "Level/Props" }, prop.Stack);
            Assert.Equal("class Prop", prop.TypeName);
            Assert.Equal("game\\prop.cpp", prop.FileName);
            Allocation array = ((TallyAllocationAction)tracker.Actions[2]).TheAllocation;
            Assert.Equal("class Prop[]", array.TypeName);
            Assert.Equal(0x2010u, array.Items.Single().DecimalAddress);
            Assert.Equal("1;Ps;" + (uint)"Level/Props".GetHashCode() + ";Level/Props", tracker.Actions[0].ToString());
            Assert.Equal("1;Ue;16384;4", tracker.Actions[4].ToString());
        }

        [Fact]
        public void ValidatesAvailableMemory()
        {
            TrackerComponent tracker = NewTracker("Xenon", 1000);
            tracker.TallyAllocationAction(1, 0x1000, (int)GameVirtual, 100);
            // Tallying 100 bytes from 1000 leaves 900, which matches the report, so no MemoryError
            // is added.
            tracker.AddReportAction(1, "match", Figures(900, 1000), false);
            Assert.DoesNotContain(tracker.Actions, a => a.TheAction == TrackerAction.Action.MemoryError);

            tracker.TallyAllocationAction(1, 0x2000, (int)GameVirtual, 50);
            // Another 50 bytes means 850 are expected, but the report still says 900, so one
            // MemoryError records both. The tracker then takes the reported 900 as its figure,
            // which is why freeing 50 gives the 950 below.
            tracker.AddReportAction(1, "leak", Figures(900, 1000), false);
            MemoryErrorAction error = (MemoryErrorAction)tracker.Actions.Single(a => a.TheAction == TrackerAction.Action.MemoryError);
            Assert.Equal(Allocation.MemoryTypeIndex.GameVirtual, error.MemoryType);
            Assert.Equal(850u, error.ExpectedAvailable);
            Assert.Equal(900u, error.Available);

            // A free hands the block back, so the figures match again.
            tracker.UntallyAllocationAction(1, 0x2000, 50);
            tracker.AddReportAction(1, "freed", Figures(950, 1000), false);
            Assert.Single(tracker.Actions, a => a.TheAction == TrackerAction.Action.MemoryError);

            // Off the PS3, a resource block is charged to slots 2, 3 and 4 at once.
            tracker.TallyAllocationAction(1, 0x5000, (int)Allocation.MemoryTypeIndex.ResourcePhysical, 10);
            // Slot 1 holds the 950 left above, slots 2 to 4 drop from 1000 to 990, and slot 5 is
            // untouched.
            Assert.Equal(new uint[] { 0, 950, 990, 990, 990, 1000 }, tracker.AvailableMemory);
        }

        [Fact]
        public void FreeCancelsOnlyTalliesAfterTheLastReport()
        {
            TrackerComponent tracker = NewTracker("Xenon", 1000);
            tracker.TallyAllocationAction(1, 0x1000, (int)GameVirtual, 10);
            ReportItem report = tracker.AddReportAction(1, "one", Figures(990, 1000), false);
            // Both this tally and its free come after the report, so they cancel out of the list.
            tracker.TallyAllocationAction(1, 0x2000, (int)GameVirtual, 20);
            tracker.UntallyAllocationAction(1, 0x2000, 20);
            Assert.Equal("Ta,Re", Codes(tracker));

            // This free belongs to a tally that a report already covers. It stays as a Ua action,
            // the report's index is unchanged at 1, and 990 + 10 gives back 1000.
            tracker.UntallyAllocationAction(1, 0x1000, 10);
            Assert.Equal("Ta,Re,Ua", Codes(tracker));
            Assert.Equal(1, report.Index);
            Assert.Equal(1000u, tracker.AvailableMemory[GameVirtual]);
        }

        [Fact]
        public void SettlesDuplicateAllocations()
        {
            TrackerComponent tracker = NewTracker("Xenon", 1000);
            DuplicateAllocationAction answer = DuplicateAllocationAction.Ignore;
            // The handler answers through ActionToTake. It reads the local at each call, so
            // changing the local switches the answer for later tallies.
            tracker.DuplicateAllocation += (s, e) => e.ActionToTake = answer;
            tracker.TallyAllocationAction(1, 0x1000, (int)GameVirtual, 100);

            // Ignore keeps the first 100-byte block. The second tally is only recorded as a Te
            // carrying both sizes and the answer, and 1000 - 100 = 900 stays available.
            tracker.TallyAllocationAction(1, 0x1000, (int)GameVirtual, 300);
            Assert.Equal("Ta,Te", Codes(tracker));
            Assert.Equal(900u, tracker.AvailableMemory[GameVirtual]);
            Assert.EndsWith(";4096;1;100;4096;1;300;Ignore", tracker.Actions[1].ToString());

            answer = DuplicateAllocationAction.Overwrite;
            // Overwrite drops the earlier Ta, logs a second Te and appends a new Ta of 200. It
            // also returns the old 100 bytes, so 1000 - 200 = 800 remain.
            tracker.TallyAllocationAction(1, 0x1000, (int)GameVirtual, 200);
            Assert.Equal("Te,Te,Ta", Codes(tracker));
            Assert.Equal(800u, tracker.AvailableMemory[GameVirtual]);
            Assert.Equal(200u, ((TallyAllocationAction)tracker.Actions[2]).TheAllocation.Size);
        }

        [Fact]
        public void UndoesTheLastAction()
        {
            TrackerComponent tracker = NewTracker("Xenon", 1000);
            List<ReportItem> removed = new List<ReportItem>();
            tracker.ReportRemoved += (s, e) => removed.Add(e.Report);
            tracker.PushStackAction(1, "Level");
            tracker.TallyAllocationAction(1, 0x1000, (int)GameVirtual, 100);
            ReportItem report = tracker.AddReportAction(1, "Level", Figures(900, 1000), false);

            // Undo works from the end. The report goes first and is raised through ReportRemoved,
            // then the tally, which gives its 100 bytes back, then the stack push.
            tracker.RemoveLastAction();
            Assert.Equal(new[] { report }, removed);
            Assert.Empty(tracker.Reports);

            tracker.RemoveLastAction();
            Assert.Equal(1000u, tracker.AvailableMemory[GameVirtual]);
            tracker.RemoveLastAction();
            Assert.Empty(tracker.Actions);
            // The stack is empty again and the address is free: a new tally is no duplicate.
            Assert.Throws<InvalidOperationException>(() => tracker.PopStackAction(1));
            tracker.TallyAllocationAction(1, 0x1000, (int)GameVirtual, 100);
            Assert.Equal("Ta", Codes(tracker));
        }

        [Fact]
        public void SavesOneReportOrAll()
        {
            TrackerComponent tracker = NewTracker("PS3", 1000);
            // With TrackDeallocations set, the header line written by SaveReport ends in True.
            tracker.TrackDeallocations = true;
            tracker.AddDataType("float", 5);
            tracker.AddFilename("a.cpp", 6);
            tracker.TallyAllocationAction(2, 0x1000, (int)GameVirtual, 100);
            tracker.AddInfoAction(2, 0x1000, 100, 5, 6, 7);
            ReportItem first = tracker.AddReportAction(2, "first", new uint[] { 0, 900, 1000, 1000, 1000, 1000 }, true);
            tracker.UntallyAllocationAction(2, 0x1000, 100);

            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string one = Path.Combine(dir, "one.txt");
                string all = Path.Combine(dir, "all.txt");
                // Passing a report limits the file to the actions up to that report; null writes
                // every action, here adding the later Ua. The header starts with 0 whatever number
                // the actions carry, and the info line gains the type and file names.
                tracker.SaveReport(one, first);
                tracker.SaveReport(all, null);
                string[] expected =
                {
                    "0;Pl;PS3;;0;1000;1000;1000;1000;1000;True",
                    "2;Ta;4096;1;100",
                    "2;In;4096;100;5;6;7;float;a.cpp",
                    "2;Re;" + first.Name + ";True;0;900;1000;1000;1000;1000",
                };
                Assert.Equal(expected, File.ReadAllLines(one));
                Assert.Equal(expected.Concat(new[] { "2;Ua;4096;1;100" }), File.ReadAllLines(all));

                // A save that fails leaves the tracker free for the recording threads.
                Assert.ThrowsAny<IOException>(() => tracker.SaveReport(Path.Combine(dir, "none", "x.txt"), null));
                // A background thread records a tally, and Join gives up after 5000 ms and returns
                // false. So a tracker still held by the failed save fails the test instead of
                // hanging it.
                Thread recorder = new Thread(() => tracker.TallyAllocationAction(2, 0x2000, (int)GameVirtual, 10)) { IsBackground = true };
                recorder.Start();
                Assert.True(recorder.Join(5000));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
