using System;

namespace SELREREX.Web.UI.WebControls
{
    /// <summary>
    /// Carries the node that a tree grid node event is about.
    /// </summary>
    public class TreeGridNodeEventArgs : EventArgs
    {
        private TreeGridNode node;

        public TreeGridNodeEventArgs(TreeGridNode node)
        {
            this.node = node;
        }

        public TreeGridNode Node
        {
            get
            {
                return node;
            }
        }
    }
}
