/*
 * Drives node selection, toggling and populate-on-demand by posting the grid's own event arguments
 * and reading the HTML that comes back, without a browser. The constructor writes the no-script
 * copy of the demo markup before each test, since xUnit makes a new instance for every test, and
 * the shared demo site fixture serves it. Each test starts from its own GET, so view state never
 * passes from one test to another. Within a test, later checks depend on the postbacks before
 * them.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace SELREREX.Web.UI.WebControls.Tests
{
    /// <summary>
    /// Select, toggle and populate through the grid's own postbacks, on a copy of the demo
    /// markup with EnableClientScript="false", where the node links post back "t" + path and
    /// "s" + path.
    /// </summary>
    [Collection("demo site")]
    public class NodePostBackTests
    {
        /// <summary>
        /// The demo site serves this page only after the constructor has written its file.
        /// </summary>
        private const string NoScriptUrl = "http://127.0.0.1:8080/NoClientScript.aspx";

        public NodePostBackTests()
        {
            // The copy relies on Default.aspx containing ShowLines="true" exactly; without it
            // nothing is replaced, client script stays on, and the toggle test fails on its first
            // assert.
            string demo = Path.Combine(DemoSite.Root, "SELREREX.Web.UI.TreeGridDemo");
            string markup = File.ReadAllText(Path.Combine(demo, "Default.aspx"));
            File.WriteAllText(Path.Combine(demo, "NoClientScript.aspx"),
                markup.Replace("ShowLines=\"true\"", "ShowLines=\"true\" EnableClientScript=\"false\""));
        }

        /// <summary>
        /// Returns the CSS class whose rendered rule paints the selection color, or an empty string
        /// when no rule matches, because a failed match's group value is empty.
        /// </summary>
        private static string SelectedClass(DemoPage page)
        {
            return Regex.Match(page.Html, "\\.(\\w+) \\{background-color:#FFCC66;\\}").Groups[1].Value;
        }

        [Fact]
        public void TogglingANodeShowsAndHidesItsChildRows()
        {
            DemoPage page = new DemoPage(NoScriptUrl);
            // Confirms the copy really turned client script off: no toggle function is rendered.
            Assert.DoesNotContain("TreeGrid_ToggleNode", page.Html);
            // The row whose first cell reads 11 belongs to value_1, as the toggle image checks
            // below show.
            page.PostBack("TreeGrid", "tvalue_1");
            Assert.True(page.Shown("1a1"));
            Assert.True(page.Shown("1b1"));
            Assert.False(page.Shown("1a甲1"));
            Assert.Contains("alt=\"Collapse\"", page.Row("11"));
            // The same argument again collapses the node, so the postback toggles rather than only
            // expanding.
            page.PostBack("TreeGrid", "tvalue_1");
            Assert.False(page.Shown("1a1"));
            Assert.False(page.Shown("1b1"));
            Assert.Contains("alt=\"Expand\"", page.Row("11"));
        }

        [Fact]
        public void ExpandingAPopulateOnDemandNodeRaisesNodePopulateAndShowsTheNewRows()
        {
            DemoPage page = new DemoPage(NoScriptUrl);
            // value_3 has no child rows until this expand raises NodePopulate on the server.
            page.PostBack("TreeGrid", "tvalue_3");
            // Counts the rows whose first cell reads new; the populate adds two of them.
            MatchCollection rows = Regex.Matches(page.Html, "<tr id=\"TreeGrid_r\\d+\" name=\"[^\"]*\">(?:(?!</tr>).)*?>new</span>", RegexOptions.Singleline);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "new", "n2", "n3", "n4", "n5", "n6" }, page.Cells("new").GetRange(0, 6));
            // The new rows come right under value_3, before value_4.
            Assert.True(page.Html.IndexOf(page.Row("31")) < rows[0].Index && rows[1].Index < page.Html.IndexOf(page.Row("41")));

            // The C# literal holds one backslash, the path separator, so this expands the first
            // new node under value_3, which populates two more rows.
            page.PostBack("TreeGrid", "tvalue_3\\new1");
            Assert.Equal(4, Regex.Matches(page.Html, ">new</span>").Count);
            // The select argument of a node two levels under value_3 appears with each backslash
            // doubled, as it must inside a JavaScript string.
            Assert.Contains("svalue_3\\\\new1\\\\new2", page.Html);
            // They stay after another postback.
            page.PostBack("", "");
            // Still four after a plain postback, so populated nodes are kept in view state.
            Assert.Equal(4, Regex.Matches(page.Html, ">new</span>").Count);
        }

        [Fact]
        public void SelectingANodeMarksItAndUnmarksThePreviousOne()
        {
            DemoPage page = new DemoPage(NoScriptUrl);
            page.PostBack("TreeGrid", "svalue_2");
            // The selected row carries this class; an empty name would mean no selection style was
            // rendered.
            string selected = SelectedClass(page);
            Assert.NotEqual("", selected);
            Assert.Contains(selected, page.Row("21"));
            page.PostBack("TreeGrid", "svalue_4");
            Assert.Contains(selected, page.Row("41"));
            // value_2 loses the class once value_4 is selected.
            Assert.DoesNotContain(selected, page.Row("21"));

            // With the demo markup as it is, the node's icon posts back the same argument.
            page = new DemoPage();
            // The apostrophes are HTML-encoded inside the attribute, hence &#39;.
            Assert.Contains("__doPostBack(&#39;TreeGrid&#39;,&#39;svalue_2&#39;)", page.Html);
            page.PostBack("TreeGrid", "svalue_2");
            Assert.Contains(SelectedClass(page), page.Row("21"));
        }

        [Fact]
        public void CollapsingAnExpandedNodeRaisesTreeNodeCollapsedOnce()
        {
            string demo = Path.Combine(DemoSite.Root, "SELREREX.Web.UI.TreeGridDemo");
            // The injected server script appends collapsed: and the node value to LblHint, and the
            // added attribute wires it to TreeNodeCollapsed.
            File.WriteAllText(Path.Combine(demo, "CollapsedHandler.aspx"), File.ReadAllText(Path.Combine(demo, "Default.aspx"))
                .Replace("<!DOCTYPE html>", "<script runat=\"server\">void Collapsed(object s, SELREREX.Web.UI.WebControls.TreeGridNodeEventArgs e) { LblHint.Text += \"collapsed:\" + e.Node.Value; }</script>")
                .Replace("ShowLines=\"true\"", "ShowLines=\"true\" OnTreeNodeCollapsed=\"Collapsed\""));
            DemoPage page = new DemoPage("http://127.0.0.1:8080/CollapsedHandler.aspx");
            page.PostBack("TreeGrid", "tvalue_1");
            Assert.True(page.Shown("1a1"));
            // Expanding does not raise the event.
            Assert.DoesNotContain("collapsed:", page.Html);
            page.PostBack("TreeGrid", "tvalue_1");
            Assert.False(page.Shown("1a1"));
            // The label's text survives postbacks, so an exact match shows the handler ran once
            // over both postbacks together.
            Assert.Contains("<span id=\"LblHint\">collapsed:value_1</span>", page.Html);
        }

        [Fact]
        public void AnArgumentThatThePageDidNotRenderIsRefused()
        {
            DemoPage page = new DemoPage(NoScriptUrl);
            // The server answers the unrendered argument with an error status, so the success
            // assert in PostBack throws TrueException.
            Assert.Throws<Xunit.Sdk.TrueException>(() => page.PostBack("TreeGrid", "tvalue_9"));
        }
    }
}
