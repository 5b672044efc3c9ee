<%@ Control Language="C#" AutoEventWireup="true" Inherits="DictionaryTranslate.Installer.DictionaryTranslateInstaller" %>
<asp:Panel ID="pnlInstall" runat="server">
    <p>Enter the translation service's App ID:</p>
    <asp:TextBox ID="txtAppIDKey" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtAppIDKey" ErrorMessage="Please enter an App ID" />
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
</asp:Panel>
<asp:Panel ID="pnlDone" runat="server" Visible="false">
    <p>Your App ID is saved.</p>
</asp:Panel>
