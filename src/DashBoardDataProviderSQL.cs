/*
 * Serves dashboard data from databases reached through OLE DB, guided by two XML files located
 * with the current request's MapPath. SQLProjectProviders.xml maps a project name to a connection
 * string and a provider type. CustomQueries.xml maps a query ID to one SQL text per provider type.
 * GetData looks up both, fills a DataSet and converts it with DashBoardQueryHelper. GetCount
 * reuses GetData, and the grouping and percentage calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Data;
using System.Data.OleDb;

using System.Data.SqlClient;


namespace MqDashBoard
{
    public class DashBoardDataProviderSQL : IDashBoardDataProvider
    {
        public XElement GetPercentage(string  TotalProjectName, int TotalQueryID, string SubsetProjectName, int SubsetQueryID)
        {
            throw new NotSupportedException();
        }
        public XElement GetCountGroupBy(string ProjectName, int QueryID, int GroupByFieldID)
        {
            throw new NotSupportedException();
        }

        public XElement GetCountGroupByTop(string ProjectName, int QueryID, int GroupByFieldID, int TopRecordsLimit, bool ShowOtherColumn)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// There is no separate count query: the count is whatever rows the custom SQL for QueryID
        /// returns.
        /// </summary>
        public XElement GetCount(string ProjectName, int QueryID)
        {
            return GetData(ProjectName, QueryID);
        }

        public XElement GetData(string ProjectName, int QueryID)
        {
            string ConnectionString = GetConnectionString(ProjectName);
            string SQLQuery = GetCustomQuerySQL(ProjectName, QueryID);
            DataSet dataSet = ExecuteQuery(ConnectionString, SQLQuery);
            return DashBoardQueryHelper.GetXMLFromDataSet(dataSet);
        }

        /// <summary>
        /// Finds the Query element whose ID text equals QueryID and returns the text of its child
        /// element named after the project's provider type. Returns null when no Query matches. A
        /// matching Query without that child throws when Value is read.
        /// </summary>
        private String GetCustomQuerySQL(String ProjectName, int QueryID)
        {
            string sQueryID = QueryID.ToString();
            string sProviderType = GetProviderType(ProjectName);
            XElement QueryList = XElement.Load(HttpContext.Current.Server.MapPath("CustomQueries.xml"));
            IEnumerable<string> QuerySql =
                from query in QueryList.Elements("Query")
                where query.Element("ID").Value == sQueryID
                select query.Element(sProviderType).Value;

            return QuerySql.FirstOrDefault();
        }

        /// <summary>
        /// Returns the ProviderType text of the first Project whose Name matches exactly,
        /// case-sensitive, or null when none does.
        /// </summary>
        private String GetProviderType(String ProjectName)
        {
            XElement ProjectProviders = XElement.Load(HttpContext.Current.Server.MapPath("SQLProjectProviders.xml"));
            IEnumerable<string> ProviderType =
                from query in ProjectProviders.Elements("Project")
                where query.Element("Name").Value == ProjectName
                select query.Element("ProviderType").Value;

            return ProviderType.FirstOrDefault();
        }

        /// <summary>
        /// Same lookup as GetProviderType, but reads the ConnectionString child.
        /// </summary>
        private string GetConnectionString(String ProjectName)
        {
            XElement ProjectProviders = XElement.Load(HttpContext.Current.Server.MapPath("SQLProjectProviders.xml"));
            IEnumerable<string> ConnectionString =
                from query in ProjectProviders.Elements("Project")
                where query.Element("Name").Value == ProjectName
                select query.Element("ConnectionString").Value;

            return ConnectionString.FirstOrDefault();
        }

        #region Database Methods

        /// <summary>
        /// Returns the first column of the first row. The connection is closed in finally even when
        /// the command throws.
        /// </summary>
        private object ExecuteScalar(string ConnectionString, string SQLQuery)
        {
            object objResponse;
            OleDbConnection SQLConnection = new OleDbConnection(ConnectionString);
            try
            {
                SQLConnection.Open();
                OleDbCommand Command = new OleDbCommand(SQLQuery, SQLConnection);
                objResponse = Command.ExecuteScalar();
            }
            finally
            {
                SQLConnection.Close();
            }
            return objResponse;
        }


        /// <summary>
        /// The connection is not opened here, because DataAdapter.Fill opens a closed connection
        /// itself and closes it again when done. Fill writes the result into the DataSet's first
        /// table, which DashBoardQueryHelper reads.
        /// </summary>
        private DataSet ExecuteQuery(string ConnectionString, string SQLQuery)
        {
            OleDbConnection SQLConnection = new OleDbConnection(ConnectionString);
            OleDbDataAdapter Adapter = new OleDbDataAdapter(SQLQuery, SQLConnection);

            DataSet DataSet = new DataSet();
            Adapter.Fill(DataSet);

            return DataSet;
        }

        #endregion
    }
}
