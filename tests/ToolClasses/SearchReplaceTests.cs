/*
 * Tests SearchRichTextBox over a fresh RichTextBox, along with the options and settings classes
 * that drive it. Find, reverse-find, replace and option cases are traced over short texts such as
 * "cat Cat catalog". In that text the matches sit at offsets 0, 4 and 8 when case is ignored, and
 * only 0 and 4 when whole words are required.
 */
using System.Linq;
using System.Windows.Forms;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    public class SearchReplaceTests
    {
        private static SearchRichTextBox Box(string text)
        {
            RichTextBox rtb = new RichTextBox();
            rtb.Text = text;
            // The caret at offset 0 makes the first search start at the beginning of the text.
            rtb.Select(0, 0);
            return new SearchRichTextBox(rtb);
        }

        [Fact]
        public void FindNextMovesThroughMatchesAndWraps()
        {
            SearchRichTextBox search = Box("cat Cat catalog");
            rageRichTextBoxSearchReplaceOptions options = new rageRichTextBoxSearchReplaceOptions();
            options.FindText = "cat";

            // Each FindNext starts after the current selection and selects its match. Case is
            // ignored by default, so the matches come at 0, then "Cat" at 4, then catalog at 8.
            // The fourth call wraps to 0 and still reports Found.
            Assert.Equal(0, search.FindNext(options).Offset);
            Assert.Equal(4, search.FindNext(options).Offset);
            Assert.Equal(4, search.RichTextBox.SelectionStart);
            Assert.Equal(8, search.FindNext(options).Offset);
            rageSearchReplaceResultData wrapped = search.FindNext(options);
            Assert.True(wrapped.Found);
            Assert.Equal(0, wrapped.Offset);
        }

        [Fact]
        public void OptionFlagsNarrowTheSearch()
        {
            rageRichTextBoxSearchReplaceOptions options = new rageRichTextBoxSearchReplaceOptions();
            options.FindText = "cat";
            options.MatchCase = true;
            options.WholeWord = true;
            // With both flags, "Cat" fails on case and catalog is not a whole word, so only offset
            // 0 is left.
            Assert.Equal(RichTextBoxFinds.MatchCase | RichTextBoxFinds.WholeWord, options.Finds);
            Assert.Equal(new[] { 0 }, Box("cat Cat catalog").FindAll(options).Select(r => r.Offset));

            options.MatchCase = false;
            Assert.Equal(new[] { 0, 4 }, Box("cat Cat catalog").FindAll(options).Select(r => r.Offset));

            options.WholeWord = false;
            SearchRichTextBox search = Box("cat Cat catalog");
            // A reverse search from the caret at 8 finds the match before it, "Cat" at 4.
            search.RichTextBox.Select(8, 0);
            options.Reverse = true;
            Assert.Equal(4, search.FindNext(options).Offset);
        }

        [Fact]
        public void ReplaceNextAndReplaceAll()
        {
            rageRichTextBoxSearchReplaceOptions options = new rageRichTextBoxSearchReplaceOptions();
            options.FindText = "dog";
            options.ReplaceText = "doggo";

            SearchRichTextBox search = Box("dog and dog");
            rageSearchReplaceResultData result = search.ReplaceNext(options);
            Assert.True(result.Found);
            Assert.Equal("doggo and dog", search.RichTextBox.Text);

            search = Box("dog and dog");
            System.Collections.Generic.List<rageSearchReplaceResultData> all = search.ReplaceAll(options);
            Assert.Equal("doggo and doggo", search.RichTextBox.Text);
            // ReplaceAll returns one result for each replacement, and the last of them is marked
            // PastEndOfFile.
            Assert.Equal(2, all.Count);
            Assert.True(all[1].PastEndOfFile);

            options.ReplaceText = "hotdog";
            search = Box("dog and dog");
            search.ReplaceNext(options);
            // The replacement "hotdog" itself contains "dog". SelectionStart 11 is the start of
            // the second "dog" in "hotdog and dog", so the search moved past the inserted text
            // rather than matching inside it.
            Assert.Equal(11, search.RichTextBox.SelectionStart);

            options.FindText = "cat";
            Assert.False(Box("dog").FindNext(options).Found);
        }

        [Fact]
        public void SettingsKeepTheirHistoryThroughSaveAndLoad()
        {
            rageRichTextBoxSearchReplaceSettings settings = new rageRichTextBoxSearchReplaceSettings();
            settings.FindReplaceOptions.FindText = "needle";
            settings.FindReplaceOptions.MatchCase = true;
            settings.FindHistory.AddRange(new[] { "needle", "pin" });
            settings.ReplaceHistory.Add("thread");

            rageRichTextBoxSearchReplaceSettings loaded = new rageRichTextBoxSearchReplaceSettings();
            // A round trip carries the options and both history lists in order. Deserialize
            // returns false on text that is not XML.
            Assert.True(loaded.Deserialize(settings.Serialize()));
            Assert.Equal("needle", loaded.FindReplaceOptions.FindText);
            Assert.True(loaded.FindReplaceOptions.MatchCase);
            Assert.Equal(new[] { "needle", "pin" }, loaded.FindHistory);
            Assert.Equal(new[] { "thread" }, loaded.ReplaceHistory);
            Assert.False(loaded.Deserialize("not xml"));
        }
    }
}
