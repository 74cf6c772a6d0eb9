using Xunit;

namespace SELREREX.Web.UI.WebControls.Tests
{
    /// <summary>
    /// A node's internal path joins escaped values with '\', and postbacks and callbacks find
    /// the node by splitting it there again.
    /// </summary>
    public class PathTests
    {
        [Theory]
        [InlineData("a\\b")]
        [InlineData("|\\|*|*\\*")]
        [InlineData("*|*||")]
        public void EscapeLeavesNoSeparatorAndUnEscapeGivesTheValueBack(string value)
        {
            string escaped = TreeGrid.Escape(value);
            Assert.DoesNotContain("\\", escaped);
            Assert.Equal(value, TreeGrid.UnEscape(escaped));
        }
    }
}
