using System;

namespace SELREREX.Web.UI.WebControls
{
    /// <summary>
    /// Carries the row that a tree grid row event is about.
    /// </summary>
    public class TreeGridRowEventArgs : EventArgs
    {
        private TreeGridRow row;

        public TreeGridRowEventArgs(TreeGridRow row)
        {
            this.row = row;
        }

        public TreeGridRow Row
        {
            get
            {
                return row;
            }
        }
    }
}
