/*
 * Extends the ASP.NET Style with padding, an image URL, CSS display, line height and vertical
 * alignment, all kept in the ViewState bag under the PROP_ keys, so a key with no value means the
 * property is unset. IsEmpty, CopyFrom, MergeWith and Reset each walk the same list of keys, so a
 * new property has to be added to all four. FillStyleAttributes turns the set values into inline
 * CSS and uses the two string tables to map enum ordinals to CSS words. When the source style has
 * a registered CSS class, copying removes the local layout keys instead of copying them, but
 * ImageUrl still carries over.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using System.ComponentModel;
using System.Drawing.Design;

namespace SELREREX.Web.UI.WebControls
{
    public class TreeGridNodeStyle : Style
    {
        /// <summary>
        /// Keys into ViewState; IsPropSet treats a key as set only while the bag holds a non-null
        /// value for it.
        /// </summary>
        private const string PROP_HPADDING = "HorizontalPadding";
        private const string PROP_VPADDING = "VerticalPadding";
        private const string PROP_IMAGEURL = "ImageUrl";
        private const string PROP_DISPLAY = "Display";
        private const string PROP_LINEHEIGHT = "LineHeight";
        private const string PROP_VALIGNENUM = "VerticalAlignEnum";
        private const string PROP_VALIGNVALUE = "VerticalAlignValue";
        private const string PROP_VALIGNTYPE = "VerticalAlignType";
        /// <summary>
        /// Indexed by (int)BorderStyle, so the order must match that enum; index 0 is never written
        /// because NotSet is filtered out before lookup.
        /// </summary>
        protected static readonly string[] borderStyles = new string[] { "NotSet", "none", "dotted", "dashed", "solid", "double", "groove", "ridge", "inset", "outset" };
        /// <summary>
        /// Indexed by (int)CssDisplay, so the order must match that enum; the NotSet entry is never
        /// written.
        /// </summary>
        protected static readonly string[] display = new string[] { "NotSet", "none", "block", "inline", "inline-block" };

        public TreeGridNodeStyle() : base() { }
        /// <summary>
        /// Stores every property in the supplied bag instead of a private one.
        /// </summary>
        public TreeGridNodeStyle(StateBag bag) : base(bag) { }

        public override bool IsEmpty
        {
            get
            {
                // Any one of the eight extra keys makes the style non-empty, so a style holding
                // only an ImageUrl is not empty even when base.IsEmpty is true.
                if (IsPropSet(PROP_HPADDING) || IsPropSet(PROP_VPADDING) || IsPropSet(PROP_IMAGEURL) || IsPropSet(PROP_DISPLAY) || IsPropSet(PROP_LINEHEIGHT) || IsPropSet(PROP_VALIGNENUM) || IsPropSet(PROP_VALIGNVALUE) || IsPropSet(PROP_VALIGNTYPE))
                    return false;
                return base.IsEmpty;
            }
        }

        /// <summary>
        /// A null source does nothing; a source that is not a TreeGridNodeStyle only goes through
        /// base.CopyFrom.
        /// </summary>
        public override void CopyFrom(Style s)
        {
            if (s != null)
            {
                base.CopyFrom(s);
                TreeGridNodeStyle o = s as TreeGridNodeStyle;
                // An empty source has none of the extra keys set, so skipping it loses nothing.
                if (o != null && !o.IsEmpty)
                {
                    // With a registered class on the source, each layout key set on the source is
                    // removed here instead of copied. For example, a source with VerticalPadding
                    // set clears the local VerticalPadding.
                    if (s.RegisteredCssClass.Length > 0)
                    {
                        if (o.IsPropSet(PROP_VPADDING)) ViewState.Remove(PROP_VPADDING);
                        if (o.IsPropSet(PROP_HPADDING)) ViewState.Remove(PROP_HPADDING);
                        if (o.IsPropSet(PROP_DISPLAY)) ViewState.Remove(PROP_DISPLAY);
                        if (o.IsPropSet(PROP_LINEHEIGHT)) ViewState.Remove(PROP_LINEHEIGHT);
                        if (o.IsPropSet(PROP_VALIGNENUM)) ViewState.Remove(PROP_VALIGNENUM);
                        if (o.IsPropSet(PROP_VALIGNVALUE)) ViewState.Remove(PROP_VALIGNVALUE);
                        if (o.IsPropSet(PROP_VALIGNTYPE)) ViewState.Remove(PROP_VALIGNTYPE);
                    }
                    else
                    {
                        // Only keys set on the source are copied, so unset source properties never
                        // overwrite local values.
                        if (o.IsPropSet(PROP_VPADDING)) VerticalPadding = o.VerticalPadding;
                        if (o.IsPropSet(PROP_HPADDING)) HorizontalPadding = o.HorizontalPadding;
                        if (o.IsPropSet(PROP_DISPLAY)) Display = o.Display;
                        if (o.IsPropSet(PROP_LINEHEIGHT)) LineHeight = o.LineHeight;
                        if (o.IsPropSet(PROP_VALIGNENUM)) VerticalAlignEnum = o.VerticalAlignEnum;
                        if (o.IsPropSet(PROP_VALIGNVALUE)) VerticalAlignValue = o.VerticalAlignValue;
                        if (o.IsPropSet(PROP_VALIGNTYPE)) VerticalAlignType = o.VerticalAlignType;
                    }
                    // ImageUrl is copied in both branches, whether or not the source has a CSS
                    // class.
                    if (o.IsPropSet(PROP_IMAGEURL)) ImageUrl = o.ImageUrl;
                }
            }
        }

        /// <summary>
        /// Fills in only properties this style lacks, so local values win; an empty target copies
        /// the whole source instead.
        /// </summary>
        public override void MergeWith(Style s)
        {
            if (s != null)
            {
                if (IsEmpty) CopyFrom(s);
                else
                {
                    base.MergeWith(s);
                    TreeGridNodeStyle o = s as TreeGridNodeStyle;
                    if (o != null && !o.IsEmpty)
                    {
                        // With a registered class on the source, the layout keys are left alone
                        // here, whereas CopyFrom removes them.
                        if (s.RegisteredCssClass.Length == 0)
                        {
                            if (o.IsPropSet(PROP_VPADDING) && !IsPropSet(PROP_VPADDING)) VerticalPadding = o.VerticalPadding;
                            if (o.IsPropSet(PROP_HPADDING) && !IsPropSet(PROP_HPADDING)) HorizontalPadding = o.HorizontalPadding;
                            if (o.IsPropSet(PROP_DISPLAY) && !IsPropSet(PROP_DISPLAY)) Display = o.Display;
                            if (o.IsPropSet(PROP_LINEHEIGHT) && !IsPropSet(PROP_LINEHEIGHT)) LineHeight = o.LineHeight;
                            if (o.IsPropSet(PROP_VALIGNENUM) && !IsPropSet(PROP_VALIGNENUM)) VerticalAlignEnum = o.VerticalAlignEnum;
                            if (o.IsPropSet(PROP_VALIGNVALUE) && !IsPropSet(PROP_VALIGNVALUE)) VerticalAlignValue = o.VerticalAlignValue;
                            if (o.IsPropSet(PROP_VALIGNTYPE) && !IsPropSet(PROP_VALIGNTYPE)) VerticalAlignType = o.VerticalAlignType;
                        }
                        if (o.IsPropSet(PROP_IMAGEURL) && !IsPropSet(PROP_IMAGEURL)) ImageUrl = o.ImageUrl;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the inline CSS from the set properties: colors go through ColorTranslator.ToHtml,
        /// and most units are formatted with the invariant culture.
        /// </summary>
        protected override void FillStyleAttributes(CssStyleCollection attributes, IUrlResolutionService urlResolver)
        {
            var c = this.BackColor;
            if (!c.IsEmpty) attributes.Add(HtmlTextWriterStyle.BackgroundColor, System.Drawing.ColorTranslator.ToHtml(c));
            c = this.BorderColor;
            if (!c.IsEmpty) attributes.Add(HtmlTextWriterStyle.BorderColor, System.Drawing.ColorTranslator.ToHtml(c));
            var bs = this.BorderStyle;
            var un = this.BorderWidth;
            // A border width with no style gets "solid" unless the width is zero. For example, 2px
            // with NotSet gives border-width:2px; border-style:solid, while 0px writes only
            // border-width:0px.
            if (!un.IsEmpty)
            {
                attributes.Add(HtmlTextWriterStyle.BorderWidth, un.ToString(CultureInfo.InvariantCulture));
                if (bs == BorderStyle.NotSet) { if (un.Value != 0) attributes.Add(HtmlTextWriterStyle.BorderStyle, "solid"); }
                else attributes.Add(HtmlTextWriterStyle.BorderStyle, borderStyles[(int)bs]);
            }
            else if (bs != BorderStyle.NotSet) attributes.Add(HtmlTextWriterStyle.BorderStyle, borderStyles[(int)bs]);
            un = this.Height;
            if (!un.IsEmpty) attributes.Add(HtmlTextWriterStyle.Height, un.ToString(CultureInfo.InvariantCulture));
            un = this.Width;
            if (!un.IsEmpty) attributes.Add(HtmlTextWriterStyle.Width, un.ToString(CultureInfo.InvariantCulture));
            // Written as the four-value shorthand, with vertical padding in the first and third
            // slots and horizontal in the second and fourth; a missing side becomes 0px. For
            // example, VerticalPadding of 3px alone gives "3px 0px 3px 0px".
            if (!this.HorizontalPadding.IsEmpty || !this.VerticalPadding.IsEmpty)
                attributes.Add(HtmlTextWriterStyle.Padding, string.Format(CultureInfo.InvariantCulture, "{0} {1} {0} {1}",
                    this.VerticalPadding.IsEmpty ? Unit.Pixel(0) : this.VerticalPadding, this.HorizontalPadding.IsEmpty ? Unit.Pixel(0) : this.HorizontalPadding));
            // Reads the bag directly instead of Display, whose getter returns Inline when unset,
            // so an unset Display writes nothing.
            var o = ViewState[PROP_DISPLAY];
            if (o != null)
            {
                var disp = (CssDisplay)o;
                if (disp != CssDisplay.NotSet) attributes.Add(HtmlTextWriterStyle.Display, display[(int)disp]);
            }
            un = this.LineHeight; if (!un.IsEmpty) attributes.Add("line-height", un.ToString(CultureInfo.InvariantCulture));
            // VerticalAlignType picks the source. Enum writes the lowercased VerticalAlign name,
            // so Middle becomes "middle", and Value writes the unit. With NotSet, neither is
            // written, even if VerticalAlignEnum or VerticalAlignValue is set.
            var t = this.VerticalAlignType;
            if (t != VerticalAlignType.NotSet)
            {
                if (t == VerticalAlignType.Enum)
                {
                    // A type of Enum with VerticalAlignEnum still NotSet writes nothing.
                    if (VerticalAlignEnum != VerticalAlign.NotSet)
                        attributes.Add(HtmlTextWriterStyle.VerticalAlign, TypeDescriptor.GetConverter(typeof(VerticalAlign)).ConvertToString(VerticalAlignEnum).ToLower(CultureInfo.InvariantCulture));
                }
                else
                {
                    un = VerticalAlignValue;
                    if (!un.IsEmpty) attributes.Add(HtmlTextWriterStyle.VerticalAlign, un.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Removes the eight extra keys, then lets base.Reset clear the standard ones.
        /// </summary>
        public override void Reset()
        {
            if (IsPropSet(PROP_VPADDING)) ViewState.Remove(PROP_VPADDING);
            if (IsPropSet(PROP_HPADDING)) ViewState.Remove(PROP_HPADDING);
            if (IsPropSet(PROP_IMAGEURL)) ViewState.Remove(PROP_IMAGEURL);
            if (IsPropSet(PROP_DISPLAY)) ViewState.Remove(PROP_DISPLAY);
            if (IsPropSet(PROP_LINEHEIGHT)) ViewState.Remove(PROP_LINEHEIGHT);
            if (IsPropSet(PROP_VALIGNENUM)) ViewState.Remove(PROP_VALIGNENUM);
            if (IsPropSet(PROP_VALIGNVALUE)) ViewState.Remove(PROP_VALIGNVALUE);
            if (IsPropSet(PROP_VALIGNTYPE)) ViewState.Remove(PROP_VALIGNTYPE);
            base.Reset();
        }

        [DefaultValue(typeof(Unit), ""), Category("Layout"), NotifyParentProperty(true), Description("TreeGridNodeStyle_HorizontalPadding")]
        public Unit HorizontalPadding
        {
            // Unset reads as Unit.Empty. The setter rejects percentages and negative values, so
            // Unit.Percentage(10) or Unit.Pixel(-1) throws ArgumentOutOfRangeException.
            get { var o = ViewState[PROP_HPADDING]; return (o == null) ? Unit.Empty : (Unit)o; }
            set { if (value.Type == UnitType.Percentage || value.Value < 0) throw new ArgumentOutOfRangeException("value"); ViewState[PROP_HPADDING] = value; }
        }

        [DefaultValue(typeof(Unit), ""), Category("Layout"), NotifyParentProperty(true), Description("TreeGridNodeStyle_VerticalPadding")]
        public Unit VerticalPadding
        {
            get { var o = ViewState[PROP_VPADDING]; return (o == null) ? Unit.Empty : (Unit)o; }
            // Same percentage and negative-value checks as HorizontalPadding.
            set { if (value.Type == UnitType.Percentage || value.Value < 0) throw new ArgumentOutOfRangeException("value"); ViewState[PROP_VPADDING] = value; }
        }

        [DefaultValue(""), UrlProperty, Category("Appearance"), Editor("System.Web.UI.Design.ImageUrlEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor)), Description("TreeNodeStyle_ImageUrl"), NotifyParentProperty(true)]
        public string ImageUrl
        {
            get { var o = ViewState[PROP_IMAGEURL]; return (o == null) ? String.Empty : (string)o; }
            // Null is rejected, but an empty string is stored as a set key, so IsEmpty then
            // reports false.
            set { if (value == null) throw new ArgumentNullException("value"); ViewState[PROP_IMAGEURL] = value; }
        }

        [DefaultValue(CssDisplay.Inline), Category("Layout"), NotifyParentProperty(true), Description("TreeGridNodeStyle_Display")]
        public CssDisplay Display
        {
            // Unset reads as Inline to match DefaultValue, yet FillStyleAttributes emits no
            // display until a value is actually stored.
            get { var o = ViewState[PROP_DISPLAY]; return (o == null) ? CssDisplay.Inline : (CssDisplay)o; }
            set { ViewState[PROP_DISPLAY] = value; }
        }

        [DefaultValue(typeof(Unit), ""), Category("Layout"), NotifyParentProperty(true), Description("TreeGridNodeStyle_LineHeight")]
        public Unit LineHeight
        {
            get { var o = ViewState[PROP_LINEHEIGHT]; return (o == null) ? Unit.Empty : (Unit)o; }
            // Rejects percentages and negative values, like the padding properties.
            set { if (value.Type == UnitType.Percentage || value.Value < 0) throw new ArgumentOutOfRangeException("value"); ViewState[PROP_LINEHEIGHT] = value; }
        }

        [DefaultValue(VerticalAlignType.NotSet), Category("Layout"), NotifyParentProperty(true), Description("TreeGridNodeStyle_VerticalAlignType")]
        public VerticalAlignType VerticalAlignType
        {
            // Unset reads as NotSet, which suppresses vertical-align output whatever the other two
            // alignment properties hold.
            get { var o = ViewState[PROP_VALIGNTYPE]; return (o == null) ? VerticalAlignType.NotSet : (VerticalAlignType)o; }
            set { ViewState[PROP_VALIGNTYPE] = value; }
        }

        [DefaultValue(typeof(Unit), ""), Category("Layout"), NotifyParentProperty(true), Description("TreeGridNodeStyle_VerticalAlignValue")]
        public Unit VerticalAlignValue
        {
            get { var o = ViewState[PROP_VALIGNVALUE]; return (o == null) ? Unit.Empty : (Unit)o; }
            // Only rendered when VerticalAlignType is Value; percentages and negatives are
            // rejected.
            set { if (value.Type == UnitType.Percentage || value.Value < 0) throw new ArgumentOutOfRangeException("value"); ViewState[PROP_VALIGNVALUE] = value; }
        }

        [DefaultValue(VerticalAlign.NotSet), Category("Layout"), NotifyParentProperty(true), Description("TreeGridNodeStyle_VerticalAlignEnum")]
        public VerticalAlign VerticalAlignEnum
        {
            get { var o = ViewState[PROP_VALIGNENUM]; return (o == null) ? VerticalAlign.NotSet : (VerticalAlign)o; }
            set { ViewState[PROP_VALIGNENUM] = value; }
        }

        /// <summary>
        /// Storing a value equal to the default, such as Unit.Empty, still counts as set.
        /// </summary>
        private bool IsPropSet(string name) { return ViewState[name] != null; }
    }
}
