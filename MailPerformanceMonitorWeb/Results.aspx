<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Results.aspx.cs" Inherits="MailPerformanceMonitorWeb.Results" %>
<!DOCTYPE html>
<html>
<head>
    <title>Mail performance results</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ListView ID="lvMessages" runat="server" OnItemDataBound="LvMessagesDataBound" OnLayoutCreated="LvMessagesLayoutCreated">
            <LayoutTemplate>
                <table>
                    <tr>
                        <th><asp:Literal ID="litFromH" runat="server" /></th>
                        <th><asp:Literal ID="litToH" runat="server" /></th>
                        <th><asp:Literal ID="litSentH" runat="server" /></th>
                        <th><asp:Literal ID="litReceivedH" runat="server" /></th>
                        <th><asp:Literal ID="litDiffH" runat="server" /></th>
                    </tr>
                    <asp:PlaceHolder ID="itemPlaceholder" runat="server" />
                </table>
            </LayoutTemplate>
            <ItemTemplate>
                <tr>
                    <td><asp:Literal ID="litFrom" runat="server" /></td>
                    <td><asp:Literal ID="litTo" runat="server" /></td>
                    <td><asp:Literal ID="litSent" runat="server" /></td>
                    <td><asp:Literal ID="litReceived" runat="server" /></td>
                    <td><asp:Literal ID="litDiff" runat="server" /></td>
                </tr>
            </ItemTemplate>
        </asp:ListView>
    </form>
</body>
</html>
