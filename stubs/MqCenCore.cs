// Stand-in for the host program's library (namespace MqCenCore), which this project can't have: only the
// members MqDashBoard calls, keeping their data in the SQLite tables of stubs/schema.sql through ODBC.
// It has no rights or licensing of its own: every view and widget in the tables is available.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Odbc;

namespace MqCenCore
{
    public enum QueryStyle { Normal, Count, Group }

    public class MqCensusSessionCore
    {
        public enum DatabaseStore { ffcSystemDB }

        private static readonly List<OdbcConnection> _openConnections = new List<OdbcConnection>();
        private string _connectionString;
        private string _userName;
        private OdbcConnection _connection;

        public MqProject CurrentProject { get; private set; }

        /// <summary>
        /// Binds to the active session, whose database and user come from the appSettings.
        /// </summary>
        public void UseActiveSession()
        {
            _connectionString = ConfigurationManager.AppSettings["MqCensusConnectionString"];
            _userName = ConfigurationManager.AppSettings["MqCensusUserName"];
        }

        public string GetUserName()
        {
            return _userName;
        }

        public OdbcConnection DataStore(DatabaseStore store)
        {
            if (_connection == null || _connection.State != ConnectionState.Open)
            {
                _connection = new OdbcConnection(_connectionString);
                _connection.Open();
                lock (_openConnections)
                {
                    _openConnections.Add(_connection);
                }
            }
            return _connection;
        }

        public void OpenProject(string projectName)
        {
            object projectID = Scalar("SELECT nID FROM Projects WHERE tName = ?", projectName);
            if (projectID == null)
            {
                throw new ArgumentException("Unknown project: " + projectName);
            }
            CurrentProject = new MqProject(this, Convert.ToInt32(projectID), projectName);
        }

        public void CloseProject()
        {
            CurrentProject = null;
        }

        public string GetBaseProjectName(int baseType)
        {
            return (string)Scalar("SELECT tName FROM Projects WHERE nBaseType = ?", baseType);
        }

        public void CloseAllConnections()
        {
            lock (_openConnections)
            {
                _openConnections.ForEach(c => c.Close());
                _openConnections.Clear();
            }
        }

        internal OdbcCommand Command(string sql, params object[] values)
        {
            return Command(DataStore(DatabaseStore.ffcSystemDB), sql, values);
        }

        internal static OdbcCommand Command(OdbcConnection connection, string sql, params object[] values)
        {
            OdbcCommand command = new OdbcCommand(sql, connection);
            foreach (object value in values)
            {
                command.Parameters.AddWithValue("p" + command.Parameters.Count, value);
            }
            return command;
        }

        internal object Scalar(string sql, params object[] values)
        {
            object result = Command(sql, values).ExecuteScalar();
            return result == DBNull.Value ? null : result;
        }

        internal DataSet Fill(string sql)
        {
            DataSet dataSet = new DataSet();
            new OdbcDataAdapter(Command(sql)).Fill(dataSet);
            return dataSet;
        }
    }

    public class MqProject
    {
        internal MqCensusSessionCore Session { get; }
        internal int ID { get; }
        public string Name { get; }

        internal MqProject(MqCensusSessionCore session, int id, string name)
        {
            Session = session;
            ID = id;
            Name = name;
        }

        public DataSet ExecuteQuery(string sql)
        {
            return Session.Fill(sql);
        }
    }

    public class MqQueryEngine
    {
        private readonly MqCensusSessionCore _session;
        private readonly MqProject _project;

        public MqQueryEngine(MqCensusSessionCore session, MqProject project)
        {
            _session = session;
            _project = project;
        }

        /// <summary>
        /// Runs the project's saved query: Normal gives its rows, Count its row count, Group the count of
        /// each value of the field whose ID is parameters[0].
        /// </summary>
        public DataSet GetQueryDataSet(int queryID, int[] parameters, QueryStyle style)
        {
            string sql = (string)_session.Scalar("SELECT tSQL FROM Queries WHERE nID = ? AND nProjectID = ?", queryID, _project.ID);
            if (sql == null)
            {
                throw new ArgumentException("Unknown query " + queryID + " in project " + _project.Name);
            }
            switch (style)
            {
                case QueryStyle.Count:
                    return _session.Fill("SELECT COUNT(*) FROM (" + sql + ")");
                case QueryStyle.Group:
                    string column = (string)_session.Scalar("SELECT tColumn FROM Fields WHERE nID = ?", parameters[0]);
                    if (column == null)
                    {
                        throw new ArgumentException("Unknown field " + parameters[0]);
                    }
                    column = "\"" + column.Replace("\"", "\"\"") + "\"";
                    return _session.Fill("SELECT " + column + ", COUNT(*) FROM (" + sql + ") GROUP BY " + column);
                default:
                    return _session.Fill(sql);
            }
        }
    }

    public class MqViewsManager
    {
        private readonly MqCensusSessionCore _session;

        public MqViewsManager(MqCensusSessionCore session)
        {
            _session = session;
        }

        public List<int> GetAvailableViewIDs()
        {
            List<int> viewIDs = new List<int>();
            foreach (DataRow row in _session.Fill("SELECT nID FROM Views ORDER BY nID").Tables[0].Rows)
            {
                viewIDs.Add(Convert.ToInt32(row[0]));
            }
            return viewIDs;
        }

        public string GetProjectNameContainingView(int viewID)
        {
            return (string)_session.Scalar("SELECT p.tName FROM Views v JOIN Projects p ON p.nID = v.nProjectID WHERE v.nID = ?", viewID);
        }

        public string GetViewURL(int viewID)
        {
            return (string)_session.Scalar("SELECT tURL FROM Views WHERE nID = ?", viewID);
        }
    }

    public class MqSecurityManager
    {
        public enum SecurityFeature { ffcFeatureWidgets }

        public MqSecurityManager(MqCensusSessionCore session)
        {
        }

        public string GetAvailableObjectsSQL(SecurityFeature feature)
        {
            return "SELECT nID, tTitle, nHeight, tPath, tLibraryImage, tDescription, bOptional, bTemplateWidget, tSubTitle, " +
                   "nQueryID, nSecondaryQueryID, nFieldID, nViewID FROM Widgets ORDER BY nID";
        }
    }

    public class MqUserOptions
    {
        private readonly MqCensusSessionCore _session;

        public MqUserOptions(MqCensusSessionCore session)
        {
            _session = session;
        }

        public void SaveSettingValue(int settingID, long userID, string value)
        {
            _session.Command("INSERT OR REPLACE INTO UserSettings (nSettingID, nUserID, tValue) VALUES (?, ?, ?)", settingID, userID, value).ExecuteNonQuery();
        }

        public string GetSettingValue(int settingID, long userID)
        {
            return (string)_session.Scalar("SELECT tValue FROM UserSettings WHERE nSettingID = ? AND nUserID = ?", settingID, userID) ?? "";
        }
    }

    public static class VNUser
    {
        public static long GetUserID(string userName, OdbcConnection store)
        {
            object userID = MqCensusSessionCore.Command(store, "SELECT nID FROM Users WHERE tName = ?", userName).ExecuteScalar();
            if (userID == null)
            {
                throw new ArgumentException("Unknown user: " + userName);
            }
            return Convert.ToInt64(userID);
        }
    }
}
