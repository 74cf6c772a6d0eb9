/*
 * Unit tests that need no demo site: moving a node within a ChildNodes list, and clearing a node
 * style.
 */
using System.Linq;
using Xunit;

namespace SELREREX.Web.UI.WebControls.Tests
{
    public class TreeGridNodeCollectionTests
    {
        [Fact]
        public void AddingANodeThatIsAlreadyInTheListMovesIt()
        {
            TreeGridNode parent = new TreeGridNode("p");
            TreeGridNode a = new TreeGridNode("a");
            parent.ChildNodes.Add(a);
            parent.ChildNodes.Add(new TreeGridNode("b"));
            parent.ChildNodes.Add(new TreeGridNode("c"));

            // a stood first, so adding it again takes it out there and appends it: abc becomes
            // bca.
            parent.ChildNodes.Add(a);
            Assert.Equal("bca", string.Concat(parent.ChildNodes.Cast<TreeGridNode>().Select(n => n.Value)));
            // Moved forward, it lands before the node that stood at the index.
            parent.ChildNodes.AddAt(0, a);
            parent.ChildNodes.AddAt(2, a);
            Assert.Equal("bac", string.Concat(parent.ChildNodes.Cast<TreeGridNode>().Select(n => n.Value)));
            // Moving a node within the same list keeps its Parent.
            Assert.Same(parent, a.Parent);
        }
    }

    public class TreeGridNodeStyleTests
    {
        [Fact]
        public void ResetClearsTheImageUrl()
        {
            TreeGridNodeStyle style = new TreeGridNodeStyle();
            style.ImageUrl = "folder.gif";
            // After Reset, ImageUrl is the empty string, not null, and the style counts as empty.
            style.Reset();
            Assert.Equal("", style.ImageUrl);
            Assert.True(style.IsEmpty);
        }
    }
}
