/*
 * Flag values in which All (7) is the bitwise union of Root (1), Parent (2) and Leaf (4).
 */
using System;

namespace SELREREX.Web.UI.WebControls
{
    [Flags]
    public enum TreeGridNodeTypes
    {
        All = 7,
        Leaf = 4,
        None = 0,
        Parent = 2,
        Root = 1
    }
}
