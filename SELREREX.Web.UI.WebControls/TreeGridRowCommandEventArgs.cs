using System.Web.UI.WebControls;

namespace SELREREX.Web.UI.WebControls
{
    /// <summary>
    /// A command raised by a control inside a row: the control's CommandName and CommandArgument,
    /// the row it came from and the control itself.
    /// </summary>
    public class TreeGridRowCommandEventArgs : CommandEventArgs
    {
        private TreeGridRow row;
        private object commandSource;

        public TreeGridRowCommandEventArgs(TreeGridRow row, object commandSource, CommandEventArgs originalArgs)
            : base(originalArgs)
        {
            this.row = row;
            this.commandSource = commandSource;
        }

        public TreeGridRow Row
        {
            get
            {
                return row;
            }
        }

        public object CommandSource
        {
            get
            {
                return commandSource;
            }
        }
    }
}
