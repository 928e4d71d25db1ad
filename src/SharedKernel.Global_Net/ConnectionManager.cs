/*
 * Reads the branch connection string and the token lifetime in minutes from the application's
 * configuration each time they are asked for.
 */
using System;
using System.Configuration;

namespace SharedKernel.Global_Net
{
    public class ConnectionManager
    {
        public static string BranchConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["BranchConnectionString"].ConnectionString; }
        }

        public static int TokenExpireMinutes
        {
            // Convert.ToInt32 gives 0 for a missing (null) setting and throws FormatException for
            // text that isn't a number.
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["TokenExpireMinutes"]); }
        }
    }
}
