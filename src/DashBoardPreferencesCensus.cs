using System;
using System.Data;
using System.Linq;

namespace MqDashBoard
{
    /// <summary>
    /// Census-backed preferences: the widget list comes from the census project, filtered by the
    /// user's security and visible views, and the layout is stored as a per-user setting.
    /// </summary>
    public class DashBoardPreferencesCensus : IDashBoardPreferences
    {
        /// <summary>
        /// Key of the user setting that holds the dashboard layout string; the read and the save
        /// both use this one key, so they must stay in step.
        /// </summary>
        private const int _DashBoardSettingsID = 115;

        private MqCenCore.MqCensusSessionCore _mqCensusSessionCore;

        public DashBoardPreferencesCensus()
        {
            _mqCensusSessionCore = new MqCenCore.MqCensusSessionCore();
            // Binds to the active session at construction; GetAvailableWidgetsDataSet binds again
            // on every call, because the user may have changed since then.
            _mqCensusSessionCore.UseActiveSession();
        }

        public System.Xml.Linq.XElement GetAvailableWidgets()
        {
            DataSet availableWidgetsDataSet = GetAvailableWidgetsDataSet();
            System.Xml.Linq.XElement root = new System.Xml.Linq.XElement("UserWidgets");
           
            // Every widget the user may see is emitted, whether or not it is placed on their
            // layout.
            foreach (DataRow dr in availableWidgetsDataSet.Tables[0].Rows)
            {
                System.Xml.Linq.XElement element = new System.Xml.Linq.XElement("UserWidget",
                                                    new System.Xml.Linq.XElement("ID", dr["nID"]),
                                                    new System.Xml.Linq.XElement("Title", dr["tTitle"]),
                                                    new System.Xml.Linq.XElement("Height", dr["nHeight"]),
                                                    new System.Xml.Linq.XElement("Path", dr["tPath"]),
                                                    new System.Xml.Linq.XElement("LibraryImage", dr["tLibraryImage"]),
                                                    new System.Xml.Linq.XElement("Description", dr["tDescription"]),
                                                    new System.Xml.Linq.XElement("Optional", dr["bOptional"]));

                root.Add(element);
            }
            return root;
        }

        private DataSet GetAvailableWidgetsDataSet()
        {
            // verify in case they changed user in another window, etc
            _mqCensusSessionCore.UseActiveSession();

            MqCenCore.MqSecurityManager eSec = new MqCenCore.MqSecurityManager(_mqCensusSessionCore);

            // make sure census is open
            _mqCensusSessionCore.OpenProject(_mqCensusSessionCore.GetBaseProjectName(8));

            // get all the ones the user has access to
            var SQL = eSec.GetAvailableObjectsSQL(MqCenCore.MqSecurityManager.SecurityFeature.ffcFeatureWidgets);
            // The query is built by the security manager, so this result only holds widgets the
            // user's rights allow.
            var widgetList = _mqCensusSessionCore.CurrentProject.ExecuteQuery(SQL);


            // get the available views
            MqCenCore.MqViewsManager mvm = new MqCenCore.MqViewsManager(_mqCensusSessionCore);
            // The caller adds to this list below, so it must be a mutable list.
            var viewIDs = mvm.GetAvailableViewIDs();

            // this is the default view, so itslef and it's children should be there always.
            viewIDs.Add(0);

            // filter the available widgets by the available view IDs
            string viewIDString = String.Join(", ", viewIDs.ToArray());

            // With view 0 always added, the list is never empty, so the IN clause stays valid; for
            // example, views 3 and 7 give "nViewID IN (3, 7, 0)".
            string filterString = string.Format("nViewID IN ({0})", viewIDString);

            DataView dv = new DataView(widgetList.Tables[0]);

            // The filter works only on rows that are already fetched, so widgets outside the
            // visible views are dropped here and not in the query.
            dv.RowFilter = filterString;

            MqUtilsNET.MqEventLog.LogInformation("Widget RowFilter view string - " + filterString, MqUtilsNET.MqEventLog.EventLogLevel.Debug);

            // this is just explicitly specifying that there's only one table in the set. 
            return new DataSet() { Tables = { dv.ToTable() } };
        }

