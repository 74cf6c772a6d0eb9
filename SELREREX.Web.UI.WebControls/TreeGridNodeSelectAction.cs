/*
 * Enumerates four node selection choices, with Select as value zero.
 */
namespace SELREREX.Web.UI.WebControls
{
    public enum TreeGridNodeSelectAction
    {
        Select,
        Expand,
        SelectExpand,
        None
    }
}
