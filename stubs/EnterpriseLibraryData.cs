// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data, which is not served with the
// CreateDatabase(connectionString, bool) form the code calls. Every call is handed on to
// MySqlConnector against MariaDB; a stored procedure's values bind to its parameters in order and
// a parameter given no value gets NULL.
using System;
using System.Data;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class DatabaseFactory
    {
        /// <summary>
        /// Creates a database for a connection string; the flag says the text is a connection
        /// string and not a configuration name, the only form used here.
        /// </summary>
        public static Database CreateDatabase(string strConnectionString, bool blnIsConnectionString)
        {
            return new Database(strConnectionString);
        }
    }

    public class Database
    {
        private readonly string strConnectionString;

        public Database(string connectionString)
        {
            strConnectionString = connectionString;
        }

        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            return Execute(CommandType.StoredProcedure, storedProcedureName, parameterValues, FillDataSet);
        }

        public DataSet ExecuteDataSet(CommandType commandType, string commandText)
        {
            return Execute(commandType, commandText, null, FillDataSet);
        }

        public object ExecuteScalar(string storedProcedureName, params object[] parameterValues)
        {
            return Execute(CommandType.StoredProcedure, storedProcedureName, parameterValues, oCommand => oCommand.ExecuteScalar());
        }

        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            return Execute(commandType, commandText, null, oCommand => oCommand.ExecuteScalar());
        }

        public int ExecuteNonQuery(string storedProcedureName, params object[] parameterValues)
        {
            return Execute(CommandType.StoredProcedure, storedProcedureName, parameterValues, oCommand => oCommand.ExecuteNonQuery());
        }

        private static DataSet FillDataSet(MySqlCommand oCommand)
        {
            DataSet ds = new DataSet();
            new MySqlDataAdapter(oCommand).Fill(ds);
            return ds;
        }

        /// <summary>
        /// Opens a connection, binds the values to the procedure's parameters in order (null and
        /// missing values as NULL) and runs the command.
        /// </summary>
        private T Execute<T>(CommandType commandType, string commandText, object[] parameterValues, Func<MySqlCommand, T> fnRun)
        {
            using (MySqlConnection oConnection = new MySqlConnection(strConnectionString))
            using (MySqlCommand oCommand = new MySqlCommand(commandText, oConnection))
            {
                oConnection.Open();
                oCommand.CommandType = commandType;
                if (commandType == CommandType.StoredProcedure)
                {
                    MySqlCommandBuilder.DeriveParameters(oCommand);
                    for (int i = 0; i < oCommand.Parameters.Count; i++)
                    {
                        oCommand.Parameters[i].Value = parameterValues != null && i < parameterValues.Length && parameterValues[i] != null ? parameterValues[i] : DBNull.Value;
                    }
                }
                return fnRun(oCommand);
            }
        }
    }
}
