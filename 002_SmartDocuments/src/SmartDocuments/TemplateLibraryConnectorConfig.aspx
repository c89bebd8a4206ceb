<%@ Page Language="C#" Inherits="Lorrarex.SharePoint.SmartDocuments.TemplateLibraryConnectorConfig" %>
<html>
<head><title>Template Library Settings</title></head>
<body>
<form runat="server">
	<asp:Label ID="TestLabel" runat="server" />
	<asp:TextBox ID="TextError" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="4" Columns="80" />
	<h2>Enable templates in the New menu</h2>
	<asp:RadioButton ID="RadEnableTLCYes" runat="server" GroupName="EnableTLC" Text="Yes" />
	<asp:RadioButton ID="RadEnableTLCNo" runat="server" GroupName="EnableTLC" Text="No" />
	<h2>Description field</h2>
	<asp:TextBox ID="TextSourceDescField" runat="server" />
	<h2>Template library</h2>
	<asp:TreeView ID="TreeSourceDocLib" runat="server">
		<SelectedNodeStyle Font-Bold="true" />
	</asp:TreeView>
	<asp:Button ID="BtnSave" runat="server" Text="Save" OnClick="BtnSave_Click" />
</form>
</body>
</html>
