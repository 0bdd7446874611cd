/*
 * Reads counts and result sets from census projects through MqCenCore and turns them into a Data
 * element of Item children for the dashboard. Every public method first maps its project name
 * through GetProjectName. It then attaches a session object to the active session, opens the
 * project, runs one query through an engine built on that open project, and closes the project in
 * a finally block before shaping the result. GetPercentage runs this open, query, close cycle once
 * for each of its two projects. GetCountGroupBy hands over to GetCountGroupByTop with no limit.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Data;

namespace MqDashBoard
{
    public class DashBoardDataProviderCensus : IDashBoardDataProvider
    {
        /// <summary>
        /// Returns Subset as a whole-number percentage of Total in Data/Item/Value. Each count is
        /// read from the first cell of the first table of a Count-style query.
        /// </summary>
        public XElement GetPercentage(string TotalProjectName, int TotalQueryID, string SubsetProjectName, int SubsetQueryID)
        {
            TotalProjectName = GetProjectName(TotalProjectName);
            SubsetProjectName = GetProjectName(SubsetProjectName);
            int[] iParams = { 0 };

            MqCenCore.MqCensusSessionCore SessionCore = new MqCenCore.MqCensusSessionCore();
            SessionCore.UseActiveSession();
            
            SessionCore.OpenProject(TotalProjectName);
            // The engine is built on the project opened just before, so it has to be created after
            // OpenProject.
            MqCenCore.MqQueryEngine QueryEngine = new MqCenCore.MqQueryEngine(SessionCore, SessionCore.CurrentProject);

            //Get Total
            int Total;
            // The project is closed in finally, so it is released even when the query throws,
            // before the subset project is opened. The first cell must hold a boxed Int32, or the
            // cast throws.
            try
            {
                Total = (int)QueryEngine.GetQueryDataSet(TotalQueryID, iParams, MqCenCore.QueryStyle.Count).Tables[0].Rows[0][0];
            }
            finally
            {
                SessionCore.CloseProject();
            }

            //Get Subset
            SessionCore.OpenProject(SubsetProjectName);
            // A new engine is needed because the previous one was built on the total project's
            // CurrentProject, which has just been closed.
            QueryEngine = new MqCenCore.MqQueryEngine(SessionCore, SessionCore.CurrentProject);
            int Subset;
            try
            {
                Subset = (int)QueryEngine.GetQueryDataSet(SubsetQueryID, iParams, MqCenCore.QueryStyle.Count).Tables[0].Rows[0][0];
            }
            finally
            {
                SessionCore.CloseProject();
            }


            //Calculate the Percentage
            int Percentage = 0;
            // A zero total leaves the percentage at 0 instead of dividing by zero.
            if (Total != 0)
            {
                // Decimal division keeps the fraction until rounding: Subset 37 of Total 120 gives
                // 30.8333…, which rounds to 31. Math.Round on a decimal rounds halves to the even
                // value, so 12.5 becomes 12.
                decimal dPercentage = (decimal.Divide(Subset, Total) * 100);
                Percentage = (int) Math.Round(dPercentage);
            }

            //Add the percentage to the XML 
            XElement XMLData = new XElement("Data");
            XElement XMLItem = new XElement("Item", new XElement("Value", Percentage));
            XMLData.Add(XMLItem);

            return XMLData;
        }

        /// <summary>
        /// Groups a query's rows by the field GroupByFieldID. When TopRecordsLimit is not 0, it
        /// keeps only the largest groups by Value and can fold the rest into one Item whose Field
        /// is Other.
        /// </summary>
        public XElement GetCountGroupByTop(string ProjectName, int QueryID, int GroupByFieldID, int TopRecordsLimit, bool ShowOtherColumn)
        {
            ProjectName = GetProjectName(ProjectName);
            MqCenCore.MqCensusSessionCore SessionCore = new MqCenCore.MqCensusSessionCore();
            SessionCore.UseActiveSession();
            SessionCore.OpenProject(ProjectName);
            MqCenCore.MqQueryEngine QueryEngine = new MqCenCore.MqQueryEngine(SessionCore, SessionCore.CurrentProject);

            // The group-by field ID is the single parameter handed to the Group-style query.
            int[] iParams = { GroupByFieldID };
            
            DataSet QueryResults;
            try
            {
                QueryResults = QueryEngine.GetQueryDataSet(QueryID, iParams, MqCenCore.QueryStyle.Group);
            }
            finally
            {
                SessionCore.CloseProject();
            }

            XElement XMLList = DashBoardQueryHelper.GetXMLFromDataSet(QueryResults);

            //If a top was specified, filter the XML to only the selected amount
            if (TopRecordsLimit != 0)
            {
                // Filtering happens only when there are more items than the limit. Otherwise the
                // unsorted XML is returned as the data set produced it.
                int ResultCount = XMLList.Descendants("Item").Count();
                int OtherCount = 0;
                if (ResultCount > TopRecordsLimit)
                {
                    XElement NewData = new XElement("Data");
                    // Sorting needs every Item to have an integer Value, and rebuilding each kept
                    // Item needs a Field element, so the query must return two-column rows.
                    // Example: values 50, 40, 30, 20 and 10 with a limit of 3 keep 50, 40 and 30.
                    IOrderedEnumerable<XElement> ItemsOrdered = XMLList.Descendants("Item").OrderByDescending(item => (int)item.Element("Value"));
                    foreach (XElement Item in ItemsOrdered.Take(TopRecordsLimit))
                    {
                        XElement NewItem = new XElement("Item", new XElement("Value", (Int32)Item.Element("Value")),
                                                                new XElement("Field", Item.Element("Field").Value));
                        NewData.Add(NewItem);
                    }

                    if (ShowOtherColumn)
                    {
                        // The items past the limit are summed into the Other item; in the example,
                        // 20 + 10 gives Other = 30.
                        OtherCount = ItemsOrdered.Skip(TopRecordsLimit).Sum(n => (int)n.Element("Value"));
                        XElement OtherColumn = new XElement("Item", new XElement("Value", OtherCount),
                                                                    new XElement("Field", "Other"));
                        NewData.Add(OtherColumn);
                    }

                    return NewData;
                }
            }

            return XMLList;
        }

        public XElement GetCountGroupBy(string ProjectName, int QueryID, int GroupByFieldID)
        {
            ProjectName = GetProjectName(ProjectName);

            return GetCountGroupByTop(ProjectName, QueryID, GroupByFieldID, 0, false);
        }

        /// <summary>
        /// Returns the rows of a Normal-style query, turned into Item elements by
        /// DashBoardQueryHelper.
        /// </summary>
        public XElement GetData(string ProjectName, int QueryID)
        {
            ProjectName = GetProjectName(ProjectName);
            int[] iParams = { 0 };

            MqCenCore.MqCensusSessionCore SessionCore = new MqCenCore.MqCensusSessionCore();
            SessionCore.UseActiveSession();
            SessionCore.OpenProject(ProjectName);
            MqCenCore.MqQueryEngine QueryEngine = new MqCenCore.MqQueryEngine(SessionCore, SessionCore.CurrentProject);
            DataSet QueryResults;
            try
            {
                QueryResults = QueryEngine.GetQueryDataSet(QueryID, iParams, MqCenCore.QueryStyle.Normal);
            }
            finally
            {
                SessionCore.CloseProject();
            }

            return DashBoardQueryHelper.GetXMLFromDataSet(QueryResults);
        }
        
        /// <summary>
        /// Same cycle as GetData but with the Count query style; the Data element holds whatever
        /// rows that style returns.
        /// </summary>
        public XElement GetCount(string ProjectName, int QueryID)
        {
            ProjectName = GetProjectName(ProjectName);
            int[] iParams = { 0 };
            MqCenCore.MqCensusSessionCore SessionCore = new MqCenCore.MqCensusSessionCore();
            SessionCore.UseActiveSession();
            SessionCore.OpenProject(ProjectName);
            MqCenCore.MqQueryEngine QueryEngine = new MqCenCore.MqQueryEngine(SessionCore, SessionCore.CurrentProject);
            DataSet QueryResults;
            try
            {
                QueryResults = QueryEngine.GetQueryDataSet(QueryID, iParams, MqCenCore.QueryStyle.Count);
            }
            finally
            {
                SessionCore.CloseProject();
            }

            return DashBoardQueryHelper.GetXMLFromDataSet(QueryResults);
        }

        private string GetProjectName(string ProjectName)
        {
            // A name that starts with VIEWID in any letter case is a view reference. The rest of
            // the string is parsed as the view ID, so ViewID42 resolves to the project that
            // contains view 42. A non-numeric remainder makes Int32.Parse throw, and a null name
            // throws at ToUpper. Any other name is returned unchanged.
            if (ProjectName.ToUpper().StartsWith("VIEWID"))
            {
                MqCenCore.MqCensusSessionCore SessionCore = new MqCenCore.MqCensusSessionCore();
                SessionCore.UseActiveSession();
                int iViewID = Int32.Parse(ProjectName.Substring(6));
                MqCenCore.MqViewsManager objViewsManager = new MqCenCore.MqViewsManager(SessionCore);
                return objViewsManager.GetProjectNameContainingView(iViewID);
            }
            else
            {
                return ProjectName;
            }
        }
    }
}
