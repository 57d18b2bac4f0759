<%@ Control Language="C#" AutoEventWireup="true" Inherits="QUALEFEN.Modules.SharePointFileExplorer.ViewFileExplorer" %>
<%@ Register TagPrefix="dnn" TagName="Label" Src="~/controls/LabelControl.ascx" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Panel ID="panelUserInformation" runat="server" Visible="false">
    <table>
        <tr>
            <td><dnn:Label ID="lblSharePointSite" runat="server" Text="SharePoint Site:" /></td>
            <td><asp:TextBox ID="tbSharePointSite" runat="server" ReadOnly="true" Columns="50" /></td>
        </tr>
        <tr>
            <td><dnn:Label ID="lblModuleUserName" runat="server" Text="User Name:" /></td>
            <td>
                <asp:TextBox ID="tbModuleUserName" runat="server" />
                <asp:RequiredFieldValidator ID="valModuleUserName" runat="server" ControlToValidate="tbModuleUserName" ErrorMessage="User name is required" Display="Dynamic" />
            </td>
        </tr>
        <tr>
            <td><dnn:Label ID="lblModulePassword" runat="server" Text="Password:" /></td>
            <td>
                <asp:TextBox ID="tbModulePassword" runat="server" TextMode="Password" />
                <asp:RequiredFieldValidator ID="valModulePassword" runat="server" ControlToValidate="tbModulePassword" ErrorMessage="Password is required" Display="Dynamic" />
            </td>
        </tr>
        <tr>
            <td><dnn:Label ID="lblRememberInfo" runat="server" Text="Remember Me:" /></td>
            <td><asp:CheckBox ID="chkBoxRememberInfo" runat="server" /></td>
        </tr>
    </table>
    <asp:LinkButton ID="btnShowDocumentLibraries" runat="server" Text="Show Document Libraries" OnClick="btnShowDocumentLibraries_OnClick" />
</asp:Panel>
<asp:Panel ID="panelFileExplorer" runat="server" Visible="false">
    Skin:
    <telerik:RadComboBox ID="comboboxSkins" runat="server" AutoPostBack="true" OnSelectedIndexChanged="comboboxSkins_OnSelectedIndexChanged">
        <Items>
            <telerik:RadComboBoxItem Text="Gray" />
            <telerik:RadComboBoxItem Text="Blue" />
            <telerik:RadComboBoxItem Text="DarkBlue" />
        </Items>
    </telerik:RadComboBox>
    <asp:LinkButton ID="btnLogout" runat="server" Text="Logout" CausesValidation="false" OnClick="btnLogout_OnClick" />
    <telerik:RadFileExplorer ID="fileExplorerSP" runat="server" />
</asp:Panel>
<asp:Panel ID="panelHintMessage" runat="server" Visible="false">
    <dnn:Label ID="lblHintMessageLog" runat="server" Text="Message:" />
    <asp:TextBox ID="tbHintMessage" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="4" Columns="60" />
</asp:Panel>
