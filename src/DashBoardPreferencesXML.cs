/*
 * Keeps dashboard preferences for one browser. The widget catalogue comes from VAMWidgets.xml,
 * located through the current request, and the layout is kept as a settings string in a cookie.
 * GetInstalledWidgets joins the two: it reads the cookie, parses it into a DashBoardLayout, and
 * emits a UserWidget element for each catalogue row whose ID appears in the layout.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.IO;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;

namespace MqDashBoard
{
    public class DashBoardPreferencesXML: IDashBoardPreferences
    {
        /// <summary>
        /// Gets an XML element containing the available widgets
        /// </summary>
        /// <returns></returns>
        public XElement GetAvailableWidgets()
        {
            return XElement.Load(HttpContext.Current.Server.MapPath("VAMWidgets.xml"));
        }

        /// <summary>
        /// Converts an XELement to a datatable
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private DataTable XElementToDataTable(XElement element)
        {
            // ReadXml infers a schema from the XML, and the first inferred table holds the
            // repeated child elements, one row each.
            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader(element.ToString()));
            return ds.Tables[0];
        }

        /// <summary>
        /// Gets the widgets that are currently installed on the dashboard
        /// </summary>
        /// <returns></returns>
        public XElement GetInstalledWidgets()
        {
            DataTable AvailableWidgets = XElementToDataTable(GetAvailableWidgets());
            XElement UserWidgets = new XElement("UserWidgets");

            DashBoardLayout Layout = new DashBoardLayout(GetSettingsString());

            InstalledWidget InstalledWidget;
            XElement UserWidget;
            
            // Columns are read by position, so each catalogue entry's child elements must appear
            // in the order ID, Title, Height, Path, LibraryImage. Output follows catalogue order,
            // not layout order. A layout ID missing from the catalogue is dropped, and for a
            // duplicated ID the first layout entry supplies Column and Position.
            foreach (DataRow Row in AvailableWidgets.Rows)
            {
                int iWidgetID = Int32.Parse(Row[0].ToString());
                InstalledWidget = Layout.InstalledWidgets.FirstOrDefault(n => n.WidgetID == iWidgetID);
                if (InstalledWidget != null)
                {
                    UserWidget = new XElement("UserWidget",
                                              new XElement("ID", Row[0]), new XElement("Title", Row[1]),
                                               new XElement("Height", Row[2]), new XElement("Path", Row[3]),
                                               new XElement("LibraryImage", Row[4]), new XElement("Column", InstalledWidget.Column),
                                               new XElement("Position", InstalledWidget.Position));
                    UserWidgets.Add(UserWidget);
                }
            }
            return UserWidgets;
        }

        /// <summary>
        /// Save the settings string to a cookie
        /// </summary>
        /// <param name="SettingsString"></param>
        public void SetSettingsString(String SettingsString)
        {
            HttpCookie XMLSettingsCookie = new HttpCookie("MqDashBoardXMLSettingsString", SettingsString);
            // The cookie expires one year after the current server time.
            XMLSettingsCookie.Expires = DateTime.Now.AddYears(1);
            HttpContext.Current.Response.Cookies.Add(XMLSettingsCookie);
        }

        /// <summary>
        /// Gets the settings string from the cookie
        /// </summary>
        /// <returns></returns>
        public string GetSettingsString()
        {
            // A missing cookie gives an empty string, which parses into a layout with no widgets.
            if (HttpContext.Current.Request.Cookies["MqDashBoardXMLSettingsString"] == null)
                return "";
            else
                return HttpContext.Current.Request.Cookies["MqDashBoardXMLSettingsString"].Value;
        }

    }
}
