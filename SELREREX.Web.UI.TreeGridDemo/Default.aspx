<%@ Page Language="C#" AutoEventWireup="true" Inherits="SELREREX.Web.UI.TreeGridDemo.Default" %>
<%@ Register Assembly="SELREREX.Web.UI.WebControls" Namespace="SELREREX.Web.UI.WebControls" TagPrefix="sel" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>TreeGrid demo</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Label ID="LblHint" runat="server" />
                <sel:TreeGrid ID="TreeGrid" runat="server" ImageSet="XPFileExplorer" ShowLines="true"
                    OnSelectedNodeChanged="TreeGrid_SelectedNodeChanged"
                    OnRowCommand="TreeGrid_RowCommand" OnNodePopulate="TreeGrid_NodePopulate"
                    OnNodeDataBound="TreeGrid_NodeDataBound">
                    <NodeStyle Display="InlineBlock" />
                    <SelectedNodeStyle BackColor="#FFCC66" ForeColor="#333333" />
                    <Columns>
                        <asp:TemplateField HeaderText="C1">
                            <ItemTemplate><asp:Label ID="LblFirst" runat="server" Text='<%# Eval("C1") %>' /></ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField HeaderText="C2">
                            <ItemTemplate><asp:Label ID="LblSecond" runat="server" Text='<%# Eval("C2") %>' /></ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField HeaderText="C3">
                            <ItemTemplate><asp:Label ID="LblThird" runat="server" Text='<%# Eval("C3") %>' /></ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField HeaderText="C4">
                            <ItemTemplate><asp:Label ID="LblFourth" runat="server" Text='<%# Eval("C4") %>' /></ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField HeaderText="C5">
                            <ItemTemplate><asp:Label ID="LblFifth" runat="server" Text='<%# Eval("C5") %>' /></ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField HeaderText="C6">
                            <ItemTemplate><asp:Label ID="LblSixth" runat="server" Text='<%# Eval("C6") %>' /></ItemTemplate>
                            <EditItemTemplate><asp:TextBox ID="TxtSixth" runat="server" Text='<%# Bind("C6") %>' /></EditItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField HeaderText="">
                            <ItemTemplate>
                                <asp:LinkButton ID="LbtnEdit" runat="server" CommandName="Edit" Text="Edit" />
                                <asp:LinkButton ID="LbtnUpdate" runat="server" CommandName="Update" Text="Update" />
                                <asp:LinkButton ID="LbtnCancle" runat="server" CommandName="Cancel" Text="Cancel" />
                                <asp:LinkButton ID="LbtnRemove" runat="server" CommandName="Remove" Text="Remove" />
                            </ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </sel:TreeGrid>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
