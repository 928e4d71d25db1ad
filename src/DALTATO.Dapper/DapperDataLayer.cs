/*
 * Runs one SQL query through Dapper on a new connection, passing the dictionary's entries as named
 * parameters, and returns the mapped rows.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;

namespace DALTATO.Dapper
{
    public class DapperDataLayer
    {
        public static IEnumerable<T> Query<T>(string connectionString, string sql, Dictionary<string, object> parameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // Dapper buffers query results by default, so the rows are read in full before the
                // using block closes the connection.
                return connection.Query<T>(sql, new DynamicParameters(parameters));
            }
        }
    }
}
