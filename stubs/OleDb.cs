// Stand-in for System.Data.OleDb, whose Mono build only throws: compiled into MqDashBoard itself when
// not on Windows (see src/MqDashBoard.csproj), it hands each call on to System.Data.Odbc, as MSDASQL
// bridges OLE DB to ODBC: the connection string's Provider key is dropped and the rest opens ODBC.
using System.Data.Common;
using System.Data.Odbc;

namespace System.Data.OleDb
{
    internal class OleDbConnection
    {
        internal readonly OdbcConnection Odbc;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            builder.Remove("Provider");
            Odbc = new OdbcConnection(builder.ConnectionString);
        }

        public void Open()
        {
            Odbc.Open();
        }

        public void Close()
        {
            Odbc.Close();
        }
    }

    internal class OleDbDataAdapter
    {
        private readonly OdbcDataAdapter _adapter;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
        {
            _adapter = new OdbcDataAdapter(selectCommandText, connection.Odbc);
        }

        public int Fill(DataSet dataSet)
        {
            return _adapter.Fill(dataSet);
        }
    }

    internal class OleDbCommand
    {
        private readonly OdbcCommand _command;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            _command = new OdbcCommand(commandText, connection.Odbc);
        }

        public object ExecuteScalar()
        {
            return _command.ExecuteScalar();
        }
    }
}
