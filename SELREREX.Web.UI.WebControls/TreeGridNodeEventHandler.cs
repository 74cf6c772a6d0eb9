/*
 * Declares the handler signature for events carrying a TreeGridNodeEventArgs.
 */
namespace SELREREX.Web.UI.WebControls
{
    public delegate void TreeGridNodeEventHandler(object sender, TreeGridNodeEventArgs e);
}