        public System.Xml.Linq.XElement GetInstalledWidgets()
        {
            // This seems sloppy and redundant, as much of theis is also done in the client code (and maybe better, but i don't know).
            // need to get the avialable ones so I can suck out some more info. 
            // otherwise could just take the installed components list and do some queries on it myself and forego this
            // database hit, but this is safer and less error prone (from my end) since I don't have to parse files
            // to pull out and verify project names and views.
            DataSet availableWidgetsDataSet = GetAvailableWidgetsDataSet();
            // Builds the same UserWidget element as GetAvailableWidgets, with layout fields added.
            System.Xml.Linq.XElement root = new System.Xml.Linq.XElement("UserWidgets");


            // Parses the saved layout string; it holds widget IDs with their column and position.
            DashBoardLayout dashboard = new DashBoardLayout(GetSettingsString());

            // Output order follows the available-widgets query, not the saved positions. Saved
            // widgets that are no longer available are dropped silently.
            foreach (DataRow dr in availableWidgetsDataSet.Tables[0].Rows)
            {
                // pull out the widgetID from the row into an int.
                int iWidgetID = int.Parse(dr[0].ToString());

                // see if there's a matching entry in the installed widgets section.
                var installedWidget = dashboard.InstalledWidgets.FirstOrDefault(n => n.WidgetID == iWidgetID);

                // if it matched (wasn't empty), place it in the return set. 
                if (installedWidget != null)
                {
                    // A null secondary query ID is sent as 0, so the element always holds a
                    // number.
                    System.Xml.Linq.XElement element = new System.Xml.Linq.XElement("UserWidget",
                                                    new System.Xml.Linq.XElement("ID", dr["nID"]),
                                                    new System.Xml.Linq.XElement("Title", dr["tTitle"]),
                                                    new System.Xml.Linq.XElement("Height", dr["nHeight"]),
                                                    new System.Xml.Linq.XElement("Path", dr["tPath"]),
                                                    new System.Xml.Linq.XElement("LibraryImage", dr["tLibraryImage"]),
                                                    new System.Xml.Linq.XElement("Column", installedWidget.Column),
                                                    new System.Xml.Linq.XElement("Position", installedWidget.Position),
                                                    new System.Xml.Linq.XElement("TemplateWidget", dr["bTemplateWidget"]),
                                                    new System.Xml.Linq.XElement("SubTitle", dr["tSubTitle"]),
                                                    new System.Xml.Linq.XElement("QueryID", dr["nQueryID"]),
                                                    new System.Xml.Linq.XElement("SecondaryQueryID", dr["nSecondaryQueryID"] == DBNull.Value ? (object)0 : dr["nSecondaryQueryID"]),
                                                    new System.Xml.Linq.XElement("FieldID", dr["nFieldID"]),
                                                    new System.Xml.Linq.XElement("ViewID", dr["nViewID"]));
                    root.Add(element);
                }
            }
            return root;
        }

        private string GetProjectNameContainingView(string ViewID)
        {
            MqCenCore.MqViewsManager mvm = new MqCenCore.MqViewsManager(_mqCensusSessionCore);
            
            // A blank or zero view ID gives an empty string and does no lookup; a value that is
            // not numeric makes int.Parse throw.
            if (String.IsNullOrWhiteSpace(ViewID) == true)
            {
                return "";
            }
            // parse the ViewID
            int iViewID = int.Parse(ViewID);

            // if it's zero, return empty string since it pertained to some other project
            if (iViewID == 0)
            {
                return "";
            }

            // otherwise, get the project name. 
            return mvm.GetProjectNameContainingView(iViewID);
        }

        /// <summary>
        /// Follows the same blank/zero rule as GetProjectNameContainingView.
        /// </summary>
        private string GetViewURL(string ViewID)
        {
            MqCenCore.MqViewsManager mvm = new MqCenCore.MqViewsManager(_mqCensusSessionCore);
            if (String.IsNullOrWhiteSpace(ViewID) == true)
            {
                return "";
            }
            int iViewID = int.Parse(ViewID);

            if (iViewID == 0)
            {
                return "";
            }
            return mvm.GetViewURL(iViewID);
        }
        public void SetSettingsString(string DashSettingsString)
        {
            MqCenCore.MqUserOptions mgr = new MqCenCore.MqUserOptions(_mqCensusSessionCore);
            // The user ID is looked up in the system database by user name on each call, so it
            // follows the active session.
            long lUserID = MqCenCore.VNUser.GetUserID(_mqCensusSessionCore.GetUserName(), _mqCensusSessionCore.DataStore(MqCenCore.MqCensusSessionCore.DatabaseStore.ffcSystemDB));

            // Stored as given; the string is not validated or parsed here.
            mgr.SaveSettingValue(_DashBoardSettingsID, lUserID, DashSettingsString);
        }

        public string GetSettingsString()
        {
            MqCenCore.MqUserOptions mgr = new MqCenCore.MqUserOptions(_mqCensusSessionCore);
            long lUserID = MqCenCore.VNUser.GetUserID(_mqCensusSessionCore.GetUserName(), _mqCensusSessionCore.DataStore(MqCenCore.MqCensusSessionCore.DatabaseStore.ffcSystemDB));

            // Trimmed, because DashBoardLayout parses this string in GetInstalledWidgets.
            return mgr.GetSettingValue(_DashBoardSettingsID, lUserID).Trim();
        }
    }
}
