/*
 * Writes the HTML attributes for a tree grid's child table. It copies this style into a plain
 * Style and renders that, which writes only the base style attributes. The table-specific
 * attributes are then added by hand: cellspacing and cellpadding when they are not negative, align
 * when it is set, and rules when grid lines are shown. Numbers use the invariant culture, so a
 * spacing of 3 is always written as "3".
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;

namespace SELREREX.Web.UI.WebControls
{
    public class TreeGridChildTableStyle : TableStyle
    {
        public override void AddAttributesToRender(HtmlTextWriter writer, WebControl owner)
        {
            Style style = new Style();
            style.CopyFrom(this);
            style.AddAttributesToRender(writer, owner);
            // CellSpacing and CellPadding default to -1, meaning unset, so no attribute is written
            // for them.
            int cellSpacing = CellSpacing;
            if (cellSpacing >= 0) {
                writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, cellSpacing.ToString(NumberFormatInfo.InvariantInfo));
            }
            int cellPadding = CellPadding;
            if (cellPadding >= 0) {
                writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, cellPadding.ToString(NumberFormatInfo.InvariantInfo));
            }
            HorizontalAlign horizontalAlign = HorizontalAlign;
            if (horizontalAlign != HorizontalAlign.NotSet) {
                // Each value other than NotSet has its own case, so this initial value only
                // matters if a new enum member appears.
                string alignValue = "Justify";
                switch (horizontalAlign) {
                    case HorizontalAlign.Left:
                        alignValue = "Left";
                        break;
                    case HorizontalAlign.Center:
                        alignValue = "Center";
                        break;
                    case HorizontalAlign.Right:
                        alignValue = "Right";
                        break;
                    case HorizontalAlign.Justify:
                        alignValue = "Justify";
                        break;
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Align, alignValue);
            }
            // Horizontal maps to rules="rows", Vertical to "cols" and Both to "all".
            if (GridLines != GridLines.None) {
                string gridLinesValue = string.Empty;
                switch (GridLines) {
                    case GridLines.Horizontal:
                        gridLinesValue = "rows";
                        break;
                    case GridLines.Vertical:
                        gridLinesValue = "cols";
                        break;
                    case GridLines.Both:
                        gridLinesValue = "all";
                        break;
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Rules, gridLinesValue);
            }
        }
    }
}
