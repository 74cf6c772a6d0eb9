/*
 * Declares the handler signature for events carrying a TreeGridRowCommandEventArgs.
 */
namespace SELREREX.Web.UI.WebControls
{
    public delegate void TreeGridRowCommandEventHandler(object sender, TreeGridRowCommandEventArgs e);
}
