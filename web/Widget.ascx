<%@ Control Language="C#" Inherits="MqDashBoard.WidgetUserControl" %>
<div class="widget" id="widget<%: WidgetID %>">
    <h3><%: WidgetTitle %></h3>
    <p><%: WidgetSubTitle %></p>
    <small>Widget <%: WidgetID %>; query <%: WidgetQueryID %>, secondary query <%: WidgetSecondaryQueryID %>,
        field <%: WidgetFieldID %>, view <%: WidgetViewID %></small>
</div>
