<%@ Page Language="C#" Inherits="TemplateLibraryConnector.Selector" %>
<html>
<head><title>New from template</title></head>
<body>
<form runat="server">
    <asp:TreeView ID="TreeSourceDocLib" runat="server" />
</form>
</body>
</html>
