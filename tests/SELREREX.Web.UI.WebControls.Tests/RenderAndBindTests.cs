/*
 * Checks what the demo's first GET renders: which rows show, the texts of their cells, that the
 * NodeDataBound handler ran for every row, and that a node tooltip is HTML-encoded in its row's
 * title.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace SELREREX.Web.UI.WebControls.Tests
{
    [Collection("demo site")]
    public class RenderAndBindTests
    {
        [Fact]
        public void FirstGetRendersTheTopLevelRowsWithTheirTextsAndHidesTheChildRows()
        {
            DemoPage page = new DemoPage();
            foreach (string n in new[] { "1", "3", "4" })
            {
                Assert.True(page.Shown(n + "1"), "value_" + n);
                // Cells one to five of each of these rows read n2 through n6.
                Assert.Equal(new[] { n + "2", n + "3", n + "4", n + "5", n + "6" }, page.Cells(n + "1").GetRange(1, 5));
                // The plus indicator is a link that expands the node.
                Assert.Matches("TreeGrid_ToggleNode|TreeGrid_PopulateNode", page.Row(n + "1"));
            }
            // Row 21 is shown as well but is left out of the loop's expand-link check.
            Assert.True(page.Shown("21"));
            // Child rows are in the HTML from the start, only hidden.
            Assert.NotNull(page.Row("1a1"));
            Assert.False(page.Shown("1a1"));
            Assert.False(page.Shown("2f甲1"));
            // In the browser: the same four rows, and no script error.
            Browser.Run("first-get.js");
        }

        [Fact]
        public void BindingRaisesNodeDataBoundOncePerRow()
        {
            DemoPage page = new DemoPage();
            // Counts every rendered row, hidden child rows included.
            int rows = Regex.Matches(page.Html, "<tr id=\"TreeGrid_r").Count;
            Assert.Equal(23, rows);
            // The demo's NodeDataBound handler hides Update and Cancel: every row ran it.
            Assert.Equal(rows, Regex.Matches(page.Html, ">Edit</a>").Count);
            Assert.DoesNotMatch("LbtnUpdate|LbtnCancle", page.Html);
        }

        [Fact]
        public void ANodeToolTipWithQuotesIsEncodedInTheTitle()
        {
            string demo = Path.Combine(DemoSite.Root, "SELREREX.Web.UI.TreeGridDemo");
            // The injected override sets the first node's tooltip, after the page's own PreRender
            // work, to text that holds double quotes.
            File.WriteAllText(Path.Combine(demo, "ToolTip.aspx"), File.ReadAllText(Path.Combine(demo, "Default.aspx"))
                .Replace("<!DOCTYPE html>", "<script runat=\"server\">protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); TreeGrid.Nodes[0].ToolTip = \"Say \\u0022hi\\u0022\"; }</script>"));
            DemoPage page = new DemoPage("http://127.0.0.1:8080/ToolTip.aspx");
            Assert.Contains("title=\"Say &quot;hi&quot;\"", page.Row("11"));
        }
    }
}
