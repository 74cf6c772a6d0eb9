/*
 * Turns a tree of nodes into rows of an HTML table whose cells come from a DataControlField column
 * collection. Binding makes a row control per node and marks the node bound, and
 * CreateChildControls rebuilds those rows in render order on later requests. OnPreRender numbers
 * every node in render order; those indexes tie nodes to client element IDs, to the expand-state
 * hidden field and to the populate callback. On postback, LoadPostData replays what the browser
 * populated and applies its expand state before RaisePostBackEvent selects or toggles the node its
 * argument names.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

[assembly: WebResource("SELREREX.Web.UI.WebControls.TreeGrid.js", "text/javascript")]

namespace SELREREX.Web.UI.WebControls
{
    /// <summary>
    /// A tree whose nodes are the rows of one table. The nodes hang under a hidden root node and
    /// keep their state in the grid's view state; each bound node has a TreeGridRow among the
    /// grid's child controls, made again from the node tree on every postback. Child controls keep
    /// their view state by ID, so a row finds its state whatever order the rows were made in.
    /// </summary>
    [
    ParseChildren(true),
    PersistChildren(false),
    SupportsEventValidation,
    ViewStateModeById
    ]
    public class TreeGrid : WebControl, INamingContainer, IPostBackEventHandler, IPostBackDataHandler, ICallbackEventHandler
    {
        /// <summary>
        /// Must equal the name given in the assembly's WebResource attribute above, since
        /// RegisterClientScript looks the script up by this name.
        /// </summary>
        private const string ScriptResourceName = "SELREREX.Web.UI.WebControls.TreeGrid.js";

        /// <summary>
        /// Keys into the control's Events list, one per public event; only their identity matters.
        /// </summary>
        private static readonly object EventNodePopulate = new object();
        private static readonly object EventNodeDataBound = new object();
        private static readonly object EventRowCommand = new object();
        private static readonly object EventSelectedNodeChanged = new object();
        private static readonly object EventTreeNodeExpanded = new object();
        private static readonly object EventTreeNodeCollapsed = new object();

        /// <summary>
        /// System.Web's TreeView images for GetImageUrl indexes 3 to 18.
        /// </summary>
        private static readonly string[] lineImages = new string[] {
            "TreeView_noexpand.gif", "TreeView_plus.gif", "TreeView_minus.gif", "TreeView_i.gif",
            "TreeView_r.gif", "TreeView_rplus.gif", "TreeView_rminus.gif",
            "TreeView_t.gif", "TreeView_tplus.gif", "TreeView_tminus.gif",
            "TreeView_l.gif", "TreeView_lplus.gif", "TreeView_lminus.gif",
            "TreeView_dash.gif", "TreeView_dashplus.gif", "TreeView_dashminus.gif" };

        /// <summary>
        /// Root, parent and leaf icons of each TreeGridImageSet, in the enum's order; an empty
        /// name means no icon.
        /// </summary>
        private static readonly string[,] nodeImages = new string[,] {
            { "", "", "" },                                     // Custom
            { "computer.gif", "folder.gif", "file.gif" },       // XPFileExplorer
            { "box_full.gif", "box_full.gif", "box_empty.gif" },// Msdn
            { "folder.gif", "folder.gif", "file.gif" },         // WindowsHelp
            { "", "", "" },                                     // Simple
            { "", "", "" },                                     // Simple2
            { "dot_full.gif", "dot_full.gif", "dot_empty.gif" },// BulletedList
            { "box_full.gif", "box_full.gif", "box_empty.gif" },// BulletedList2
            { "dot_full.gif", "dot_empty.gif", "dots.gif" },    // BulletedList3
            { "star_full.gif", "star_full.gif", "star_empty.gif" }, // BulletedList4
            { "arrow_down.gif", "arrow_down.gif", "arrow_up.gif" }, // Arrows
            { "inbox.gif", "inbox.gif", "file.gif" },           // News
            { "contact.gif", "contact.gif", "contact.gif" },    // Contacts
            { "inbox.gif", "inbox.gif", "inbox.gif" },          // Inbox
            { "star_full.gif", "star_full.gif", "star_empty.gif" }, // Events
            { "dot_full.gif", "dot_full.gif", "dot_empty.gif" } // Faq
        };

        /// <summary>
        /// Made on first use through RootNode; its children are the top-level nodes.
        /// </summary>
        private TreeGridNode rootNode;
        /// <summary>
        /// At most one node is selected at a time; SetSelectedNode clears the flag on the node it
        /// replaces, and LoadViewState finds it again after a postback.
        /// </summary>
        private TreeGridNode selectedNode;
        /// <summary>
        /// Held like selectedNode: SetEditingNode clears the previous node's flag, and
        /// LoadViewState restores it from the nodes' own state.
        /// </summary>
        private TreeGridNode editingNode;
        private DataControlFieldCollection columns;
        private TreeGridNodeStyle nodeStyle;
        private TreeGridNodeStyle selectedNodeStyle;
        private TableItemStyle rowStyle;
        private TableItemStyle editRowStyle;
        /// <summary>
        /// Not among the parts that TrackViewState, SaveViewState or LoadViewState handle, unlike
        /// the four single styles.
        /// </summary>
        private List<TreeGridNodeStyle> levelStyles;
        /// <summary>
        /// True only while node state or posted expand state is being applied;
        /// RaiseTreeNodeExpanded and RaiseTreeNodeCollapsed raise nothing while it is set.
        /// </summary>
        private bool loadingNodeState;
        /// <summary>
        /// Reset to false at the start of RenderContents and exposed through AccessKeyRendered, so
        /// that one render writes the key once.
        /// </summary>
        private bool accessKeyRendered;
        /// <summary>
        /// Set in OnPreRender when the page has a header, the only case in which node styles are
        /// registered into its style sheet.
        /// </summary>
        private bool pageSupportsStyleSheets;
        /// <summary>
        /// Kept from RaiseCallbackEvent until GetCallbackResult, which ASP.NET calls next in the
        /// same callback request.
        /// </summary>
        private string callbackArgument;

        #region Properties

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TreeGridNodeCollection Nodes
        {
            get
            {
                // The hidden root's children, so adding here adds top-level nodes.
                return RootNode.ChildNodes;
            }
        }

        private TreeGridNode RootNode
        {
            get
            {
                if (rootNode == null)
                {
                    // The second argument is true only for this root; nodes from CreateNode pass
                    // false.
                    rootNode = new TreeGridNode(this, true);
                }
                return rootNode;
            }
        }

        [Browsable(false)]
        public TreeGridNode SelectedNode
        {
            get
            {
                return selectedNode;
            }
        }

        [Browsable(false)]
        public TreeGridNode EditingNode
        {
            get
            {
                return editingNode;
            }
        }

        [
        PersistenceMode(PersistenceMode.InnerProperty),
        MergableProperty(false),
        DefaultValue((string)null)
        ]
        public DataControlFieldCollection Columns
        {
            get
            {
                if (columns == null)
                {
                    columns = new DataControlFieldCollection();
                    // A collection made after tracking has begun must start tracking itself, or
                    // its changes would not be saved.
                    if (IsTrackingViewState)
                    {
                        ((IStateManager)columns).TrackViewState();
                    }
                }
                return columns;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TreeGridNodeStyle NodeStyle
        {
            get
            {
                // TrackedStyle makes the style on first read, so reading this getter is enough to
                // create it.
                return TrackedStyle(ref nodeStyle);
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TreeGridNodeStyle SelectedNodeStyle
        {
            get
            {
                return TrackedStyle(ref selectedNodeStyle);
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle RowStyle
        {
            get
            {
                return TrackedStyle(ref rowStyle);
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle EditRowStyle
        {
            get
            {
                return TrackedStyle(ref editRowStyle);
            }
        }

        /// <summary>
        /// One style a depth, starting at the top-level nodes.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), MergableProperty(false)]
        public List<TreeGridNodeStyle> LevelStyles
        {
            get
            {
                if (levelStyles == null)
                {
                    levelStyles = new List<TreeGridNodeStyle>();
                }
                return levelStyles;
            }
        }

        /// <summary>
        /// Picks the row of nodeImages used by GetImageUrl for indexes 0 to 2; the value is cast to
        /// an int row index, so it must stay within the table's sixteen rows.
        /// </summary>
        [DefaultValue(TreeGridImageSet.Custom)]
        public TreeGridImageSet ImageSet
        {
            get
            {
                object o = ViewState["ImageSet"];
                return (o == null) ? TreeGridImageSet.Custom : (TreeGridImageSet)o;
            }
            set
            {
                ViewState["ImageSet"] = value;
            }
        }

        [DefaultValue(20)]
        public int NodeIndent
        {
            get
            {
                object o = ViewState["NodeIndent"];
                return (o == null) ? 20 : (int)o;
            }
            set
            {
                ViewState["NodeIndent"] = value;
            }
        }

        [DefaultValue(false)]
        public bool ShowLines
        {
            get
            {
                object o = ViewState["ShowLines"];
                return (o == null) ? false : (bool)o;
            }
            set
            {
                ViewState["ShowLines"] = value;
            }
        }

        [DefaultValue(true)]
        public bool ShowExpandCollapse
        {
            get
            {
                object o = ViewState["ShowExpandCollapse"];
                return (o == null) ? true : (bool)o;
            }
            set
            {
                ViewState["ShowExpandCollapse"] = value;
            }
        }

        [DefaultValue("Expand"), Localizable(true)]
        public string ExpandImageToolTip
        {
            get
            {
                string s = (string)ViewState["ExpandImageToolTip"];
                return (s == null) ? "Expand" : s;
            }
            set
            {
                ViewState["ExpandImageToolTip"] = value;
            }
        }

        [DefaultValue("Collapse"), Localizable(true)]
        public string CollapseImageToolTip
        {
            get
            {
                string s = (string)ViewState["CollapseImageToolTip"];
                return (s == null) ? "Collapse" : s;
            }
            set
            {
                ViewState["CollapseImageToolTip"] = value;
            }
        }

        [DefaultValue(false)]
        public bool NodeWrap
        {
            get
            {
                object o = ViewState["NodeWrap"];
                return (o == null) ? false : (bool)o;
            }
            set
            {
                ViewState["NodeWrap"] = value;
            }
        }

        [DefaultValue('/')]
        public char PathSeparator
        {
            get
            {
                object o = ViewState["PathSeparator"];
                return (o == null) ? '/' : (char)o;
            }
            set
            {
                ViewState["PathSeparator"] = value;
            }
        }

        /// <summary>
        /// The column whose cell also carries the tree part of the node.
        /// </summary>
        [DefaultValue(0)]
        public int NodeCellPosition
        {
            get
            {
                object o = ViewState["NodeCellPosition"];
                return (o == null) ? 0 : (int)o;
            }
            set
            {
                ViewState["NodeCellPosition"] = value;
            }
        }

        internal int NodeCellPositionInternal
        {
            get
            {
                return NodeCellPosition;
            }
        }

        [DefaultValue(true)]
        public bool EnableClientScript
        {
            get
            {
                object o = ViewState["EnableClientScript"];
                return (o == null) ? true : (bool)o;
            }
            set
            {
                ViewState["EnableClientScript"] = value;
            }
        }

        [DefaultValue(true)]
        public bool PopulateNodesFromClient
        {
            get
            {
                object o = ViewState["PopulateNodesFromClient"];
                return (o == null) ? true : (bool)o;
            }
            set
            {
                ViewState["PopulateNodesFromClient"] = value;
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Table;
            }
        }

        internal bool LoadingNodeState
        {
            get
            {
                return loadingNodeState;
            }
        }

        internal bool DesignModeInternal
        {
            get
            {
                return DesignMode;
            }
        }

        internal bool AccessKeyRendered
        {
            get
            {
                return accessKeyRendered;
            }
            set
            {
                accessKeyRendered = value;
            }
        }

        internal bool PageSupportsStyleSheets
        {
            get
            {
                return pageSupportsStyleSheets;
            }
        }

        /// <summary>
        /// Client script is written only at run time, with a page, and only when EnableClientScript
        /// is on.
        /// </summary>
        internal bool RenderClientScript
        {
            get
            {
                return EnableClientScript && Page != null && !DesignMode;
            }
        }

        /// <summary>
        /// Also true when there is no page, since no browser can be checked then.
        /// </summary>
        internal bool IsNotIE
        {
            get
            {
                return Page == null || Page.Request.Browser.Browser != "IE";
            }
        }

        /// <summary>
        /// The name of the JavaScript object that RegisterClientScript writes, e.g. "Grid1_Data"
        /// for ClientID "Grid1".
        /// </summary>
        internal string ClientDataObjectID
        {
            get
            {
                return ClientID + "_Data";
            }
        }

        /// <summary>
        /// True when either an expanded or a collapsed handler is attached.
        /// </summary>
        internal bool CustomExpandCollapseHandlerExists
        {
            get
            {
                return Events[EventTreeNodeExpanded] != null || Events[EventTreeNodeCollapsed] != null;
            }
        }

        /// <summary>
        /// Name of the hidden field holding one 'e' or 'c' per node; RegisterClientScript writes it
        /// and LoadPostData reads it back.
        /// </summary>
        private string ExpandStateID
        {
            get
            {
                return ClientID + "_ExpandState";
            }
        }

        /// <summary>
        /// Name of the hidden field that the browser fills with the nodes it populated through
        /// callbacks; it is registered empty on each render and read in LoadPostData.
        /// </summary>
        private string PopulateLogID
        {
            get
            {
                return ClientID + "_PopulateLog";
            }
        }

        #endregion //Properties

        #region Events

        public event TreeGridNodeEventHandler NodePopulate
        {
            add { Events.AddHandler(EventNodePopulate, value); }
            remove { Events.RemoveHandler(EventNodePopulate, value); }
        }

        public event TreeGridRowEventHandler NodeDataBound
        {
            add { Events.AddHandler(EventNodeDataBound, value); }
            remove { Events.RemoveHandler(EventNodeDataBound, value); }
        }

        public event TreeGridRowCommandEventHandler RowCommand
        {
            add { Events.AddHandler(EventRowCommand, value); }
            remove { Events.RemoveHandler(EventRowCommand, value); }
        }

        public event TreeGridNodeEventHandler SelectedNodeChanged
        {
            add { Events.AddHandler(EventSelectedNodeChanged, value); }
            remove { Events.RemoveHandler(EventSelectedNodeChanged, value); }
        }

        public event TreeGridNodeEventHandler TreeNodeExpanded
        {
            add { Events.AddHandler(EventTreeNodeExpanded, value); }
            remove { Events.RemoveHandler(EventTreeNodeExpanded, value); }
        }

        public event TreeGridNodeEventHandler TreeNodeCollapsed
        {
            add { Events.AddHandler(EventTreeNodeCollapsed, value); }
            remove { Events.RemoveHandler(EventTreeNodeCollapsed, value); }
        }

        /// <summary>
        /// Looks the handler up by key at call time; with none attached it does nothing.
        /// </summary>
        private void RaiseNodeEvent(object key, TreeGridNode node)
        {
            TreeGridNodeEventHandler handler = (TreeGridNodeEventHandler)Events[key];
            if (handler != null)
            {
                handler(this, new TreeGridNodeEventArgs(node));
            }
        }

        internal void RaiseTreeNodeExpanded(TreeGridNode node)
        {
            // Expand state that the browser posts back is applied while loading node state; the
            // browser has shown it already, so no event is raised for it.
            if (!loadingNodeState)
            {
                RaiseNodeEvent(EventTreeNodeExpanded, node);
            }
        }

        /// <summary>
        /// Same rule as RaiseTreeNodeExpanded: posted collapse state is applied silently.
        /// </summary>
        internal void RaiseTreeNodeCollapsed(TreeGridNode node)
        {
            if (!loadingNodeState)
            {
                RaiseNodeEvent(EventTreeNodeCollapsed, node);
            }
        }

        /// <summary>
        /// Only row command arguments are handled here, and returning true stops them bubbling
        /// further even when no RowCommand handler is attached; any other event returns false and
        /// keeps bubbling to the parent.
        /// </summary>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            TreeGridRowCommandEventArgs e = args as TreeGridRowCommandEventArgs;
            if (e == null)
            {
                return false;
            }
            TreeGridRowCommandEventHandler handler = (TreeGridRowCommandEventHandler)Events[EventRowCommand];
            if (handler != null)
            {
                handler(this, e);
            }
            return true;
        }

        #endregion //Events

        #region Tree

        /// <summary>
        /// Factory that subclasses can override to supply their own node type.
        /// </summary>
        protected internal virtual TreeGridNode CreateNode()
        {
            return new TreeGridNode(this, false);
        }

        /// <summary>
        /// Makes a value safe as one segment of an internal path, whose separator is '\'.
        /// </summary>
        public static string Escape(string value)
        {
            // The result holds no '\', so a path split on '\' keeps each escaped segment whole;
            // e.g. "a|b\c" becomes "a||b*|*c".
            return value.Replace("|", "||").Replace("\\", "*|*");
        }

        public static string UnEscape(string value)
        {
            // Undoes Escape in reverse order: "a||b*|*c" first becomes "a||b\c", then "a|b\c".
            return value.Replace("*|*", "\\").Replace("||", "|");
        }

        /// <summary>
        /// Row IDs come from a counter kept in view state, so they stay unique across postbacks.
        /// </summary>
        internal string CreateNodeId()
        {
            // No stored count means the first call, which returns "r0" and stores 1; the next
            // returns "r1".
            object o = ViewState["NodeIdCount"];
            int id = (o == null) ? 0 : (int)o;
            ViewState["NodeIdCount"] = id + 1;
            return "r" + id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Passing null clears the selection, and re-selecting the current node leaves its flag
        /// untouched.
        /// </summary>
        internal void SetSelectedNode(TreeGridNode node)
        {
            if (selectedNode != null && selectedNode != node)
            {
                selectedNode.SetSelected(false);
            }
            selectedNode = node;
        }

        internal void SetEditingNode(TreeGridNode node)
        {
            if (editingNode != null && editingNode != node)
            {
                editingNode.SetEditing(false);
            }
            editingNode = node;
        }

        /// <summary>
        /// Raises NodePopulate once for the node; the node then renders as an ordinary parent,
        /// since a populate-on-demand node must be empty when rendered.
        /// </summary>
        internal void PopulateNode(TreeGridNode node)
        {
            RaiseNodeEvent(EventNodePopulate, node);
            node.Populated = true;
            node.PopulateOnDemand = false;
        }

        /// <summary>
        /// Mono's ClientScriptManager writes a postback argument into the script string as it is,
        /// where the '\' of a path would start a JavaScript escape; the argument is quoted here,
        /// and the argument itself is what event validation registers.
        /// </summary>
        internal string GetPostBackClientHyperlink(Control control, string argument, bool registerForEventValidation)
        {
            if (registerForEventValidation)
            {
                Page.ClientScript.RegisterForEventValidation(control.UniqueID, argument);
            }
            // Event validation is off for this call because the argument was already registered
            // above, or deliberately not.
            return Page.ClientScript.GetPostBackClientHyperlink(control, Util.QuoteJScriptString(argument, true), false);
        }

        /// <summary>
        /// The internal path is split on '\', e.g. "A\B" gives the segments "A" and "B", searched
        /// from the top-level collection at segment 0. A result equal to the hidden root comes back
        /// as null, so callers never act on the root.
        /// </summary>
        private TreeGridNode FindNode(string internalValuePath)
        {
            TreeGridNode node = Nodes.FindNode(internalValuePath.Split('\\'), 0);
            return (node == RootNode) ? null : node;
        }

        /// <summary>
        /// Every node under parent, parent's children first, each followed by its subtree: the
        /// order the rows render in.
        /// </summary>
        private static void CollectNodes(TreeGridNode parent, List<TreeGridNode> nodes)
        {
            // For top-level nodes A, with children A1 and A2, and B, the list is A, A1, A2, B.
            for (int i = 0; i < parent.ChildNodes.Count; i++)
            {
                nodes.Add(parent.ChildNodes[i]);
                CollectNodes(parent.ChildNodes[i], nodes);
            }
        }

        private List<TreeGridNode> GetNodesInOrder()
        {
            List<TreeGridNode> nodes = new List<TreeGridNode>();
            CollectNodes(RootNode, nodes);
            return nodes;
        }

        /// <summary>
        /// Numbers the nodes under parent in render order from index on; returns the next free
        /// index.
        /// </summary>
        private static int SetNodeIndexes(TreeGridNode parent, int index)
        {
            // For the tree A (A1, A2), B numbered from 0: A=0, A1=1, A2=2, B=3, and the call
            // returns 4. Unbound nodes are numbered too. The parent itself keeps its index;
            // numbering starts at its first child.
            for (int i = 0; i < parent.ChildNodes.Count; i++)
            {
                parent.ChildNodes[i].Index = index++;
                index = SetNodeIndexes(parent.ChildNodes[i], index);
            }
            return index;
        }

        #endregion //Tree

        #region Rows and binding

        /// <summary>
        /// Clearing first lets a second call rebuild without duplicates. Only bound nodes get a
        /// row, in render order; the row IDs come from the nodes, so each row finds its saved state
        /// by ID.
        /// </summary>
        protected override void CreateChildControls()
        {
            Controls.Clear();
            foreach (TreeGridNode node in GetNodesInOrder())
            {
                if (node.DataBound)
                {
                    CreateRow(node);
                }
            }
        }

        /// <summary>
        /// Makes the node's row, with its cells from the columns, in place of the row it had.
        /// </summary>
        private TreeGridRow CreateRow(TreeGridNode node)
        {
            // The row renders in edit mode when its node is the one being edited.
            DataControlRowState rowState = node.Editing ? DataControlRowState.Edit : DataControlRowState.Normal;
            TreeGridRow row = new TreeGridRow(node, rowState);
            // The ID is what matches the row to its view state on postback.
            row.ID = node.Id;
            for (int i = 0; i < Columns.Count; i++)
            {
                DataControlFieldCell cell = new DataControlFieldCell(Columns[i]);
                // Each field is given this grid as its control with sorting off; every cell is
                // made with row index 0.
                Columns[i].Initialize(false, this);
                Columns[i].InitializeCell(cell, DataControlCellType.DataCell, rowState, 0);
                row.Cells.Add(cell);
            }
            // A node whose row is still among the child controls gets the new row at the same
            // position, so the rendering order is kept; otherwise the row is appended.
            int at = (node.Row == null) ? -1 : Controls.IndexOf(node.Row);
            if (at >= 0)
            {
                Controls.RemoveAt(at);
            }
            else
            {
                at = Controls.Count;
            }
            Controls.AddAt(at, row);
            node.SetRow(row);
            return row;
        }

        internal void RemoveRow(TreeGridRow row)
        {
            Controls.Remove(row);
        }

        /// <summary>
        /// Makes and binds the row of every node, top-level nodes first, each followed by its
        /// children.
        /// </summary>
        public void ManualDataBind()
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                NodeDataBindInternal(Nodes[i], true);
            }
        }

        internal void NodeDataBindInternal(TreeGridNode node, bool includeChild)
        {
            // Ensuring child controls first means a later CreateChildControls cannot clear the row
            // bound here.
            EnsureChildControls();
            TreeGridRow row = CreateRow(node);
            row.DataItem = node.DataItem;
            row.DataBind();
            // Marking the node bound makes CreateChildControls rebuild its row on the next
            // postback.
            node.SetDataBound(true);
            // NodeDataBound is raised after DataBind, so handlers see the row's bound cells.
            TreeGridRowEventHandler handler = (TreeGridRowEventHandler)Events[EventNodeDataBound];
            if (handler != null)
            {
                handler(this, new TreeGridRowEventArgs(row));
            }
            // Children are bound depth first, so each row follows its parent's row.
            if (includeChild)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    NodeDataBindInternal(node.ChildNodes[i], true);
                }
            }
        }

        #endregion //Rows and binding

        #region Styles and images

        /// <summary>
        /// Makes the style on first use and starts its tracking when the grid already tracks, so
        /// changes made after that are saved.
        /// </summary>
        private T TrackedStyle<T>(ref T style) where T : Style, new()
        {
            if (style == null)
            {
                style = new T();
                if (IsTrackingViewState)
                {
                    ((IStateManager)style).TrackViewState();
                }
            }
            return style;
        }

        /// <summary>
        /// The table's own style is a TreeGridChildTableStyle instead of the base style.
        /// </summary>
        protected override Style CreateControlStyle()
        {
            return new TreeGridChildTableStyle();
        }

        /// <summary>
        /// Header, footer and other row types get no style. For data rows, the Edit bit of the flag
        /// value picks EditRowStyle; the fields are read directly, so a style whose property was
        /// never read is null.
        /// </summary>
        internal TableItemStyle GetRowStyle(DataControlRowType rowType, DataControlRowState rowState)
        {
            if (rowType != DataControlRowType.DataRow)
            {
                return null;
            }
            return ((rowState & DataControlRowState.Edit) != 0) ? editRowStyle : rowStyle;
        }

        private TreeGridNodeStyle GetLevelStyle(TreeGridNode node)
        {
            int depth = node.Depth;
            // Depths past the end of LevelStyles get no level style.
            return (depth < LevelStyles.Count) ? LevelStyles[depth] : null;
        }

        /// <summary>
        /// The node's style: SelectedNodeStyle when it is selected, over its level's style, over
        /// NodeStyle.
        /// </summary>
        internal TreeGridNodeStyle GetStyle(TreeGridNode node)
        {
            TreeGridNodeStyle style = new TreeGridNodeStyle();
            if (node.Selected)
            {
                // Style.MergeWith fills only properties not already set, so the earlier merges
                // win: selected over level over NodeStyle.
                style.MergeWith(selectedNodeStyle);
            }
            style.MergeWith(GetLevelStyle(node));
            style.MergeWith(nodeStyle);
            return style;
        }

        /// <summary>
        /// Names are appended NodeStyle, level, then selected, each with its CssClass and the
        /// RegisteredCssClass it got from OnPreRender. Trim removes only the outer spaces left by
        /// empty names.
        /// </summary>
        internal string GetCssClassName(TreeGridNode node)
        {
            StringBuilder b = new StringBuilder();
            AppendCssClass(b, nodeStyle);
            AppendCssClass(b, GetLevelStyle(node));
            if (node.Selected)
            {
                AppendCssClass(b, selectedNodeStyle);
            }
            return b.ToString().Trim();
        }

        private static void AppendCssClass(StringBuilder b, Style style)
        {
            if (style != null)
            {
                b.Append(' ').Append(style.CssClass).Append(' ').Append(style.RegisteredCssClass);
            }
        }

        internal string GetImageUrl(int index)
        {
            // Indexes 0 to 2 are the root, parent and leaf icons of the current ImageSet; 3 to 18
            // are line images, e.g. index 4 gives "TreeView_plus.gif". An empty name, or no page,
            // gives an empty URL; the images are TreeView's own web resources.
            string name = (index < 3) ? nodeImages[(int)ImageSet, index] : lineImages[index - 3];
            if (name.Length == 0 || Page == null)
            {
                return String.Empty;
            }
            return Page.ClientScript.GetWebResourceUrl(typeof(TreeView), name);
        }

        internal string GetLevelImageUrl(int depth)
        {
            // depth must be a valid index into LevelStyles; an empty level image falls back to
            // NodeStyle's image.
            string url = LevelStyles[depth].ImageUrl;
            if (url.Length == 0)
            {
                url = NodeStyle.ImageUrl;
            }
            return ResolveClientUrl(url);
        }

        internal string CreateNodeTdId(int index)
        {
            // Built from the node's render index, e.g. ClientID "G" and index 3 give "G_td3"; the
            // selectedTd entry of the client data object uses the same form.
            return ClientID + "_td" + index.ToString(CultureInfo.InvariantCulture);
        }

        internal string CreateNodeIndicatorId(int index)
        {
            return ClientID + "_i" + index.ToString(CultureInfo.InvariantCulture);
        }

        internal string CreateNodeImageId(int index)
        {
            return ClientID + "_img" + index.ToString(CultureInfo.InvariantCulture);
        }

        #endregion //Styles and images

        #region Rendering

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Numbering happens before rendering, so every node has a fresh index; the count is
            // the first free index.
            int nodeCount = SetNodeIndexes(RootNode, 0);
            if (Page == null)
            {
                return;
            }
            // Registering makes LoadPostData run on the next postback, where the hidden fields are
            // read.
            Page.RegisterRequiresPostBack(this);
            // Without a header there is no style sheet, and node styles render without registered
            // classes.
            pageSupportsStyleSheets = (Page.Header != null);
            if (pageSupportsStyleSheets)
            {
                RegisterStyle(nodeStyle);
                RegisterStyle(selectedNodeStyle);
                foreach (TreeGridNodeStyle levelStyle in LevelStyles)
                {
                    RegisterStyle(levelStyle);
                }
            }
            if (RenderClientScript)
            {
                RegisterClientScript(nodeCount);
            }
        }

        private void RegisterStyle(Style style)
        {
            if (style != null && !style.IsEmpty)
            {
                Page.Header.StyleSheet.RegisterStyle(style, this);
            }
        }

        /// <summary>
        /// Registers the script file, the expand state and populate log fields, the
        /// &lt;ClientID&gt;_NodesRelation variable and the client data object, through
        /// ScriptManager so that they are sent again after a partial postback.
        /// </summary>
        private void RegisterClientScript(int nodeCount)
        {
            // ScriptManager's methods are used so that the registrations are sent again after a
            // partial postback.
            ScriptManager.RegisterClientScriptResource(this, typeof(TreeGrid), ScriptResourceName);

            // Each node gets one character in render order, matching the indexes from OnPreRender;
            // any Expanded value but true gives 'c'.
            StringBuilder expandState = new StringBuilder(nodeCount);
            foreach (TreeGridNode node in GetNodesInOrder())
            {
                expandState.Append((node.Expanded == true) ? 'e' : 'c');
            }
            ScriptManager.RegisterHiddenField(this, ExpandStateID, expandState.ToString());
            ScriptManager.RegisterHiddenField(this, PopulateLogID, String.Empty);

            StringBuilder images = new StringBuilder();
            // Nineteen URLs, so the client array index equals GetImageUrl's index.
            for (int i = 0; i < 19; i++)
            {
                images.Append((i == 0) ? "'" : ",'").Append(Util.QuoteJScriptString(GetImageUrl(i), false)).Append('\'');
            }
            // Built like GetCssClassName's selected part, so the browser can move the selected
            // class itself.
            string selectedClass = String.Empty;
            if (selectedNodeStyle != null)
            {
                selectedClass = (selectedNodeStyle.CssClass + " " + selectedNodeStyle.RegisteredCssClass).Trim();
            }
            // lastIndex is the first free node index; the browser sends it back in callback
            // arguments for the nodes it populates. The populate function calls back into
            // GetCallbackResult, with TreeGrid_PopulateNodeDone and TreeGrid_PopulateNodeError as
            // the client success and error handlers.
            string script = String.Concat(
                "var ", ClientID, "_NodesRelation = ", RootNode.GetNodesRelationJSON(), ";\n",
                "var ", ClientDataObjectID, " = {",
                "name:'", ClientDataObjectID, "',",
                "relation:'", ClientID, "_NodesRelation',",
                "expandState:'", ExpandStateID, "',",
                "populateLog:'", PopulateLogID, "',",
                "lastIndex:", nodeCount.ToString(CultureInfo.InvariantCulture), ",",
                "images:[", images.ToString(), "],",
                "expandToolTip:'", Util.QuoteJScriptString(ExpandImageToolTip, false), "',",
                "collapseToolTip:'", Util.QuoteJScriptString(CollapseImageToolTip, false), "',",
                "selectedClass:'", Util.QuoteJScriptString(selectedClass, false), "',",
                "selectedTd:'", (selectedNode == null) ? String.Empty : CreateNodeTdId(selectedNode.Index), "',",
                "populate:function(arg, context){",
                Page.ClientScript.GetCallbackEventReference(this, "arg", "TreeGrid_PopulateNodeDone", "context", "TreeGrid_PopulateNodeError", false),
                ";}};\n");
            ScriptManager.RegisterStartupScript(this, typeof(TreeGrid), ClientID, script, true);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The access key goes on the first node rendered, not on the table.
            string accessKey = AccessKey;
            try
            {
                AccessKey = String.Empty;
                base.AddAttributesToRender(writer);
            }
            finally
            {
                // Restored in finally, so the property keeps its value even when rendering the
                // attributes throws.
                AccessKey = accessKey;
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Reset so that one node per render can write the access key.
            accessKeyRendered = false;
            // The header row holds one th per visible column, with the header text encoded.
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            for (int i = 0; i < Columns.Count; i++)
            {
                if (Columns[i].Visible)
                {
                    Columns[i].HeaderStyle.AddAttributesToRender(writer);
                    writer.AddAttribute(HtmlTextWriterAttribute.Scope, "col");
                    writer.RenderBeginTag(HtmlTextWriterTag.Th);
                    writer.WriteEncodedText(Columns[i].HeaderText);
                    writer.RenderEndTag();
                }
            }
            writer.RenderEndTag();
            // A node's depth is less than the number of nodes, and the flags go one level deeper.
            bool[] isLast = new bool[GetNodesInOrder().Count + 1];
            // Depth -1 makes the top-level nodes the first level below the root.
            RootNode.RenderChildNodes(writer, -1, isLast, IsEnabled, false);
        }

        #endregion //Rendering

        #region View state

        /// <summary>
        /// Parts still null are made later, and TrackedStyle or Columns starts their tracking then.
        /// </summary>
        protected override void TrackViewState()
        {
            base.TrackViewState();
            foreach (IStateManager style in new IStateManager[] { nodeStyle, selectedNodeStyle, rowStyle, editRowStyle, columns })
            {
                if (style != null)
                {
                    style.TrackViewState();
                }
            }
            ((IStateManager)Nodes).TrackViewState();
        }

        protected override object SaveViewState()
        {
            // Nodes made while loading state, or added to nodes outside the tree, do not track
            // their own changes; marking the whole tree dirty saves all of it.
            Nodes.SetDirty();
            // The seven parts are in the order that LoadViewState reads by index; changing one
            // means changing both.
            object[] state = new object[] {
                base.SaveViewState(),
                SaveState(nodeStyle),
                SaveState(selectedNodeStyle),
                SaveState(rowStyle),
                SaveState(editRowStyle),
                SaveState(columns),
                ((IStateManager)Nodes).SaveViewState() };
            // When every part is null, nothing is saved at all.
            foreach (object part in state)
            {
                if (part != null)
                {
                    return state;
                }
            }
            return null;
        }

        private static object SaveState(IStateManager part)
        {
            return (part == null) ? null : part.SaveViewState();
        }

        protected override void LoadViewState(object savedState)
        {
            object[] state = (object[])savedState;
            // With no saved state only the base restores.
            if (state == null)
            {
                base.LoadViewState(null);
                return;
            }
            base.LoadViewState(state[0]);
            // The getters make styles and columns as needed before loading into them; a null part
            // leaves its object as it is.
            LoadState(NodeStyle, state[1]);
            LoadState(SelectedNodeStyle, state[2]);
            LoadState(RowStyle, state[3]);
            LoadState(EditRowStyle, state[4]);
            LoadState(Columns, state[5]);
            if (state[6] != null)
            {
                // The flag keeps expand changes made while loading from raising events.
                loadingNodeState = true;
                ((IStateManager)Nodes).LoadViewState(state[6]);
                loadingNodeState = false;
                // Selected and Editing come back in each node's own state; the grid finds its
                // selected and editing node again from them.
                foreach (TreeGridNode node in GetNodesInOrder())
                {
                    if (node.Selected)
                    {
                        selectedNode = node;
                    }
                    if (node.Editing)
                    {
                        editingNode = node;
                    }
                }
            }
        }

        private static void LoadState(IStateManager part, object state)
        {
            if (state != null)
            {
                part.LoadViewState(state);
            }
        }

        #endregion //View state

        #region Postback, post data and callback

        /// <summary>
        /// Forwards to the virtual method so subclasses can override it.
        /// </summary>
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            RaisePostBackEvent(eventArgument);
        }

        /// <summary>
        /// "s" + path selects the node, "t" + path toggles it.
        /// </summary>
        protected virtual void RaisePostBackEvent(string eventArgument)
        {
            // ValidateEvent throws when the argument was not registered for event validation while
            // rendering.
            Page.ClientScript.ValidateEvent(UniqueID, eventArgument);
            if (eventArgument.Length == 0)
            {
                return;
            }
            // The first character is the action and the rest is the internal path, e.g. "sA\B"
            // selects the node at path A\B; an unknown path does nothing.
            TreeGridNode node = FindNode(eventArgument.Substring(1));
            if (node == null)
            {
                return;
            }
            if (eventArgument[0] == 's')
            {
                TreeGridNode previous = selectedNode;
                // SelectedNodeChanged is raised only when the node differs from the one selected
                // before; a SelectExpand node is also toggled, after that event.
                node.Selected = true;
                if (previous != node)
                {
                    RaiseNodeEvent(EventSelectedNodeChanged, node);
                }
                if (node.SelectAction == TreeGridNodeSelectAction.SelectExpand)
                {
                    node.ToggleExpandState();
                }
            }
            else if (eventArgument[0] == 't')
            {
                node.ToggleExpandState();
            }
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            return LoadPostData(postDataKey, postCollection);
        }

        /// <summary>
        /// Never called, since LoadPostData always returns false.
        /// </summary>
        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
        }

        /// <summary>
        /// Makes again the nodes that the browser populated through callbacks, then applies the
        /// expand state that the browser kept, one character a node in render order.
        /// </summary>
        protected virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // Numbers the nodes restored from view state first, so indexes match the last render
            // before populated nodes are renumbered.
            SetNodeIndexes(RootNode, 0);
            string populateLog = postCollection[PopulateLogID];
            if (!String.IsNullOrEmpty(populateLog))
            {
                // Entries are comma separated as "index:path" with the path URI escaped; e.g.
                // "7:A%5CB" expands the node at path A\B and numbers its children from 7, as the
                // browser did.
                foreach (string entry in populateLog.Split(','))
                {
                    string[] parts = entry.Split(new char[] { ':' }, 2);
                    TreeGridNode node = FindNode(Uri.UnescapeDataString(parts[1]));
                    if (node != null)
                    {
                        node.Expand();
                        SetNodeIndexes(node, Int32.Parse(parts[0], CultureInfo.InvariantCulture));
                    }
                }
            }
            string expandState = postCollection[ExpandStateID];
            if (expandState != null)
            {
                loadingNodeState = true;
                foreach (TreeGridNode node in GetNodesInOrder())
                {
                    // Nodes beyond the posted string keep their state, and the flag stops events
                    // for these changes.
                    if (node.Index < expandState.Length)
                    {
                        node.Expanded = (expandState[node.Index] == 'e');
                    }
                }
                loadingNodeState = false;
            }
            // Returning false tells the page that no changed event is needed.
            return false;
        }

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            callbackArgument = eventArgument;
        }

        /// <summary>
        /// Populates the node that the browser expands. The argument is
        /// "index|lastIndex|parentIsLast|path"; the result is
        /// "nextIndex|relation JSON of the node's children|their rows".
        /// </summary>
        string ICallbackEventHandler.GetCallbackResult()
        {
            // The path is last and splitting stops at four parts, so a '|' inside it is kept.
            string[] parts = callbackArgument.Split(new char[] { '|' }, 4);
            // The value validated is the index followed by the path; ValidateEvent throws when
            // that pair was not registered for event validation.
            Page.ClientScript.ValidateEvent(UniqueID, parts[0] + parts[3]);
            TreeGridNode node = FindNode(parts[3]);
            if (node == null)
            {
                // An unknown path returns an empty result.
                return String.Empty;
            }
            node.Expand();
            int lastIndex = Int32.Parse(parts[1], CultureInfo.InvariantCulture);
            // The new nodes take indexes from the client's lastIndex on; e.g. lastIndex 10 and
            // three new descendants give nextIndex 13.
            int nextIndex = SetNodeIndexes(node, lastIndex);
            // One flag per level down to the node, one more below it, and room for the new nodes;
            // with depth 1 and the example above the array has 1 + 2 + 3 = 6 entries.
            bool[] isLast = new bool[node.Depth + 2 + nextIndex - lastIndex];
            for (int i = 0; i < parts[2].Length; i++)
            {
                // One character per ancestor level, 't' for last: "ft" gives isLast[0] false and
                // isLast[1] true.
                isLast[i] = (parts[2][i] == 't');
            }
            StringWriter rows = new StringWriter(CultureInfo.InvariantCulture);
            node.RenderChildNodes(new HtmlTextWriter(rows), node.Depth, isLast, IsEnabled, false);
            // e.g. "13|" followed by the children's relation JSON, a '|', then their rendered
            // rows.
            return nextIndex.ToString(CultureInfo.InvariantCulture) + "|" + node.GetNodesRelationJSON() + "|" + rows.ToString();
        }

        #endregion //Postback, post data and callback
    }
}
