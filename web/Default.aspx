<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Xml.Linq" %>
<%@ Import Namespace="MqDashBoard" %>
<script runat="server">
    // The example dashboard: ?prefs=XML (default) or Census picks the preferences provider,
    // ?add=1,3 and ?remove=3 change the saved layout.
    protected void Page_Load(object sender, EventArgs e)
    {
        string prefs = Request.QueryString["prefs"];
        IDashBoardPreferences preferences = DashBoardFactory.CreateDashBoardPreferences(
            (DashBoardProvider)Enum.Parse(typeof(DashBoardProvider), prefs ?? "XML", true));

        if (Request.QueryString["add"] != null || Request.QueryString["remove"] != null)
        {
            DashBoardLayout layout = new DashBoardLayout(preferences.GetSettingsString());
            if (Request.QueryString["remove"] != null)
                layout.RemoveWidgets(Request.QueryString["remove"]);
            if (Request.QueryString["add"] != null)
                layout.AddWidgets(Request.QueryString["add"], preferences.GetAvailableWidgets());
            preferences.SetSettingsString(layout.GetSettingsString());
            Response.Redirect("Default.aspx" + (prefs == null ? "" : "?prefs=" + prefs));
        }

        Available.DataSource = preferences.GetAvailableWidgets().Elements("UserWidget")
            .Select(w => w.Element("ID").Value + ": " + w.Element("Title").Value);
        Available.DataBind();

        foreach (XElement widget in preferences.GetInstalledWidgets().Elements("UserWidget").OrderBy(w => (int)w.Element("Position")))
        {
            WidgetUserControl control = (WidgetUserControl)LoadControl(widget.Element("Path").Value);
            control.WidgetID = (string)widget.Element("ID");
            control.WidgetTitle = (string)widget.Element("Title");
            control.WidgetSubTitle = (string)widget.Element("SubTitle");
            control.WidgetQueryID = (string)widget.Element("QueryID");
            control.WidgetSecondaryQueryID = (string)widget.Element("SecondaryQueryID");
            control.WidgetFieldID = (string)widget.Element("FieldID");
            control.WidgetViewID = (string)widget.Element("ViewID");
            FindControl("Column" + widget.Element("Column").Value).Controls.Add(control);
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><title>MqDashBoard example</title></head>
<body>
    <h1>Dashboard</h1>
    <p>Available widgets:</p>
    <asp:BulletedList ID="Available" runat="server" />
    <div id="column1" style="float: left; width: 33%"><asp:PlaceHolder ID="Column1" runat="server" /></div>
    <div id="column2" style="float: left; width: 33%"><asp:PlaceHolder ID="Column2" runat="server" /></div>
    <div id="column3" style="float: left; width: 33%"><asp:PlaceHolder ID="Column3" runat="server" /></div>
</body>
</html>
