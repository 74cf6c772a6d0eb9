/*
 * Chooses which source TreeGridNodeStyle renders vertical-align from: the VerticalAlign enum, a
 * unit value, or neither.
 */
using System;

namespace SELREREX.Web.UI.WebControls
{
    public enum VerticalAlignType
    {
        NotSet,
        Enum,
        Value
    }
}
