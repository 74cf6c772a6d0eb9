/*
 * Builds and drives a demo page for a tree-shaped grid: a static table of six-cell rows keyed by
 * node value supplies the data, Builder lays out a fixed tree of nodes on the first request, and
 * the page's handlers react to row commands and on-demand expansion. Data flows from Builder's
 * dictionary through GetNodeData into each node's DataItem, and a row is redrawn by
 * RaiseNodeDataBind after its data or edit state changes. The dictionary is static, so a row
 * fetched by a known key is the same object in every request, and an updated sixth cell stays
 * visible to later lookups.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Collections.Generic;
using SELREREX.Web.UI.WebControls;

namespace SELREREX.Web.UI.TreeGridDemo
{
    /// <summary>
    /// Row data for one tree node: six string cells, read and written through C1 to C6. Each
    /// constructor argument is stored as given, null included, so the empty-string defaults on the
    /// fields only hold for an instance that has not been constructed through this constructor.
    /// </summary>
    public class Foo
    {
        private string c1 = "";
        private string c2 = "";
        private string c3 = "";
        private string c4 = "";
        private string c5 = "";
        private string c6 = "";
        public Foo(string c1,string c2,string c3,string c4,string c5,string c6)
        {
            this.c1 = c1;
            this.c2 = c2;
            this.c3 = c3;
            this.c4 = c4;
            this.c5 = c5;
            this.c6 = c6;
        }
        public string C1
        {
            get { return c1; }
            set { c1 = value; }
        }
        public string C2
        {
            get { return c2; }
            set { c2 = value; }
        }
        public string C3
        {
            get { return c3; }
            set { c3 = value; }
        }
        public string C4
        {
            get { return c4; }
            set { c4 = value; }
        }
        public string C5
        {
            get { return c5; }
            set { c5 = value; }
        }
        public string C6
        {
            get { return c6; }
            set { c6 = value; }
        }
    }
    
    /// <summary>
    /// Code-behind for the demo page; the protected fields are the page's controls, and the
    /// handlers below act on the TreeGrid through its node and row objects.
    /// </summary>
    public class Default : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected ScriptManager ScriptManager1;
        protected UpdatePanel UpdatePanel1;
        protected Label LblHint;
        protected SELREREX.Web.UI.WebControls.TreeGrid TreeGrid;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The tree is built only on the first request; on postbacks the handlers work with the
            // nodes the grid already has, so edits, removals and populated children are not
            // overwritten by the initial layout.
            if(!Page.IsPostBack)
            {
                Builder.InitTreeGridManual(TreeGrid);
            }
        }
        protected void TreeGrid_SelectedNodeChanged(object sender, TreeGridNodeEventArgs e)
        {
        }
        /// <summary>
        /// Every command first writes a hint with the command name and current time; then at most
        /// one of the branches below matches, chosen by comparing e.CommandName.
        /// </summary>
        protected void TreeGrid_RowCommand(object sender, TreeGridRowCommandEventArgs e)
        {
            LblHint.Text = "我被点击了[Event Name:" + e.CommandName + "] " + System.DateTime.Now.ToString();

            if (e.CommandName == DataControlCommands.EditCommandName)
            {
                // Read before Edit() is called on the clicked row's node, so the node that was
                // being edited before this click is still known and can be rebound along with the
                // newly edited one.
                SELREREX.Web.UI.WebControls.TreeGridNode editingNode = TreeGrid.EditingNode;

                e.Row.Owner.Edit();

                if (editingNode != null)
                {
                    // Both nodes get their data refetched and rebound so their rows are redrawn
                    // after the edit state has moved from one to the other.
                    editingNode.DataItem = Builder.GetNodeData(editingNode.Value);
                    editingNode.RaiseNodeDataBind(false);
                }

                e.Row.Owner.DataItem = Builder.GetNodeData(e.Row.Owner.Value);
                e.Row.Owner.RaiseNodeDataBind(false);
            }
            
            if (e.CommandName == DataControlCommands.UpdateCommandName)
            {
                // Editing is cleared before the rebind below, so the row is rebound with its node
                // out of edit mode.
                e.Row.Owner.Editing = false;

                // The row must contain a TextBox with ID TxtSixth; its text becomes the sixth cell
                // of the node's data.
                String nv = ((TextBox)e.Row.FindControl("TxtSixth")).Text;

                // For a known key GetNodeData returns the dictionary's own Foo, so setting C6
                // changes the shared static entry and later lookups in any request see the new
                // value; for an unknown key it returns a fresh placeholder and the change lasts
                // only for this bind.
                e.Row.Owner.DataItem = Builder.GetNodeData(e.Row.Owner.Value);
                ((Foo)e.Row.Owner.DataItem).C6 = nv;
                e.Row.Owner.RaiseNodeDataBind(false);
            }

            if (e.CommandName == DataControlCommands.CancelCommandName)
            {
                // Cancel leaves edit mode and rebinds from the stored data, so whatever was typed
                // into the edit row is dropped.
                e.Row.Owner.Editing = false;
                e.Row.Owner.DataItem = Builder.GetNodeData(e.Row.Owner.Value);
                e.Row.Owner.RaiseNodeDataBind(false);
            }

            if(e.CommandName == "Remove")
            {
                // A top-level node has no Parent and lives directly in TreeGrid.Nodes, so it has
                // to be removed from that collection instead.
                if (e.Row.Owner.Parent != null)
                {
                    e.Row.Owner.Parent.ChildNodes.Remove(e.Row.Owner);
                }
                else
                {
                    TreeGrid.Nodes.Remove(e.Row.Owner);
                }
            }
        }

        /// <summary>
        /// Runs for a node marked PopulateOnDemand and adds two children to it. Neither value "-1"
        /// nor "new1"/"new2" is a dictionary key, so each child gets a placeholder row. Each child
        /// is itself marked PopulateOnDemand, so expanding it adds two more, at any depth, and
        /// every level reuses the values "new1" and "new2".
        /// </summary>
        protected void TreeGrid_NodePopulate(object sender, SELREREX.Web.UI.WebControls.TreeGridNodeEventArgs e)
        {
            SELREREX.Web.UI.WebControls.TreeGridNode node = new SELREREX.Web.UI.WebControls.TreeGridNode("new1");
            node.DataItem = Builder.GetNodeData("-1");
            // Here the child is added to its parent before PopulateOnDemand is set and before it
            // is bound.
            e.Node.ChildNodes.Add(node);
            node.PopulateOnDemand = true;
            node.RaiseNodeDataBind(false);

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("new2");
            node.DataItem = Builder.GetNodeData("-1");
            e.Node.ChildNodes.Add(node);
            node.PopulateOnDemand = true;
            node.RaiseNodeDataBind(false);
        }

        /// <summary>
        /// Shows the Update and Cancel link buttons only in edit state and hides them in normal
        /// state. RowState is compared for exact equality, so a combined state such as Edit
        /// together with Alternate matches neither branch and leaves the buttons as the template
        /// rendered them. Rows must contain LinkButtons with IDs LbtnUpdate and LbtnCancle.
        /// </summary>
        protected void TreeGrid_NodeDataBound(object sender, SELREREX.Web.UI.WebControls.TreeGridRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                if (e.Row.RowState == DataControlRowState.Edit)
                {
                    ((LinkButton)e.Row.FindControl("LbtnUpdate")).Visible = true;
                    ((LinkButton)e.Row.FindControl("LbtnCancle")).Visible = true;
                }

                if (e.Row.RowState == DataControlRowState.Normal)
                {
                    ((LinkButton)e.Row.FindControl("LbtnUpdate")).Visible = false;
                    ((LinkButton)e.Row.FindControl("LbtnCancle")).Visible = false;
                }
            }
        }
    }

    public class Builder
    {
        public Builder()
        {
        }
        /// <summary>
        /// Row data keyed by node value; static, so it is filled once per application domain and
        /// shared by every page request.
        /// </summary>
        private static Dictionary<string, Foo> nodeDataDic = null;
        /// <summary>
        /// Keys follow the tree position: value_ plus one digit per level, for example value_261 is
        /// the first child of value_26, the sixth child of root value_2. Dictionary.Add throws on a
        /// duplicate key, so a repeated key here makes the type initializer fail and Builder
        /// unusable. value_3 and value_4 have no children listed.
        /// </summary>
        static Builder()
        {
            Builder.nodeDataDic = new Dictionary<string, Foo>();
            Builder.nodeDataDic.Add("value_1", new Foo("11", "12", "13", "14", "15", "16"));


            Builder.nodeDataDic.Add("value_11", new Foo("1a1", "1a2", "1a3", "1a4", "1a5", "1a6"));
            Builder.nodeDataDic.Add("value_111", new Foo("1a甲1", "1a甲2", "1a甲3", "1a甲4", "1a甲5", "1a甲6"));
            Builder.nodeDataDic.Add("value_112", new Foo("1a乙1", "1a乙2", "1a乙3", "1a乙4", "1a乙5", "1a乙6"));
            Builder.nodeDataDic.Add("value_113", new Foo("1a丙1", "1a丙2", "1a丙3", "1a丙4", "1a丙5", "1a丙6"));
            Builder.nodeDataDic.Add("value_114", new Foo("1a丁1", "1a丁2", "1a丁3", "1a丁4", "1a丁5", "1a丁6"));
            Builder.nodeDataDic.Add("value_115", new Foo("1a戊1", "1a戊2", "1a戊3", "1a戊4", "1a戊5", "1a戊6"));
            Builder.nodeDataDic.Add("value_116", new Foo("1a己1", "1a己2", "1a己3", "1a己4", "1a己5", "1a己6"));


            Builder.nodeDataDic.Add("value_12", new Foo("1b1", "1b2", "1b3", "1b4", "1b5", "1b6"));
            Builder.nodeDataDic.Add("value_121", new Foo("1b甲1", "1b甲2", "1b甲3", "1b甲4", "1b甲5", "1b甲6"));
            Builder.nodeDataDic.Add("value_122", new Foo("1b乙1", "1b乙2", "1b乙3", "1b乙4", "1b乙5", "1b乙6"));


            Builder.nodeDataDic.Add("value_2", new Foo("21", "22", "23", "24", "25", "26"));

            Builder.nodeDataDic.Add("value_21", new Foo("2a1", "2a2", "2a3", "2a4", "2a5", "2a6"));
            Builder.nodeDataDic.Add("value_22", new Foo("2b1", "2b2", "2b3", "2b4", "2b5", "2b6"));
            Builder.nodeDataDic.Add("value_23", new Foo("2c1", "2c2", "2c3", "2c4", "2c5", "2c6"));
            Builder.nodeDataDic.Add("value_24", new Foo("2d1", "2d2", "2d3", "2d4", "2d5", "2d6"));
            Builder.nodeDataDic.Add("value_25", new Foo("2e1", "2e2", "2e3", "2e4", "2e5", "2e6"));
            Builder.nodeDataDic.Add("value_26", new Foo("2f1", "2f2", "2f3", "2f4", "2f5", "2f6"));
            Builder.nodeDataDic.Add("value_261", new Foo("2f甲1", "2f甲2", "2f甲3", "2f甲4", "2f甲5", "2f甲6"));
            Builder.nodeDataDic.Add("value_262", new Foo("2f乙1", "2f乙2", "2f乙3", "2f乙4", "2f乙5", "2f乙6"));
            Builder.nodeDataDic.Add("value_263", new Foo("2f丙1", "2f丙2", "2f丙3", "2f丙4", "2f丙5", "2f丙6"));
            
            Builder.nodeDataDic.Add("value_3", new Foo("31", "32", "33", "34", "35", "36"));




            Builder.nodeDataDic.Add("value_4", new Foo("41", "42", "43", "44", "45", "46"));
        }
        /// <summary>
        /// Lays out four roots and their fixed children, gives each node its row from GetNodeData,
        /// then binds the whole grid once at the end.
        /// </summary>
        public static void InitTreeGridManual(SELREREX.Web.UI.WebControls.TreeGrid tg)
        {
            SELREREX.Web.UI.WebControls.TreeGridNode node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_1");
            tg.Nodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.ToolTip = "tooltip";

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_11");
            // Parents are found by index, so the order of adds matters: ChildNodes[1] below is
            // value_12 only because value_11 was added first, and Nodes[1].ChildNodes[5] is
            // value_26 as the sixth child of value_2.
            tg.Nodes[0].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_111");
            tg.Nodes[0].ChildNodes[0].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            // Leaf nodes are marked PopulateOnDemand so that expanding them goes to
            // TreeGrid_NodePopulate; nodes that already have children here (value_1, value_11,
            // value_12, value_2, value_26) are not.
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_112");
            tg.Nodes[0].ChildNodes[0].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_113");
            tg.Nodes[0].ChildNodes[0].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_114");
            tg.Nodes[0].ChildNodes[0].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_115");
            tg.Nodes[0].ChildNodes[0].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_116");
            tg.Nodes[0].ChildNodes[0].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_12");
            tg.Nodes[0].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_121");
            tg.Nodes[0].ChildNodes[1].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_122");
            tg.Nodes[0].ChildNodes[1].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_2");
            tg.Nodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.ToolTip = "tooltip";

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_21");
            tg.Nodes[1].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_22");
            tg.Nodes[1].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_23");
            tg.Nodes[1].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_24");
            tg.Nodes[1].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_25");
            tg.Nodes[1].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_26");
            tg.Nodes[1].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_261");
            tg.Nodes[1].ChildNodes[5].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_262");
            tg.Nodes[1].ChildNodes[5].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_263");
            tg.Nodes[1].ChildNodes[5].ChildNodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.PopulateOnDemand = true;





            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_3");
            tg.Nodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.ToolTip = "tooltip";
            // value_3 and value_4 get no children here, so their only children are the ones
            // TreeGrid_NodePopulate adds.
            node.PopulateOnDemand = true;

            node = new SELREREX.Web.UI.WebControls.TreeGridNode("value_4");
            tg.Nodes.Add(node);
            node.DataItem = Builder.GetNodeData(node.Value);
            node.ToolTip = "tooltip";
            node.PopulateOnDemand = true;

            // Called after every node has been attached and given its DataItem, so the single bind
            // covers the whole tree.
            tg.ManualDataBind();
        }
        /// <summary>
        /// Returns the shared stored row for a known key, or a new placeholder row for any other
        /// value, such as "-1" or "new1"; each placeholder is a separate object, so changes made to
        /// it are not kept.
        /// </summary>
        public static Foo GetNodeData(string nodeValue)
        {
            if (nodeDataDic.ContainsKey(nodeValue)) return nodeDataDic[nodeValue]; else return new Foo("new", "n2", "n3", "n4", "n5", "n6");
        }
    }
}
