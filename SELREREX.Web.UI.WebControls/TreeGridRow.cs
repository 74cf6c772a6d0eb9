using System;
using System.Web.UI.WebControls;

namespace SELREREX.Web.UI.WebControls
{
    /// <summary>
    /// The grid row of one node: a GridViewRow whose Owner is that node. Commands from the
    /// controls in its cells go on to the grid as a TreeGridRowCommandEventArgs.
    /// </summary>
    public class TreeGridRow : GridViewRow
    {
        private TreeGridNode owner;

        public TreeGridRow(TreeGridNode owner, DataControlRowState rowState)
            : base(0, 0, DataControlRowType.DataRow, rowState)
        {
            this.owner = owner;
        }

        public TreeGridNode Owner
        {
            get
            {
                return owner;
            }
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs commandArgs = args as CommandEventArgs;
            if (commandArgs == null)
            {
                return false;
            }
            RaiseBubbleEvent(this, new TreeGridRowCommandEventArgs(this, source, commandArgs));
            return true;
        }
    }
}
