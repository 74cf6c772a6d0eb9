/*
 * Drives the demo's Edit, Update, Cancel and Remove link buttons by posting each button's UniqueID
 * as the event target and checking the row HTML that comes back. The demo writes the name of each
 * handled command into the page, and the tests look for it there. Each test starts from a fresh
 * GET, and every step within a test relies on the view state left by the step before.
 */
using Xunit;

namespace SELREREX.Web.UI.WebControls.Tests
{
    /// <summary>
    /// The demo's row commands through full postbacks: each postback makes the rows again from
    /// the view state, and the command comes to TreeGrid_RowCommand with its row.
    /// </summary>
    [Collection("demo site")]
    public class RowCommandTests
    {
        [Fact]
        public void EditShowsTheTextBoxAndUpdateSavesTheTypedText()
        {
            DemoPage page = new DemoPage();
            // Click turns the row's client id into the button's UniqueID by replacing _ with $.
            page.Click("21", "LbtnEdit");
            Assert.Contains("[Event Name:Edit]", page.Html);
            string row = page.Row("21");
            Assert.Contains("TxtSixth", row);
            Assert.Contains("LbtnUpdate", row);
            Assert.Contains("LbtnCancle", row);

            var fields = page.Fields();
            // Setting the text box's posted field stands for typing into it; its name is the row's
            // UniqueID plus $TxtSixth.
            fields[page.RowId("21").Replace('_', '$') + "$TxtSixth"] = "abc";
            page.Click("21", "LbtnUpdate", fields);
            Assert.Contains("[Event Name:Update]", page.Html);
            // Index 5, the sixth cell, now holds the posted text.
            Assert.Equal("abc", page.Cells("21")[5]);
            Assert.DoesNotContain("TxtSixth", page.Row("21"));
            // After Update no row is left in edit mode.
            Assert.DoesNotContain("LbtnUpdate", page.Html);

            // An emptied text box saves the empty text; the last update puts the text back.
            foreach (string text in new[] { "", "26" })
            {
                page.Click("21", "LbtnEdit");
                // The fields are read again because each Edit returns new HTML and new view state.
                fields = page.Fields();
                fields[page.RowId("21").Replace('_', '$') + "$TxtSixth"] = text;
                page.Click("21", "LbtnUpdate", fields);
                Assert.Equal(text, page.Cells("21")[5]);
            }
        }

        [Fact]
        public void EditOnAnotherRowTakesThePreviousOneOutOfEditMode()
        {
            DemoPage page = new DemoPage();
            page.Click("21", "LbtnEdit");
            // Row 11 goes into edit mode while row 21 is still in it.
            page.Click("11", "LbtnEdit");
            Assert.Contains("TxtSixth", page.Row("11"));
            Assert.DoesNotContain("TxtSixth", page.Row("21"));
            Assert.DoesNotContain("LbtnUpdate", page.Row("21"));
            // Still so after one more postback.
            page.PostBack("", "");
            Assert.Contains("TxtSixth", page.Row("11"));
            Assert.DoesNotContain("TxtSixth", page.Row("21"));
        }

        [Fact]
        public void CancelLeavesTheTextAsItWas()
        {
            DemoPage page = new DemoPage();
            // The sixth cell's text before any editing.
            string before = page.Cells("31")[5];
            page.Click("31", "LbtnEdit");
            var fields = page.Fields();
            fields[page.RowId("31").Replace('_', '$') + "$TxtSixth"] = "typed";
            // The typed text is posted along with Cancel but is not saved.
            page.Click("31", "LbtnCancle", fields);
            Assert.Contains("[Event Name:Cancel]", page.Html);
            Assert.Equal(before, page.Cells("31")[5]);
            Assert.DoesNotContain("TxtSixth", page.Html);
        }

        [Fact]
        public void RemoveTakesTheRowAndItsSubtreeAwayForGood()
        {
            DemoPage page = new DemoPage();
            page.Click("41", "LbtnRemove");
            Assert.Contains("[Event Name:Remove]", page.Html);
            Assert.Null(page.Row("41"));
            // Removing row 11 also removes 1a1 and 1b甲1, which sit below it.
            page.Click("11", "LbtnRemove");
            Assert.Null(page.Row("11"));
            Assert.Null(page.Row("1a1"));
            Assert.Null(page.Row("1b甲1"));
            // A further postback rebuilds the rows from view state; the removed rows stay gone and
            // the rest still take commands.
            page.Click("21", "LbtnEdit");
            Assert.Null(page.Row("41"));
            Assert.Null(page.Row("1a1"));
            Assert.Contains("TxtSixth", page.Row("21"));
            // The remaining row's first cell is unchanged by the removals.
            Assert.Equal("31", page.Cells("31")[0]);
        }

        [Fact]
        public void RowCommandsWorkThroughTheUpdatePanelsPartialPostbacks()
        {
            // The same commands go through the UpdatePanel's partial postbacks and are checked in
            // the browser.
            Browser.Run("row-commands.js");
        }
    }
}
