/*
 * Builds a connection string pointed at a chosen server and database, and checks that such a
 * string can really be opened, turning any failure into a 400 response that carries the driver's
 * message.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace SharedKernel.Global_Net
{
    public class ConnectionStringData
    {
        public static string GetConnectionString(string connectionString, string serverName, string databaseName)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString ?? ConnectionManager.BranchConnectionString);
            builder.DataSource = serverName;
            builder.InitialCatalog = databaseName;
            return builder.ConnectionString;
        }

        public static void CheckConnectionStringValid(string connectionString)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                }
            }
            catch (Exception ex)
            {
                // HttpResponseException makes Web API answer with this 400 as it stands; the
                // driver's message is appended, so a login error naming the database reaches the
                // caller.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    Content = new StringContent("Cannot open the database: " + ex.Message)
                });
            }
        }
    }
}
