/*
 * Lists display modes; their ordinal values index the CSS display strings that TreeGridNodeStyle
 * writes.
 */
namespace SELREREX.Web.UI.WebControls
{
    public enum CssDisplay
    {
        NotSet,
        None,
        Block,
        Inline,
        InlineBlock
    }
}
