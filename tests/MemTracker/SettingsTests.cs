/*
 * Checks the saved-settings classes of the overview list and allocations tree controls. Each test
 * sets up a control, copies its state into a settings object through the constructor, and then
 * checks three things: the semicolon-separated line from Serialize, a round trip through
 * Deserialize into a blank object, and Clone. Further checks cover how the All and None selection
 * modes override the individual show flags, and how the allocation size limits are clamped.
 */
using MemTracker;
using MemTrackerControls;
using Xunit;

namespace Tests.MemTracker
{
    public class SettingsTests
    {
        /// <summary>
        /// Three views of the same state must give one line: the original, a blank object filled by
        /// Deserialize, and a clone. A field that Serialize writes but Deserialize or Clone drops
        /// shows up here as a string mismatch.
        /// </summary>
        static void AssertRoundTrip(MemTrackerControlSettings settings, MemTrackerControlSettings empty)
        {
            string line = settings.Serialize();
            Assert.True(empty.Deserialize(line));
            Assert.Equal(line, empty.Serialize());
            Assert.Equal(line, settings.Clone().Serialize());
        }

        [Fact]
        public void OverviewSettingsSurviveSerializeAndClone()
        {
            OverviewListControl overview = new OverviewListControl();
            overview.ShowBy = OverviewListControl.DisplayType.Datatype;
            overview.ShowEmptyItems = true;
            overview.ShowAllocations = false;
            overview.VisibleStacks = OverviewListControl.SelectedStacks.Selected;
            overview.ShowUnassignedStack = false;
            overview.VisibleDatatypes = OverviewListControl.SelectedDatatypes.Selected;
            overview.ShowClassDatatypes = false;
            overview.ShowUnknownDatatypes = false;

            OverviewListControlSettings settings = new OverviewListControlSettings("overview", 3, overview);
            // Field order is fixed: the name and number given to the constructor, the ShowBy mode,
            // seven flags, then the stack and datatype modes.
            Assert.Equal("overview;3;Datatype;False;True;False;True;False;True;False;Selected;Selected", settings.Serialize());
            AssertRoundTrip(settings, new OverviewListControlSettings());
            // A line with too few fields makes Deserialize return false instead of throwing.
            Assert.False(new OverviewListControlSettings().Deserialize("overview;3;Datatype;False"));
        }

        [Fact]
        public void OverviewModesAllAndNoneOverrideTheFlags()
        {
            OverviewListControl overview = new OverviewListControl();
            overview.VisibleStacks = OverviewListControl.SelectedStacks.None;
            overview.VisibleDatatypes = OverviewListControl.SelectedDatatypes.All;
            overview.ShowNativeDatatypes = false;

            // The constructor resolves the modes into the flags. None clears ShowUnassignedStack,
            // and All sets ShowNativeDatatypes even though the control had it cleared.
            OverviewListControlSettings settings = new OverviewListControlSettings("overview", 0, overview);
            Assert.False(settings.ShowUnassignedStack);
            Assert.True(settings.ShowNativeDatatypes);

            // Changing the mode on the clone clears every datatype flag there while the original
            // keeps its own, so Clone gives independent state.
            OverviewListControlSettings clone = (OverviewListControlSettings)settings.Clone();
            clone.VisibleDatatypes = OverviewListControl.SelectedDatatypes.None;
            Assert.False(clone.ShowClassDatatypes || clone.ShowNativeDatatypes || clone.ShowStructureDatatypes || clone.ShowUnknownDatatypes);
            Assert.True(settings.ShowClassDatatypes);
        }

        [Fact]
        public void AllocationsSettingsSurviveSerializeAndClone()
        {
            AllocationsTreeListControl allocations = new AllocationsTreeListControl();
            allocations.GroupBy = AllocationsTreeListControl.DisplayType.StackName;
            allocations.MinSize = 16;
            allocations.MaxSize = 4096;
            allocations.MultiSelect = true;
            allocations.VisibleStacks = AllocationsTreeListControl.SelectedStacks.All;
            allocations.ShowUnassignedStack = false;
            allocations.VisibleDatatypes = AllocationsTreeListControl.SelectedDatatypes.Selected;
            allocations.ShowStructureDatatypes = false;
            allocations.VisibleMemoryTypes = AllocationsTreeListControl.SelectedMemoryTypes.Selected;
            allocations.ShowGamePhysicalMemory = false;
            allocations.ShowConsoleSpecificMemory = false;

            AllocationsTreeListControlSettings settings = new AllocationsTreeListControlSettings("allocations", 1, allocations);
            // All stacks shows the unassigned one whatever the control's flag says.
            Assert.True(settings.ShowUnassignedStack);
            Assert.False(settings.ShowGamePhysicalMemory);
            Assert.True(settings.ShowResourcePhysicalMemory);
            // The line ends with an empty field after the final semicolon, and the round trip must
            // reproduce it exactly. The sizes 16 and 4096 follow the grouping mode.
            Assert.Equal("allocations;1;StackName;16;4096;True;True;True;True;True;False;True;All;Selected;Selected;True;True;True;False;True;False;", settings.Serialize());
            AssertRoundTrip(settings, new AllocationsTreeListControlSettings());

            // Setting a mode after construction also rewrites the flags: All turns on the memory
            // types cleared above, and None turns off every one.
            settings.VisibleMemoryTypes = AllocationsTreeListControl.SelectedMemoryTypes.All;
            Assert.True(settings.ShowGamePhysicalMemory && settings.ShowConsoleSpecificMemory);
            settings.VisibleMemoryTypes = AllocationsTreeListControl.SelectedMemoryTypes.None;
            Assert.False(settings.ShowGameVirtualMemory || settings.ShowUndeterminedMemory);
        }

        [Fact]
        public void AllocationsSizesAreClamped()
        {
            AllocationsTreeListControl allocations = new AllocationsTreeListControl();
            allocations.MinSize = 100;
            allocations.MaxSize = 50;
            // A maximum below the minimum is raised to it, so 100 and 50 give a maximum of 100.
            AllocationsTreeListControlSettings settings = new AllocationsTreeListControlSettings("allocations", 0, allocations);
            Assert.Equal(100, settings.MaxSize);
            // The setters clamp too: -5 becomes 0 and 2000000000 becomes 999999999.
            settings.MinSize = -5;
            settings.MaxSize = 2000000000;
            Assert.Equal(0, settings.MinSize);
            Assert.Equal(999999999, settings.MaxSize);
        }
    }
}
