<%@ WebHandler Language="C#" Class="Data" %>
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web;
using System.Xml.Linq;
using MqDashBoard;

// Widget data: ?provider=Census or SQL, ?method= one of IDashBoardDataProvider's methods, and its
// arguments under the names of its parameters, e.g. ?method=GetCount&ProjectName=Sales&QueryID=2.
public class Data : IHttpHandler
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        var query = context.Request.QueryString;
        IDashBoardDataProvider provider = DashBoardFactory.CreateDashBoardDataProvider(
            (DashBoardProvider)Enum.Parse(typeof(DashBoardProvider), query["provider"] ?? "Census", true));
        MethodInfo method = typeof(IDashBoardDataProvider).GetMethod(query["method"] ?? "");
        if (method == null)
            throw new HttpException(400, "Unknown method: " + query["method"]);
        object[] arguments = method.GetParameters().Select(p => Convert.ChangeType(query[p.Name], p.ParameterType)).ToArray();
        try
        {
            XElement result = (XElement)method.Invoke(provider, arguments);
            context.Response.ContentType = "text/xml";
            context.Response.Write(result.ToString());
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            // No widget unloads here to close what the census provider opened.
            new MqCenCore.MqCensusSessionCore().CloseAllConnections();
        }
    }
}
