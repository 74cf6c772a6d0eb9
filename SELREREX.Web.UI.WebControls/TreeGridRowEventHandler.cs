/*
 * Declares the handler signature for events carrying a TreeGridRowEventArgs.
 */
namespace SELREREX.Web.UI.WebControls
{
	public delegate void TreeGridRowEventHandler(object sender, TreeGridRowEventArgs e);
}
