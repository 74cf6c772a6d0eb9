/*
 * Represents one node of a TreeGrid hierarchy and renders it as a table row. Its settings (value,
 * expanded, selected, editing, images, tooltips, populate-on-demand, id) live in a lazily created
 * StateBag, and its children live in a TreeGridNodeCollection; the node saves, loads and tracks
 * both together through IStateManager. A node can be built and configured before it has an owner:
 * selection, editing and population requests made then are recorded in the *Desired fields, and
 * SetOwner replays them once the grid is attached and passes the owner down the subtree.
 * ValuePath, InternalValuePath and Depth are worked out from the parent chain and cached until
 * SetParent, SetPath or a Value change clears them. Render writes the row through
 * RenderNodePart1/RenderNodePart2 and then recurses through RenderChildNodes, with every level
 * sharing one isLast array. GetNodesRelationJSON gives client script the expanded/collapsed state
 * of the whole subtree.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Text;

namespace SELREREX.Web.UI.WebControls
{
    /// <summary>
    /// Not a control itself: IStateManager lets the owning collection persist it, and ICloneable
    /// lets it be copied; the attributes keep it off the designer toolbox and design surface.
    /// </summary>
    [
    DesignTimeVisible(false),
    ToolboxItem(false),
    ]
    public class TreeGridNode : IStateManager, ICloneable
    {
        /// <summary>
        /// Grid this node belongs to; null while the node is detached, and in that state the
        /// Selected, Editing and Expanded setters record a pending request instead of calling into
        /// the grid.
        /// </summary>
        private TreeGrid owner;
        /// <summary>
        /// Raw parent reference, which for top-level nodes is the grid's hidden root node (isRoot
        /// true); the public Parent property hides that root, GetParentInternal does not.
        /// </summary>
        private TreeGridNode parent;
        private TreeGridNodeCollection childNodes;
        /// <summary>
        /// True only for the hidden root made through the internal constructor; such a node reports
        /// Depth -1 and is never returned by Parent.
        /// </summary>
        private bool isRoot;
        /// <summary>
        /// Cached string of 't'/'f' flags, one per level from 0 to this node's depth, built on the
        /// first GetPopulateNodeAttribute call and never rebuilt afterwards.
        /// </summary>
        private string parentIsLast;
        /// <summary>
        /// Position number set through Index; it is the suffix for the client ids of the node cell,
        /// expand indicator and node image, and is sent to client script.
        /// </summary>
        private int index;
        /// <summary>
        /// Cached display path joined with the owner's PathSeparator; null means it must be
        /// recomputed on the next ValuePath read.
        /// </summary>
        private string valuePath;
        /// <summary>
        /// Cached path of escaped values joined by backslashes, used in postback arguments, client
        /// populate calls and event validation; null means recompute.
        /// </summary>
        private string internalValuePath;
        /// <summary>
        /// Cached depth where -2 means not yet computed; -1 is the value the hidden root reports.
        /// </summary>
        private int depth;
        /// <summary>
        /// Pending selection made while detached: 1 selects, -1 deselects, 0 means nothing pending;
        /// SetOwner applies it and resets it to 0.
        /// </summary>
        private int selectDesired;
        /// <summary>
        /// Pending editing request with the same 1 / -1 / 0 meaning as selectDesired, replayed by
        /// SetOwner.
        /// </summary>
        private int editingDesired;
        /// <summary>
        /// Set when population was requested while no owner existed, so SetOwner can run Populate
        /// later.
        /// </summary>
        private bool populateDesired;
        /// <summary>
        /// Created on first use by the ViewState property; while it is null, SaveViewState and
        /// TrackViewState skip it.
        /// </summary>
        private StateBag viewState;
        private object dataItem;
        /// <summary>
        /// Row holding this node's cells, assigned by SetRow; Render writes nothing for the node or
        /// its subtree while it is null.
        /// </summary>
        private TreeGridRow row;
        /// <summary>
        /// Toggle link built on the first GetToggleNodeAttributeValue call; later calls return it
        /// unchanged whatever arguments they pass.
        /// </summary>
        private string toggleNodeAttributeValue;

        #region Constructor

        /// <summary>
        /// depth starts at -2 so Depth computes it lazily; 0 in selectDesired means no pending
        /// selection.
        /// </summary>
        public TreeGridNode()
        {
            depth = -2;
            selectDesired = 0;
        }

        /// <summary>
        /// A null value is not stored, so Value keeps returning an empty string and no path reset
        /// happens.
        /// </summary>
        public TreeGridNode(string value)
            : this()
        {
            if (value != null)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Creates a node already attached to a grid; isRoot true makes the hidden root whose Depth
        /// is -1 and whose children are the top-level nodes.
        /// </summary>
        protected internal TreeGridNode(TreeGrid owner, bool isRoot)
            : this()
        {
            this.owner = owner;
            this.isRoot = isRoot;
        }

        #endregion //Constructor

        #region Properties

        /// <summary>
        /// Grid the node is attached to, or null for a detached node.
        /// </summary>
        internal TreeGrid Owner
        {
            get
            {
                return owner;
            }
        }

        /// <summary>
        /// Returns the raw parent unless it is the hidden root, so top-level nodes and detached
        /// nodes both report null.
        /// </summary>
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public TreeGridNode Parent
        {
            get
            {
                if ((parent != null) && !parent.isRoot)
                {
                    return parent;
                }
                return null;
            }
        }

        #endregion //Properties

        #region Tree Builders

        /// <summary>
        /// Called when node is added to TreeGrid
        /// </summary>
        /// <param name="owner"></param>
        internal void SetOwner(TreeGrid owner)
        {
            // The owner is assigned first so the Selected and Editing setters below reach
            // owner.SetSelectedNode / SetEditingNode instead of recording another desire. Example:
            // node.Selected = true while detached leaves selectDesired at 1; here it resets to 0
            // and Selected = true is replayed, now telling the grid.
            this.owner = owner;
            if (selectDesired == 1)
            {
                selectDesired = 0;
                Selected = true;
            }
            else if (selectDesired == -1)
            {
                selectDesired = 0;
                Selected = false;
            }
            // Editing requests are replayed the same way as selection, after selection.
            if (editingDesired == 1)
            {
                editingDesired = 0;
                Editing = true;
            }
            else if (editingDesired == -1)
            {
                editingDesired = 0;
                Editing = false;
            }
            // A populate request made before attachment runs now; Populate itself still skips
            // nodes already populated or already holding children.
            if (populateDesired)
            {
                populateDesired = false;
                Populate();
            }
            // Pushes the owner down the whole subtree so deferred requests of descendants are
            // replayed too; reading ChildNodes creates an empty collection on leaves.
            foreach (TreeGridNode child in ChildNodes)
            {
                child.SetOwner(this.owner);
            }
        }

        /// <summary>
        /// Called when node is added to TreeGridNodeCollection
        /// </summary>
        /// <param name="parent"></param>
        internal void SetParent(TreeGridNode parent)
        {
            // Passing null to SetPath clears both the cached internal path and the cached depth so
            // they are recomputed from the new parent; the cached display path is not touched
            // here.
            this.parent = parent;
            SetPath(null);
        }

        /// <summary>
        /// Unlike Parent, this also returns the hidden root node.
        /// </summary>
        internal TreeGridNode GetParentInternal()
        {
            return parent;
        }

        [
        Browsable(false),
        DefaultValue((string)null),
        MergableProperty(false),
        PersistenceMode(PersistenceMode.InnerDefaultProperty)
        ]
        public TreeGridNodeCollection ChildNodes
        {
            // Created on first access with this node as the collection's owner, so reading
            // ChildNodes never yields null.
            get
            {
                if (childNodes == null)
                {
                    childNodes = new TreeGridNodeCollection(this);
                }
                return childNodes;
            }
        }

        #endregion //Tree Builders

        #region Implementation Details

        /// <summary>
        /// Classifies the node for the default image: depth 0 with children gives Root; no children
        /// and not populate-on-demand gives Leaf; everything else gives Parent. Example: a depth-2
        /// node with PopulateOnDemand true and no children yet is Parent, a depth-0 node with no
        /// children is Leaf.
        /// </summary>
        private TreeGridNodeTypes GetTreeNodeType()
        {
            if ((Depth == 0) && (ChildNodes.Count > 0))
            {
                return TreeGridNodeTypes.Root;
            }
            if ((ChildNodes.Count <= 0) && !PopulateOnDemand)
            {
                return TreeGridNodeTypes.Leaf;
            }
            return TreeGridNodeTypes.Parent;
        }

        /// <summary>
        /// Position number used to build client element ids; it is not derived from the node's
        /// place in its collection by this class.
        /// </summary>
        internal int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        #endregion //Implementation Details

        #region Public Properties & Methods

        #region Data Properties

        [
        DefaultValue(""),
        Localizable(true),
        Description("TreeGridNode_Value")
        ]
        public string Value
        {
            // Kept in view state so it survives the round trip; an unset value reads as an empty
            // string.
            get
            {
                string value = (string)ViewState["Value"];
                if (value == null)
                {
                    return String.Empty;
                }
                return value;
            }
            set
            {
                // Changing the value invalidates the cached display paths of this node and its
                // descendants.
                ViewState["Value"] = value;
                ResetValuePathRecursive();
            }
        }
        #endregion //Data Properties

        #region Navigation Properties

        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public string ValuePath
        {
            // Computes the display path once and caches it, choosing between three cases: under a
            // parent, detached with an owner, or fully detached.
            get
            {
                if (valuePath == null)
                {
                    
                    // Under a parent the path is the parent's path plus PathSeparator plus Value,
                    // except directly under the hidden root (depth -1, empty path) where it is
                    // just Value. Example: parent path "A", separator '/', Value "B" gives "A/B";
                    // a top-level "A" gives "A".
                    if (parent != null)
                    {
                        string p = parent.ValuePath;
                        if ((p.Length == 0) && (parent.Depth == -1))
                        {
                            valuePath = Value;
                        }
                        else
                        {
                            valuePath = p + Owner.PathSeparator + Value;
                        }
                    }
                    else if (Owner != null)
                    {
                        // With no parent, InternalValuePath is non-empty only when SetPath stored
                        // one, so this branch yields a path only for such nodes; the empty result
                        // is returned without caching.
                        if (String.IsNullOrEmpty(InternalValuePath))
                        {
                            return string.Empty;
                        }

                        // Splits the internal path on backslashes, reverses TreeGrid.Escape on
                        // each segment and rejoins with the owner's separator. Example: "a\b" with
                        // separator '/' becomes "a/b".
                        string[] values = InternalValuePath.Split(new char[] { '\\' });
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = TreeGrid.UnEscape(values[i]);
                        }

                        valuePath = String.Join(Owner.PathSeparator.ToString(), values);
                    }
                    else
                    {
                        // A node with neither parent nor owner gets an empty path that is not
                        // cached, so attaching it later produces a real path.
                        return string.Empty;
                    }                    
                }
                return valuePath;
            }
        }

        /// <summary>
        /// Builds the backslash path from escaped values by walking up the parent chain until the
        /// hidden root, caching the result.
        /// </summary>
        internal string InternalValuePath
        {
            get
            {
                if (internalValuePath == null)
                {
                    // A parentless node returns an empty path without caching unless SetPath
                    // already stored one.
                    if (parent == null)
                    {
                        return String.Empty;
                    }
                    else
                    {
                        // Collected leaf-first and reversed at the end, so the first entry is this
                        // node's own escaped value.
                        System.Collections.Generic.List<string> parentPath = 
                            new System.Collections.Generic.List<string>();

                        parentPath.Add(TreeGrid.Escape(Value));

                        TreeGridNode node = parent;
                        // Stops early at the first ancestor with a cached internal path and uses
                        // that whole path as the prefix, so deep chains are not walked again.
                        // Example: parent cached as "a\b" and Value "c" gives list ["c", "a\b"],
                        // reversed and joined to "a\b\c".
                        while (node != null && !node.isRoot)
                        {
                            if(node.internalValuePath != null)
                            {
                                parentPath.Add(node.internalValuePath);
                                break;
                            }                            
                            
                            parentPath.Add(TreeGrid.Escape(node.Value));
                            node = node.parent;
                        }

                        // Reversing puts the top-level value first; with no cached ancestors, "c"
                        // under "b" under "a" gives "a\b\c".
                        parentPath.Reverse();
                        internalValuePath = String.Join(('\\').ToString(), parentPath.ToArray());
                    }
                }
                return internalValuePath;
            }
        }

        /// <summary>
        /// Clears cached display paths from this node downward; recursion stops at a node whose
        /// path is not cached, leaving descendants below it as they are.
        /// </summary>
        internal void ResetValuePathRecursive()
        {
            if (valuePath != null)
            {
                valuePath = null;
                // whack children as well
                foreach (TreeGridNode child in ChildNodes)
                {
                    child.ResetValuePathRecursive();                    
                }
            }
        }

        /// <summary>
        /// Stores an explicit internal path (or null to force recomputation) and always clears the
        /// cached depth, which for owner-only nodes is derived from that path.
        /// </summary>
        internal void SetPath(string newInternalValuePath)
        {
            internalValuePath = newInternalValuePath;
            depth = -2;
        }        

        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        ]
        public int Depth
        {
            // The hidden root always reports -1 without caching; a detached node with no visible
            // parent reports 0 without caching, so the value is recomputed after attachment.
            get
            {
                if (depth == -2)
                {
                    if (isRoot)
                    {
                        return -1;
                    }
                    else if (Parent != null)
                    {
                        // With a visible parent the depth is one more than the parent's, computed
                        // recursively and cached at each level.
                        depth = Parent.Depth + 1;
                    }
                    else if (owner != null)
                    {
                        // Top-level nodes (parent is the root, so Parent is null) count backslash
                        // segments minus one. Example: InternalValuePath "a" gives 0; "a\b\c"
                        // gives 2.
                        depth = InternalValuePath.Split(new char[] { '\\' }).Length - 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                return depth;
            }
        }

        [
        DefaultValue(typeof(Boolean?), ""),
        Description("TreeGridNode_Expanded"),
        ]
        public Boolean? Expanded
        {
            // Three states: null means never set and is treated as collapsed by rendering,
            // toggling and the relation JSON.
            get
            {
                object temp = ViewState["Expanded"];
                if (temp == null)
                {
                    return null;
                }
                return (Boolean?)temp;
            }
            set
            {
                // The previous value is read before storing the new one so side effects run only
                // on a real change, and never in design mode.
                Boolean? expanded = Expanded;
                ViewState["Expanded"] = value;
                if ((value != expanded) &&
                        ((owner == null) || !owner.DesignModeInternal))
                {
                    if (value != null)
                    {
                        if (value.Value)
                        {
                            // Expanding a populate-on-demand node asks for its children: detached
                            // nodes remember the request, attached nodes populate at once unless
                            // the grid is loading node state, so restoring saved state does not
                            // trigger population.
                            if (PopulateOnDemand)
                            {
                                if (owner == null)
                                {
                                    populateDesired = true;
                                }
                                else
                                {
                                    if (!owner.LoadingNodeState)
                                    {
                                        Populate();
                                    }
                                }
                            }
                            // The expanded event is raised on every change to true once attached,
                            // after any population has run.
                            if (owner != null)
                            {
                                owner.RaiseTreeNodeExpanded(this);
                            }
                        }
                        else
                        {
                            // A collapse is raised only when the node was expanded before and
                            // has children.
                            if (expanded != null && expanded.Value && ChildNodes.Count > 0
                                    && owner != null)
                            {
                                // Setting null changes the stored value but raises no event and
                                // populates nothing.
                                owner.RaiseTreeNodeCollapsed(this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collapses only this node; descendants keep their own Expanded values.
        /// </summary>
        public void Collapse()
        {
            Expanded = false;
        }

        /// <summary>
        /// Sets Expanded to false on this node and every descendant, firing a collapse event for
        /// each node that actually changes.
        /// </summary>
        public void CollapseAll()
        {
            SetExpandedRecursive(false);
        }

        /// <summary>
        /// Expands only this node, which may populate it on demand and raises the expanded event if
        /// the state changed.
        /// </summary>
        public void Expand()
        {
            Expanded = true;
        }

        /// <summary>
        /// Expands this node and every descendant; on-demand nodes are populated as they are
        /// reached, so their new children are visited too.
        /// </summary>
        public void ExpandAll()
        {
            SetExpandedRecursive(true);
        }

        /// <summary>
        /// Sets this node first, then recurses into the children; since expanding can populate
        /// ChildNodes, the children are read after the node's own Expanded is set.
        /// </summary>
        private void SetExpandedRecursive(bool value)
        {
            Expanded = value;
            if (ChildNodes.Count > 0)
            {
                foreach (TreeGridNode node in ChildNodes)
                {
                    node.SetExpandedRecursive(value);
                }
            }
        }

        /// <summary>
        /// A null state counts as collapsed, so the first toggle expands. Example: null becomes
        /// true, true becomes false, false becomes true.
        /// </summary>
        public void ToggleExpandState()
        {
            Boolean? expanded = Expanded;
            Expanded = (expanded == null || !expanded.Value);
        }

        /// <summary>
        /// Same as setting Selected to true, including notifying the owner.
        /// </summary>
        public void Select()
        {
            Selected = true;
        }

        [
        DefaultValue(false),
        Description("TreeGridNode_Selected")
        ]
        public bool Selected
        {
            // An unset flag reads as false.
            get
            {
                object temp = ViewState["Selected"];
                if (temp == null)
                {
                    return false;
                }
                return (bool)temp;
            }
            set
            {
                // The flag is stored before the owner is told. Deselecting clears the grid's
                // selected node only if it is this node, so deselecting some other node leaves the
                // current selection alone.
                SetSelected(value);
                if (owner != null)
                {
                    if (value)
                    {
                        owner.SetSelectedNode(this);
                    }
                    else
                    {
                        if (this == owner.SelectedNode)
                        {
                            owner.SetSelectedNode(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the flag without calling back into the owner; when detached it also records the
        /// request for SetOwner to replay.
        /// </summary>
        internal void SetSelected(bool value)
        {
            ViewState["Selected"] = value;
            if (owner == null)
            {
                selectDesired = (value) ? 1 : -1;
            }
        }

        [
        Description("TreeGridNode_SelectAction"),
        DefaultValue(TreeGridNodeSelectAction.Select)
        ]
        public TreeGridNodeSelectAction SelectAction
        {
            // Defaults to Select when unset; rendering uses it to choose between a toggle/populate
            // link, a select postback, or no link.
            get
            {
                object temp = ViewState["SelectAction"];
                if (temp == null)
                {
                    return TreeGridNodeSelectAction.Select;
                }
                return (TreeGridNodeSelectAction)temp;
            }
            set
            {
                ViewState["SelectAction"] = value;
            }
        }

        /// <summary>
        /// Same as setting Editing to true, including notifying the owner.
        /// </summary>
        public void Edit()
        {
            Editing = true;
        }

        [
        DefaultValue(false),
        Description("TreeGridNode_Editing")
        ]
        public bool Editing
        {
            get
            {
                object temp = ViewState["Editing"];
                if (temp == null)
                {
                    return false;
                }
                return (bool)temp;
            }
            set
            {
                // Mirrors Selected: store first, then tell the grid; clearing only resets the
                // grid's editing node when it is this node.
                SetEditing(value);
                if (owner != null)
                {
                    if (value)
                    {
                        owner.SetEditingNode(this);
                    }
                    else
                    {
                        if (this == owner.EditingNode)
                        {
                            owner.SetEditingNode(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the editing flag without calling the owner; detached nodes also record the
        /// request for SetOwner.
        /// </summary>
        internal void SetEditing(bool value)
        {
            ViewState["Editing"] = value;
            if (owner == null)
            {
                editingDesired = (value) ? 1 : -1;
            }
        }

        [
        Description("TreeGridNode_PopulateOnDemand"),
        DefaultValue(false),
        ]
        public bool PopulateOnDemand
        {
            get
            {
                object temp = ViewState["PopulateOnDemand"];
                if (temp == null)
                {
                    return false;
                }
                return (bool)temp;
            }
            // Turning populate-on-demand on resets an expanded node to the unset state through the
            // Expanded setter; since the new value is null, no event fires and no population
            // starts.
            set
            {
                ViewState["PopulateOnDemand"] = value;
                if (value)
                {
                    if (Expanded != null && Expanded.Value)
                    {
                        Expanded = null;
                    }
                }
            }
        }

        /// <summary>
        /// Kept in view state with the other settings; Populate checks it but never sets it itself.
        /// </summary>
        internal bool Populated
        {
            get
            {
                object temp = ViewState["Populated"];
                if (temp == null)
                {
                    return false;
                }
                return (bool)temp;
            }
            set
            {
                ViewState["Populated"] = value;
            }
        }

        /// <summary>
        /// Runs only for nodes not marked Populated and with no children; attached nodes hand the
        /// work to owner.PopulateNode, detached nodes defer it to SetOwner.
        /// </summary>
        private void Populate()
        {
            if (!Populated && (ChildNodes.Count == 0))
            {
                if (owner != null)
                {
                    owner.PopulateNode(this);
                }
                else
                {
                    populateDesired = true;
                }
            }
        }

        /// <summary>
        /// Written as the alt text of the node image; empty when unset.
        /// </summary>
        [
        Description("TreeGridNode_ImageToolTip"),
        DefaultValue(""),
        Localizable(true),
        ]
        public string ImageToolTip
        {
            get
            {
                string imageToolTip = (string)ViewState["ImageToolTip"];
                if (imageToolTip == null)
                {
                    return String.Empty;
                }
                return imageToolTip;
            }
            set
            {
                ViewState["ImageToolTip"] = value;
            }
        }

        /// <summary>
        /// Overrides level and default images when non-empty and is passed through the owner's
        /// ResolveClientUrl before rendering.
        /// </summary>
        [
        UrlProperty(),
        Description("TreeGridNode_ImageUrl"),
        DefaultValue(""),
        Editor("System.Web.UI.Design.ImageUrlEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))
        ]
        public string ImageUrl
        {
            get
            {
                string imageUrl = (string)ViewState["ImageUrl"];
                if (imageUrl == null)
                {
                    return String.Empty;
                }
                return imageUrl;
            }
            set
            {
                ViewState["ImageUrl"] = value;
            }
        }

        /// <summary>
        /// Written as the title attribute of the node's div when non-empty.
        /// </summary>
        [
        DefaultValue(""),
        Description("TreeGridNode_ToolTip"),
        Localizable(true)
        ]
        public string ToolTip
        {
            get
            {
                string toolTip = (string)ViewState["ToolTip"];
                if (toolTip == null)
                {
                    return String.Empty;
                }
                return toolTip;
            }
            set
            {
                ViewState["ToolTip"] = value;
            }
        }

        #endregion //Navigation Properties

        #region Members needed for Clone

        /// <summary>
        /// Explicit interface member forwarding to the overridable Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Makes a new detached node copying only the listed settings; children, DataItem, row,
        /// owner and parent are not copied. Because the copy is detached, copying Selected or
        /// Editing records a pending request, and because Expanded is copied before
        /// PopulateOnDemand, an expanded on-demand node's copy ends with Expanded null.
        /// </summary>
        protected virtual object Clone()
        {
            TreeGridNode c = new TreeGridNode();
            c.Expanded = Expanded;
            c.ImageUrl = ImageUrl;
            c.ImageToolTip = ImageToolTip;
            c.PopulateOnDemand = PopulateOnDemand;
            c.SelectAction = SelectAction;
            c.Selected = Selected;
            c.Editing = Editing;
            c.ToolTip = ToolTip;
            c.Value = Value;
            return c;
        }

        #endregion //Members needed for Clone

        #region Members needed for IStateManager

        protected void LoadViewState(object state)
        {
            // Expects the two-slot array written by SaveViewState: slot 0 for the node's own bag,
            // slot 1 for the child collection; a null state or null slot leaves that part
            // unchanged.
            object[] s = (object[])state;

            if (s != null)
            {
                if (s[0] != null)
                {
                    ((IStateManager)ViewState).LoadViewState(s[0]);
                }
                // Loading child state goes through ChildNodes, which creates the collection if it
                // does not exist yet.
                if (s[1] != null)
                {
                    ((IStateManager)ChildNodes).LoadViewState(s[1]);
                }
            }
        }

        protected object SaveViewState()
        {
            // Same two-slot layout LoadViewState reads; only parts that already exist are saved.
            object[] state = new object[2];

            if (viewState != null)
            {
                state[0] = ((IStateManager)viewState).SaveViewState();
            }

            if (childNodes != null)
            {
                state[1] = ((IStateManager)childNodes).SaveViewState();
            }            

            // Returns null when neither part has anything to save, letting the caller skip this
            // node.
            if ((state[0] == null) && (state[1] == null))
            {
                return null;
            }
            return state;
        }

        /// <summary>
        /// Remembered so a StateBag created later starts tracking straight away in the ViewState
        /// getter.
        /// </summary>
        private bool isTrackingViewState = false;

        /// <summary>
        /// Propagates tracking to the existing bag and child collection; parts created later pick
        /// up tracking from isTrackingViewState.
        /// </summary>
        protected void TrackViewState()
        {
            // No need to do an owner null check.
            isTrackingViewState = true;
            if (viewState != null)
            {
                ((IStateManager)viewState).TrackViewState();
            }
            if (childNodes != null)
            {
                ((IStateManager)childNodes).TrackViewState();
            }            
        }

        /// <summary>
        /// Reports whether TrackViewState has been called on this node.
        /// </summary>
        protected bool IsTrackingViewState
        {
            get
            {
                return isTrackingViewState;
            }
        }

        /// <summary>
        /// Explicit IStateManager members forward to the protected versions so subclasses can reach
        /// them.
        /// </summary>
        void IStateManager.LoadViewState(object state)
        {
            LoadViewState(state);
        }

        object IStateManager.SaveViewState()
        {
            return SaveViewState();
        }

        void IStateManager.TrackViewState()
        {
            TrackViewState();
        }

        bool IStateManager.IsTrackingViewState
        {
            get
            {
                return IsTrackingViewState;
            }
        }

        #endregion //Members needed for IStateManager

        #region ViewState
        /// <summary>
        /// Created on first use; if tracking already began, the new bag starts tracking at once so
        /// values set from now on are recorded as changed and saved.
        /// </summary>
        private StateBag ViewState
        {
            get
            {
                if (viewState == null)
                {
                    viewState = new StateBag();
                    if (isTrackingViewState)
                    {
                        ((IStateManager)viewState).TrackViewState();
                    }
                }
                return viewState;
            }
        }

        /// <summary>
        /// Marks every value in the bag as changed so all of them are saved, and does the same for
        /// the child collection when it has nodes.
        /// </summary>
        internal void SetDirty()
        {
            ViewState.SetDirty(true);
            if (this.ChildNodes.Count > 0)
            {
                this.ChildNodes.SetDirty();
            }
        }

        #endregion //ViewState

        #region DataBinding

        /// <summary>
        /// Plain field, not kept in view state, so it is lost across round trips.
        /// </summary>
        [
        Browsable(false),
        DefaultValue((string)null),
        ]
        public object DataItem
        {
            get
            {                
                return dataItem;
            }
            set
            {
                dataItem = value;
            }
        }

        /// <summary>
        /// Internal setter with the same effect as the public DataItem setter.
        /// </summary>
        internal void SetDataItem(object dataItem)
        {
            this.dataItem = dataItem;
        }

        /// <summary>
        /// Row built for this node; null until SetRow is called.
        /// </summary>
        internal TreeGridRow Row
        {
            get
            {
                return row;
            }
        }

        internal void SetRow(TreeGridRow row)
        {
            this.row = row;
        }

        /// <summary>
        /// Asks the owner to data-bind this node, optionally with its children; a detached node
        /// does nothing.
        /// </summary>
        public void RaiseNodeDataBind(bool includeChild)
        {
            if (owner != null)
                owner.NodeDataBindInternal(this, includeChild);
        }

        /// <summary>
        /// Publicly read-only; only SetDataBound changes it, and the value is sent to client script
        /// as 't' or 'f' in the populate link.
        /// </summary>
        public bool DataBound
        {
            get
            {
                object temp = ViewState["DataBound"];
                if (temp == null)
                {
                    return false;
                }
                return (bool)temp;
            }
        }

        internal void SetDataBound(bool dataBound)
        {
            ViewState["DataBound"] = dataBound;
        }

        #endregion //DataBinding

        #region Rendering

        /// <summary>
        /// Writes this node's table row, then its children's rows. ancestorIsCollapsed hides the
        /// row; isLast[d] tells whether the node at level d of the current chain is last among its
        /// siblings.
        /// </summary>
        internal void Render(HtmlTextWriter writer, int position, bool[] isLast,
                             bool enabled, bool ancestorIsCollapsed)
        {
            if (row == null)
                return;            

            writer.WriteLine();
            // The row style comes from the grid according to the row's type and state; its
            // attributes are queued before the tr begins so they land on it.
            TableItemStyle rowStyle = owner.GetRowStyle(row.RowType, row.RowState);
            if (rowStyle != null)
                rowStyle.AddAttributesToRender(writer);

            // A row under a collapsed ancestor is hidden with display:none; otherwise a node that
            // is not expanded (false or null) stays visible but turns the flag on for its
            // descendants. Example: collapsed A with child B and grandchild C renders A visible, B
            // and C hidden.
            if(ancestorIsCollapsed)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }
            else if(Expanded == null || !Expanded.Value)            
            {
                ancestorIsCollapsed = true;
            }

            // The row's ClientID and UniqueID identify the tr on the client.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, row.ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, row.UniqueID);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            // Cells and grid columns are matched by position; a cell whose column is hidden is
            // skipped entirely.
            for (int i = 0; i < row.Cells.Count; i++)
            {
                if (owner.Columns[i].Visible)
                {
                    if (i != 0)
                        writer.WriteLine();

                    owner.Columns[i].ItemStyle.AddAttributesToRender(writer);
                    // Only the node cell gets the id from CreateNodeTdId(index), the same id used
                    // by the select onclick script and the relation JSON.
                    if (i == owner.NodeCellPositionInternal)
                        writer.AddAttribute("id", owner.CreateNodeTdId(index));
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    // In the node cell the tree markup (indent, indicator, image, opening div)
                    // wraps the cell's controls inside a nobr element.
                    if (i == owner.NodeCellPositionInternal)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Nobr);
                        RenderNodePart1(writer, position, isLast, enabled);
                    }

                    foreach (Control childControl in row.Cells[i].Controls)
                        childControl.RenderControl(writer);

                    // Closes the div opened in RenderNodePart1 and then the nobr element.
                    if (i == owner.NodeCellPositionInternal)
                    {
                        RenderNodePart2(writer, position, isLast, enabled);
                        writer.RenderEndTag();
                    }

                    writer.RenderEndTag();
                }
            }
            writer.RenderEndTag();

            // Child rows are written after this row is closed, so they become sibling rows of the
            // same table rather than nested content.
            if (ChildNodes.Count > 0)
            {
                RenderChildNodes(writer, depth, isLast, enabled, ancestorIsCollapsed);
            }
        }

        /// <summary>
        /// Writes the tree part of the node cell in order: indentation, expand/collapse indicator,
        /// node image, and the opening div with pre-text.
        /// </summary>
        private void RenderNodePart1(HtmlTextWriter writer, int position, bool[] isLast,
                                     bool enabled)
        {
            string expandIndicatorId = owner.CreateNodeIndicatorId(Index);
            int currentDepth = Depth;
            bool nodeIsLast = false;
            if (currentDepth > -1)
            {
                // For depth -1 nodeIsLast stays false; otherwise it is read from the shared isLast
                // array that the parent set before rendering this node.
                nodeIsLast = isLast[currentDepth];
            }
            Boolean? expanded = Expanded;
            bool expandedNode = (expanded != null && expanded.Value);

            TreeGridNodeStyle nodeStyle = owner.GetStyle(this);
            // One indent block NodeIndent pixels wide per level above this node; with ShowLines, a
            // line image is drawn for each level whose ancestor is not last.
            if (currentDepth > 0)
            {
                //spaces between nodes                
                for (int i = 0; i < currentDepth; i++)
                {
                    // For Html32TextWriter the indent is a one-cell table; other writers get an
                    // inline-block span.
                    if (writer is Html32TextWriter)
                    {
                        writer.AddStyleAttribute(HtmlTextWriterStyle.Width, owner.NodeIndent.ToString(CultureInfo.InvariantCulture) + "px");
                        writer.RenderBeginTag(HtmlTextWriterTag.Table);
                        writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        if (owner.ShowLines && !isLast[i])
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Src, owner.GetImageUrl(6));
                            writer.AddAttribute(HtmlTextWriterAttribute.Alt, String.Empty);
                            writer.RenderBeginTag(HtmlTextWriterTag.Img);
                            writer.RenderEndTag();
                        }
                        writer.RenderEndTag();
                        writer.RenderEndTag();
                        writer.RenderEndTag();
                    }
                    else
                    {
                        writer.Write("<span style=\"display: inline-block;width:" + owner.NodeIndent.ToString(CultureInfo.InvariantCulture) + "px\">");
                        if (owner.ShowLines && !isLast[i])
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Src, owner.GetImageUrl(6));
                            writer.AddAttribute(HtmlTextWriterAttribute.Alt, String.Empty);
                            writer.AddAttribute(HtmlTextWriterAttribute.Style, "vertical-align:middle;display:inline-block;border:0px;");
                            writer.RenderBeginTag(HtmlTextWriterTag.Img);
                            writer.RenderEndTag();
                        }
                        writer.Write("</span>");
                    }
                }

            }

            // Counts as having children when populate-on-demand or actually holding nodes, but
            // only if the grid shows expand/collapse indicators.
            bool hasChildNodes = (PopulateOnDemand || (ChildNodes.Count > 0)) && owner.ShowExpandCollapse;

            // Line code passed to client script: when lines are shown, "-" for the last node at
            // depth 0 position 0, "l" for other last nodes, "r" for a non-last node at depth 0
            // position 0, "t" for other non-last nodes; without lines it stays " ".
            string lineType = " ";
            string expandIndicatorSrc = String.Empty;
            string expandIndicatorToolTip = String.Empty;
            // For last nodes the indicator image depends on whether the node has children, is
            // expanded, lines are shown, and is the first top-level node; expanded nodes get the
            // collapse tooltip, collapsed ones the expand tooltip, childless ones none.
            if (nodeIsLast)
            {
                if (hasChildNodes)
                {
                    if (expandedNode)
                    {
                        if (owner.ShowLines)
                        {
                            if (currentDepth == 0)
                            {
                                if (position == 0)
                                {
                                    lineType = "-"; // root-only
                                    expandIndicatorSrc = owner.GetImageUrl(18);
                                    expandIndicatorToolTip = owner.CollapseImageToolTip;
                                }
                                else
                                {
                                    lineType = "l"; // corner
                                    expandIndicatorSrc = owner.GetImageUrl(15);
                                    expandIndicatorToolTip = owner.CollapseImageToolTip;
                                }
                            }
                            else
                            {
                                lineType = "l"; // corner
                                expandIndicatorSrc = owner.GetImageUrl(15);
                                expandIndicatorToolTip = owner.CollapseImageToolTip;
                            }
                        }
                        else
                        {
                            expandIndicatorSrc = owner.GetImageUrl(5);
                            expandIndicatorToolTip = owner.CollapseImageToolTip;
                        }
                    }
                    else
                    {
                        // collapsed node
                        if (owner.ShowLines)
                        {
                            if (currentDepth == 0)
                            {
                                if (position == 0)
                                {
                                    lineType = "-"; // root-only
                                    expandIndicatorSrc = owner.GetImageUrl(17);
                                    expandIndicatorToolTip = owner.ExpandImageToolTip;
                                }
                                else
                                {
                                    lineType = "l"; // corner
                                    expandIndicatorSrc = owner.GetImageUrl(14);
                                    expandIndicatorToolTip = owner.ExpandImageToolTip;
                                }
                            }
                            else
                            {
                                lineType = "l"; // corner
                                expandIndicatorSrc = owner.GetImageUrl(14);
                                expandIndicatorToolTip = owner.ExpandImageToolTip;
                            }
                        }
                        else
                        {
                            expandIndicatorSrc = owner.GetImageUrl(4);
                            expandIndicatorToolTip = owner.ExpandImageToolTip;
                        }
                    }
                }
                else
                {
                    // childless node
                    if (owner.ShowLines)
                    {
                        if (currentDepth == 0)
                        {
                            if (position == 0)
                            {
                                lineType = "-"; // root-only
                                expandIndicatorSrc = owner.GetImageUrl(16);
                            }
                            else
                            {
                                lineType = "l"; // corner
                                expandIndicatorSrc = owner.GetImageUrl(13);
                            }
                        }
                        else
                        {
                            lineType = "l"; // corner
                            expandIndicatorSrc = owner.GetImageUrl(13);
                        }
                    }
                    else if (owner.ShowExpandCollapse)
                    {
                        // Without lines, a childless node still gets an indicator image when
                        // expand/collapse is shown, so rows line up with their siblings.
                        expandIndicatorSrc = owner.GetImageUrl(3);
                    }
                }
            }// nodeIsLast
            else
            {
                // node is not last -- T-lines
                if (hasChildNodes)
                {
                    // Non-last nodes follow the same decision tree as last nodes but use the "r"
                    // and "t" line codes and their own image set.
                    if (expandedNode)
                    {
                        if (owner.ShowLines)
                        {
                            if (currentDepth == 0)
                            {
                                if (position == 0)
                                {
                                    lineType = "r"; // root-only
                                    expandIndicatorSrc = owner.GetImageUrl(9);
                                    expandIndicatorToolTip = owner.CollapseImageToolTip;
                                }
                                else
                                {
                                    lineType = "t";
                                    expandIndicatorSrc = owner.GetImageUrl(12);
                                    expandIndicatorToolTip = owner.CollapseImageToolTip;
                                }
                            }
                            else
                            {
                                lineType = "t";
                                expandIndicatorSrc = owner.GetImageUrl(12);
                                expandIndicatorToolTip = owner.CollapseImageToolTip;
                            }
                        }
                        else
                        {
                            expandIndicatorSrc = owner.GetImageUrl(5);
                            expandIndicatorToolTip = owner.CollapseImageToolTip;
                        }
                    }
                    else
                    {
                        // collapsed node  
                        if (owner.ShowLines)
                        {
                            if (currentDepth == 0)
                            {
                                if (position == 0)
                                {
                                    lineType = "r"; // root-only
                                    expandIndicatorSrc = owner.GetImageUrl(8);
                                    expandIndicatorToolTip = owner.ExpandImageToolTip;
                                }
                                else
                                {
                                    lineType = "t";
                                    expandIndicatorSrc = owner.GetImageUrl(11);
                                    expandIndicatorToolTip = owner.ExpandImageToolTip;
                                }
                            }
                            else
                            {
                                lineType = "t";
                                expandIndicatorSrc = owner.GetImageUrl(11);
                                expandIndicatorToolTip = owner.ExpandImageToolTip;
                            }
                        }
                        else
                        {
                            expandIndicatorSrc = owner.GetImageUrl(4);
                            expandIndicatorToolTip = owner.ExpandImageToolTip;
                        }
                    }
                }
                else
                {
                    // childless node
                    if (owner.ShowLines)
                    {
                        if (currentDepth == 0)
                        {
                            if (position == 0)
                            {
                                lineType = "r"; // root-only
                                expandIndicatorSrc = owner.GetImageUrl(7);
                            }
                            else
                            {
                                lineType = "t";
                                expandIndicatorSrc = owner.GetImageUrl(10);
                            }
                        }
                        else
                        {
                            lineType = "t";
                            expandIndicatorSrc = owner.GetImageUrl(10);
                        }
                    }
                    else if (owner.ShowExpandCollapse)
                    {
                        // Same fallback as for last nodes: a childless node without lines gets an
                        // indicator only when expand/collapse is shown.
                        expandIndicatorSrc = owner.GetImageUrl(3);
                    }
                }
            }

            string nodeImageSrc = String.Empty;
            TreeGridNodeTypes nodeType = GetTreeNodeType();
            // The node's own ImageUrl wins; next comes a level image when LevelStyles has an entry
            // for this depth and the node style has an image; otherwise the default image for the
            // node type.
            if (ImageUrl.Length > 0)
            {
                nodeImageSrc = owner.ResolveClientUrl(ImageUrl);
            }
            else if ((currentDepth < owner.LevelStyles.Count) && 
                     (owner.LevelStyles[currentDepth] != null) &&
                     (nodeStyle.ImageUrl.Length > 0))
            {
                nodeImageSrc = owner.GetLevelImageUrl(currentDepth);
            }
            else
            {
                switch (nodeType)
                {
                    case TreeGridNodeTypes.Root:
                        nodeImageSrc = owner.GetImageUrl(0);
                        break;
                    case TreeGridNodeTypes.Parent:
                        nodeImageSrc = owner.GetImageUrl(1);
                        break;
                    // The combined Root | Parent case selects no image.
                    case (TreeGridNodeTypes.Root | TreeGridNodeTypes.Parent):
                        break;
                    case TreeGridNodeTypes.Leaf:
                        nodeImageSrc = owner.GetImageUrl(2);
                        break;
                }
            }

            // An id is created only when an image will be rendered; otherwise scripts receive an
            // empty image id.
            string nodeImageId = String.Empty;
            if (nodeImageSrc.Length > 0)
            {
                nodeImageId = owner.CreateNodeImageId(index);
            }

            if (expandIndicatorSrc.Length > 0)
            {
                // Nodes with children get a link on the indicator; the href depends on client
                // scripting, a custom expand/collapse handler, and populate-on-demand.
                if (hasChildNodes)
                {
                    if (owner.RenderClientScript && !owner.CustomExpandCollapseHandlerExists)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Id, expandIndicatorId);
                        if (PopulateOnDemand)
                        {
                            if (owner.PopulateNodesFromClient)
                            {
                                // Client-side population is allowed only on empty nodes; an
                                // on-demand node that already holds children makes rendering
                                // throw.
                                if (ChildNodes.Count != 0)
                                {
                                    throw new InvalidOperationException(
                                                "TreeGrid_PopulateOnlyEmptyNodes");
                                }
                                writer.AddAttribute(HtmlTextWriterAttribute.Href,
                                    GetPopulateNodeAttribute(writer
                                                             , expandIndicatorId, expandIndicatorId, nodeImageId,
                                                             lineType, currentDepth, isLast));
                            }
                            else
                            {
                                // Without a page no postback link can be made, so the href is the
                                // inert "javascript:0"; with a page the postback argument is "t"
                                // followed by the internal path.
                                string href = "javascript:0";
                                //if there is no page, we cannot create the postback, which is ok for pages that dont have owner
                                if (owner.Page != null)
                                {
                                    href = owner.GetPostBackClientHyperlink(owner,
                                                                                              "t" + 
                                                                                              InternalValuePath,
                                                                                              true);
                                }
                                writer.AddAttribute(HtmlTextWriterAttribute.Href, href);
                            }
                        }
                        else
                        {
                            // Ordinary nodes with client scripting toggle on the client through
                            // the cached TreeGrid_ToggleNode link.
                            writer.AddAttribute(HtmlTextWriterAttribute.Href,
                                                GetToggleNodeAttributeValue
                                                    (expandIndicatorId, expandIndicatorId, lineType));
                        }
                    }
                    else
                    {
                        // Without client scripting, or when a custom handler exists, the indicator
                        // posts back with "t" plus the internal path.
                        string href = "javascript:0";
                        //if there is no page, we cannot create the postback, which is ok for pages that dont have owner
                        if (owner.Page != null)
                        {
                            href = owner.GetPostBackClientHyperlink(owner,
                                                                                      "t" + InternalValuePath, true);
                        }
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, href);
                    }
                    // A disabled node gets the indicator image without an anchor around it.
                    if (enabled)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.A);
                    }
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, expandIndicatorSrc);
                    if (expandIndicatorToolTip.Length > 0)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Alt, expandIndicatorToolTip);
                    }
                    else 
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Alt, String.Empty);
                    }
                    writer.AddAttribute(HtmlTextWriterAttribute.Style, "vertical-align:middle;display:inline-block;border:0px;");
                    writer.RenderBeginTag(HtmlTextWriterTag.Img);
                    writer.RenderEndTag();
                    if (enabled)
                    {
                        writer.RenderEndTag();
                    }
                }// hasChildNodes
                else
                {
                    // Childless nodes get a plain indicator image with no link.
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, expandIndicatorSrc);
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, String.Empty);
                    writer.AddAttribute(HtmlTextWriterAttribute.Style, "vertical-align:middle;display:inline-block;border:0px;");
                    writer.RenderBeginTag(HtmlTextWriterTag.Img);
                    writer.RenderEndTag();
                }
            }
            // Attribute name/value pairs for the link around the node image; they are applied only
            // when a node image is rendered.
            ArrayList attribs = new ArrayList();
            // With client scripting, SelectAction Expand and no custom handler, clicking the image
            // populates or toggles like the indicator; childless nodes that are not on demand get
            // no href.
            if (owner.RenderClientScript && (SelectAction == TreeGridNodeSelectAction.Expand) && !owner.CustomExpandCollapseHandlerExists)
            {		
                if (PopulateOnDemand)
                {		
                    if (owner.PopulateNodesFromClient)
                    {
                        if (ChildNodes.Count != 0)
                        {
                            throw new InvalidOperationException(
                                   "TreeGrid_PopulateOnlyEmptyNodes");
                        }
                        // Same populate link as the indicator but with the node image as the
                        // clicked element.
                        attribs.Add(HtmlTextWriterAttribute.Href);
                        attribs.Add(
                            GetPopulateNodeAttribute(writer
                                                     , nodeImageId, expandIndicatorId, nodeImageId, lineType,
                                                     currentDepth, isLast));
                    }
                    else
                    {
                        attribs.Add(HtmlTextWriterAttribute.Href);
                        string href = "javascript:0";
                        //if there is no page, we cannot create the postback, which is ok for pages that dont have owner
                        if (owner.Page != null)
                        {
                            href = owner.GetPostBackClientHyperlink(owner,
                                                                                      "t" + 
                                                                                      InternalValuePath,
                                                                                      true);
                        }
                        attribs.Add(href);
                    }
                }
                else if (hasChildNodes)
                {
                    // The toggle link is cached per node, so whichever of the indicator or the
                    // image builds it first fixes its element id for both.
                    attribs.Add(HtmlTextWriterAttribute.Href);
                    attribs.Add(GetToggleNodeAttributeValue(nodeImageId, expandIndicatorId,
                                                            lineType));
                }
            }
            else if (SelectAction != TreeGridNodeSelectAction.None) // we dont wanna use javascript:0 when there are no actions
            {
                // Any other action except None posts back with "s" plus the internal path;
                // SelectAction None adds no href at all. Example: SelectAction Expand without
                // client scripting falls here and posts a select.
                attribs.Add(HtmlTextWriterAttribute.Href);
                if (owner.Page != null)
                {
                    string href = owner.GetPostBackClientHyperlink(owner, 
                                                                                     "s" + 
                                                                                     InternalValuePath,
                                                                                     true);
                    attribs.Add(href);
                    // With client scripting, an onclick call to TreeGrid_SelectNode with the node
                    // cell id is added next to the postback href.
                    if (owner.RenderClientScript)
                    {
                        attribs.Add("onclick");
                        attribs.Add("TreeGrid_SelectNode(" + owner.ClientDataObjectID + ", this,'" + owner.CreateNodeTdId(this.index) + "');");
                    }

                }
                else
                {
                    // Without a page the select link is the inert "javascript:0".
                    attribs.Add("javascript:0");
                }
            }

            // The queued link attributes and the image id are added first; they go onto the anchor
            // when one is opened, otherwise onto the img tag along with src.
            if (nodeImageSrc.Length > 0)
            {
                ApplyAttributeList(writer, attribs);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, nodeImageId);
                // The anchor is opened only for enabled nodes whose action is not None.
                if (enabled && SelectAction != TreeGridNodeSelectAction.None)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Src, nodeImageSrc);
                if (ImageToolTip.Length > 0)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, ImageToolTip);
                }
                else 
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, String.Empty);
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "vertical-align:middle;display:inline-block;border:0px;");
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
                if (enabled && SelectAction != TreeGridNodeSelectAction.None)
                {
                    writer.RenderEndTag();
                }
            }
            // The div is written attribute by attribute; the RenderPostText output and the closing
            // tag come from RenderNodePart2.
            writer.WriteBeginTag("div");
            CssStyleCollection cascadedStyles = null;
            // With a page that supports style sheets the node gets a CSS class from the owner;
            // otherwise the node style's attributes are written inline.
            if (owner.Page != null && owner.PageSupportsStyleSheets)
            {
                string cssClassName = owner.GetCssClassName(this);
                if (cssClassName.Trim().Length > 0)
                {
                    writer.WriteAttribute("class", cssClassName);
                }
            }
            else if (nodeStyle != null)
            {
                cascadedStyles = nodeStyle.GetStyleAttributes(owner);
            }
            // A style attribute is written only when there are inline styles or wrapping is turned
            // off.
            if ((cascadedStyles != null && cascadedStyles.Count > 0) || !owner.NodeWrap )
            {
                writer.Write(" style=\"");
                if (cascadedStyles != null)
                {
                    foreach (string attributeName in cascadedStyles.Keys)
                    {
                        writer.WriteStyleAttribute(attributeName, cascadedStyles[attributeName]);
                    }
                }
                if (!owner.NodeWrap )
                {
                    writer.WriteStyleAttribute("white-space", "nowrap");
                }
                writer.Write("\" ");
            }

            if (ToolTip.Length > 0)
            {
                writer.WriteAttribute("title", ToolTip, true);
            }
            // The grid's access key goes on the first enabled node rendered; the owner's
            // AccessKeyRendered flag stops any later node from repeating it.
            if (!owner.AccessKeyRendered && (owner.AccessKey.Length != 0) && enabled)
            {
                writer.WriteAttribute("accesskey", owner.AccessKey, true);
                owner.AccessKeyRendered = true;
            }

            writer.Write('>');
            // Subclass hook for markup inside the div before the cell's controls.
            RenderPreText(writer);
        }

        /// <summary>
        /// Finishes what RenderNodePart1 opened: post-text, then the div's closing tag.
        /// </summary>
        private void RenderNodePart2(HtmlTextWriter writer, int position, bool[] isLast,
                                     bool enabled)
        {
            RenderPostText(writer);
            writer.WriteEndTag("div");
        }

        /// <summary>
        /// Sets isLast[depth + 1] before each child renders, so the child reads whether it is last
        /// at its own level; deeper calls overwrite higher entries, and the array must be long
        /// enough for the deepest level plus one.
        /// </summary>
        internal void RenderChildNodes(HtmlTextWriter writer, int depth, bool[] isLast,
                                       bool enabled, bool ancestorIsCollapsed)
        {
            TreeGridNode childNode = null;
            for (int i = 0; i < ChildNodes.Count; i++)
            {
                childNode = ChildNodes[i] ;
                isLast[depth + 1] = ((i == (ChildNodes.Count - 1)));
                childNode.Render(writer, i, isLast, enabled, ancestorIsCollapsed);
            }
        }

        /// <summary>
        /// Subclass hook for markup inside the node's div after the cell's controls; empty by
        /// default.
        /// </summary>
        protected virtual void RenderPostText(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Subclass hook for markup inside the node's div before the cell's controls; empty by
        /// default.
        /// </summary>
        protected virtual void RenderPreText(HtmlTextWriter writer)
        {
        }
        #region Client Script Links

        /// <summary>
        /// Builds a javascript:TreeGrid_PopulateNode link carrying the client data object, index,
        /// element references, line code, quoted internal path, DataBound flag and parentIsLast,
        /// and registers the arguments for event validation.
        /// </summary>
        private string GetPopulateNodeAttribute(HtmlTextWriter writer, 
                                                string myId, string expandIndicatorId, string nodeImageId, 
                                                string lineType, int depth, bool[] isLast)
        {
            // Flags levels 0 to depth from isLast as 't' or 'f'. Example: depth 1 with isLast
            // [false, true] gives "ft".
            if (parentIsLast == null)
            {
                char[] parentIsLastChar = new char[depth + 1];
                for (int i = 0; i < depth + 1; i++)
                {
                    if (isLast[i])
                    {
                        parentIsLastChar[i] = 't';
                    }
                    else
                    {
                        parentIsLastChar[i] = 'f';
                    }
                }
                parentIsLast = new string(parentIsLastChar);
            }
            string href = string.Empty;
            // This local index string shadows the field and is also the prefix of the event
            // validation value.
            string index = Index.ToString(CultureInfo.InvariantCulture);

            string expandIndicator = "null";
            string nodeImage = "null";

            // A null id becomes the script literal null; when IsNotIE is true elements are looked
            // up with document.getElementById, otherwise the id itself is written as a script
            // expression.
            if (expandIndicatorId != null)
            {
                if (owner.IsNotIE)
                {
                    expandIndicator = "document.getElementById(\'" + expandIndicatorId + "')";
                }
                else
                {
                    expandIndicator = expandIndicatorId;
                }
            }
            if (nodeImageId != null)
            {
                if (owner.IsNotIE)
                {
                    nodeImage = "document.getElementById(\'" + nodeImageId + "')";
                }
                else
                {
                    nodeImage = nodeImageId;
                }
            }
            if (owner.IsNotIE)
            {
                href = string.Concat("javascript:TreeGrid_PopulateNode(",
                                     owner.ClientDataObjectID,
                                     ",",
                                     index, 
                                     ",document.getElementById('", myId, "'),", 
                                     expandIndicator, 
                                     ",", nodeImage, 
                                     ",",
                                     "\'", lineType, "\'",
                                     ",\'", Util.QuoteJScriptString(InternalValuePath, true), "\'",
                                     ",\'", (DataBound ? 't' : 'f'),"\'" ,
                                     ",\'", parentIsLast,"\'" ,
                                     ")");
                                     
            }
            else
            {
                href = string.Concat("javascript:TreeGrid_PopulateNode(",
                                     owner.ClientDataObjectID,
                                     ",",
                                     index, 
                                     ",",
                                     myId, 
                                     ",",
                                     expandIndicator,
                                     ",",
                                     nodeImage, 
                                     ",",
                                     "\'", lineType, "\'",
                                     ",\'", Util.QuoteJScriptString(InternalValuePath, true), "\'",
                                     ",\'", (DataBound ? 't' : 'f'),"\'" ,
                                     ",\'", parentIsLast,"\'" ,
                                     ")");
            }
            // Registers the index followed by the internal path under the grid's UniqueID, only
            // when there is a page.
            if (owner.Page != null)
            {
                owner.Page.ClientScript.RegisterForEventValidation(owner.UniqueID, index + InternalValuePath);
            }
            return href;
        }
        #endregion
        /// <summary>
        /// Builds the javascript:TreeGrid_ToggleNode link once and caches it; the last argument
        /// refers to the n member of a client object named from the owner's ClientID, the same key
        /// GetNodesRelationJSON writes at its top level.
        /// </summary>
        private string GetToggleNodeAttributeValue(string myId, string expandIndicatorId, string lineType)
        {
            if (toggleNodeAttributeValue == null)
            {
                string expandIndicator = "null";
                if (expandIndicatorId != null)
                {
                    if (owner.IsNotIE)
                    {
                        expandIndicator = "document.getElementById(\'" + expandIndicatorId + "')";
                    }
                    else
                    {
                        expandIndicator = expandIndicatorId;
                    }
                }

                if (owner.IsNotIE)
                {
                    toggleNodeAttributeValue = string.Concat("javascript:TreeGrid_ToggleNode(",
                        owner.ClientDataObjectID,
                        ",",
                        Index.ToString(CultureInfo.InvariantCulture), 
                        ",document.getElementById('", myId, "'),", 
                        expandIndicator, 
                        ",'", lineType, "',", 
                        owner.ClientID, "_NodesRelation.n)");

                }
                else
                {
                    toggleNodeAttributeValue = string.Concat("javascript:TreeGrid_ToggleNode(",
                        owner.ClientDataObjectID,
                        ",",
                        Index.ToString(CultureInfo.InvariantCulture), 
                        ",",
                        myId, 
                        ",",
                        expandIndicator, 
                        ",'", lineType, "',", 
                        owner.ClientID, "_NodesRelation.n)");
                }
            }
            return toggleNodeAttributeValue;
        }
        /// <summary>
        /// The list alternates names and values; names are either plain strings or
        /// HtmlTextWriterAttribute values, values are strings, and the count must be even.
        /// </summary>
        private void ApplyAttributeList(HtmlTextWriter writer, ArrayList list)
        {
            for (int i = 0; i < list.Count; i += 2)
            {
                object attrib = list[i];
                if (attrib is string)
                {
                    writer.AddAttribute((string)attrib, (string)(list[i + 1]));
                }
                else
                {
                    writer.AddAttribute((HtmlTextWriterAttribute)attrib, (string)(list[i + 1]));
                }
            }
        }

        /// <summary>
        /// Stable identifier of the node, read through IdPrivate.
        /// </summary>
        internal string Id
        {
            get
            {
                return IdPrivate;
            }
        }

        /// <summary>
        /// On the first read with no stored id, one is created by the owner and stored in view
        /// state, so the same id comes back after a round trip; this needs an owner on that first
        /// read.
        /// </summary>
        private string IdPrivate
        {
            get
            {
                object idObj = ViewState["Id"];
                if (idObj == null)
                {
                    idObj = owner.CreateNodeId();
                    ViewState["Id"] = idObj;
                }
                return (string)idObj;
            }
            set
            {
                ViewState["Id"] = value;
            }
        }

        #region Nodes Relation

        /// <summary>
        /// Only for attached nodes: a detached node throws NotSupportedException. The result is
        /// {"n":[...]} with one object per child node, separated by commas.
        /// </summary>
        internal string GetNodesRelationJSON()
        {
            if (owner == null)
                throw new NotSupportedException("不应对孤立节点调用此方法！");

            StringBuilder relationSb = new StringBuilder();

            relationSb.Append("{\"n\": [");    
            int itemCount = ChildNodes.Count;

            for(int cnti = 0; cnti < itemCount; cnti++)
            {
                ChildNodes[cnti].GetNodesRelationRecursive(relationSb);
                if (cnti != itemCount - 1)
                {
                    relationSb.Append(',');
                }
            }
            relationSb.Append("]}");

            return relationSb.ToString();
        }

        /// <summary>
        /// Writes one node: "i" its cell id, "e" its state, "pe" its visible parent's state, "c"
        /// its children. Unset states count as "c", and top-level nodes report "pe" as "e".
        /// Example: an expanded top-level node with one unset child gives e "e", pe "e", and the
        /// child gets e "c", pe "e", c [].
        /// </summary>
        private void GetNodesRelationRecursive(StringBuilder relationSb)
        {
            relationSb.AppendFormat("{{\"i\":\"{0}\", \"e\":\"{1}\", \"pe\":\"{2}\", \"c\":[",
                owner.CreateNodeTdId(index),
                Expanded == null ? "c" : Expanded.Value ? "e" : "c",
                Parent == null ? "e" : 
                    (Parent.Expanded == null ? "c" : Parent.Expanded.Value ? "e" : "c"));
            
            // Children are written recursively in collection order with commas between them, and
            // the object is closed after the child list.
            int itemCount = ChildNodes.Count;

            for (int cnti = 0; cnti < itemCount; cnti++)
            {
                ChildNodes[cnti].GetNodesRelationRecursive(relationSb);
                if (cnti != itemCount - 1)
                {
                    relationSb.Append(',');
                }
            }
            relationSb.Append("]}");
        }

        #endregion
        #endregion

        #endregion //Public Properties & Methods
    }

}
