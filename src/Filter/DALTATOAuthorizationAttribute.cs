/*
 * Provides two database-backed permission checks keyed on the actionBy request header.
 * DALTATOAuthorizationAction is an action filter that finds the required privilege in the
 * SecurityPrivilegeEndPoints tables by controller, action and HTTP method. It accepts the user if
 * that privilege is granted directly in SecurityUserDetail or through the user's group in
 * SecurityGroupDetail. DALTATOPermissionAction is an authorization filter that takes its privilege
 * ids from the attribute arguments instead, lets the user named DALTATO through, and maps missing
 * rights to 403 and exceptions to 500. Both read ConnectionManager.BranchConnectionString and
 * answer an inactive user with 401.
 */
using DALTATO.Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Routing;
using SharedKernel.Global_Net;
using Api.Authorization_Net.Helper;
using Dapper;
using System.Data.SqlClient;
using Newtonsoft.Json;


namespace Api.Authorization_Net.Filter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class DALTATOAuthorizationAction : Attribute, IActionFilter
    {
        public bool AllowMultiple
        {
            get { return false; }
        }

        public async Task<HttpResponseMessage> ExecuteActionFilterAsync(HttpActionContext actionContext, CancellationToken cancellationToken, Func<Task<HttpResponseMessage>> continuation)
        {
            if (actionContext == null)
                return await continuation();
            var actionName = actionContext.ActionDescriptor.ActionName;
            var controller = actionContext.ActionDescriptor.ControllerDescriptor.ControllerName;
            // The method is upper-cased to match UPPER(HTTPMethod) in the endpoint query; for
            // example, a GET request matches a stored "Get".
            var httpMethod = actionContext.Request.Method.ToString().ToUpper();

            int userId;
            // A missing header, or a value that int.TryParse rejects such as "abc", ends the
            // request with 401 before any database work.
            if (!actionContext.Request.Headers.TryGetValues("actionBy", out var userIdValues) ||
                !int.TryParse(userIdValues.FirstOrDefault(), out userId))
            {
                return CreateUnauthorizedResponse(actionContext, "InvalidUserInformation");
            }

            var connectionString = ConnectionManager.BranchConnectionString;
            using (var connection = new SqlConnection(connectionString))
            {
                // One connection is opened here and reused for every lookup below, and the using
                // block disposes it on every return path.
                await connection.OpenAsync(cancellationToken);
                string securityUserSql = "SELECT 1 FROM SecurityUser WHERE SecurityUserCode = @UserId AND IsActive = 1";
                // QueryFirstOrDefaultAsync<bool> maps the selected 1 to true and no row to false,
                // so only an existing active user passes.
                if (!await connection.QueryFirstOrDefaultAsync<bool>(securityUserSql, new { UserId = userId }))
                {
                    return CreateUnauthorizedResponse(actionContext, "SecurityUserNotValid");
                }
                string endpointSql = @"SELECT ID FROM SecurityPrivilegeEndPoints WHERE ControllerName = @Controller AND ActionName = @Action AND UPPER(HTTPMethod) = @HttpMethod";
                // An endpoint with no row yields 0, the default of int, and that 0 is then used as
                // the endpoint id.
                int endpointId = await connection.QueryFirstOrDefaultAsync<int>(endpointSql, new { Controller = controller, Action = actionName, HttpMethod = httpMethod });
                string privilegeSql = "SELECT SecurityPrivilegeID FROM SecurityPrivilegeEndPointsDetails WHERE SecurityPrivilegeEndPointId = @PrivilegeId";
                // Only the first privilege row linked to the endpoint is used; with none, the id
                // is 0.
                int securityPrivilegeId = await connection.QueryFirstOrDefaultAsync<int>(privilegeSql, new { PrivilegeId = endpointId });
                string userPrivSql = "SELECT 1 FROM SecurityUserDetail WHERE SecurityUserID = @UserId AND PrivilegeID = @PrivilegeId";
                // A direct grant to the user is checked first. Only when it is absent does the
                // check fall back to the user's security group.
                if (!await connection.QueryFirstOrDefaultAsync<bool>(userPrivSql, new { UserId = userId, PrivilegeId = securityPrivilegeId }))
                {
                    string groupSql = "SELECT SecurityGroupCode FROM SecurityUser WHERE SecurityUserCode = @UserId AND IsActive = 1";
                    int groupId = await connection.QueryFirstOrDefaultAsync<int>(groupSql, new { UserId = userId });
                    string groupPrivSql = "SELECT 1 FROM SecurityGroupDetail WHERE SecurityGroupID = @GroupId AND PrivilegeID = @PrivilegeId";
                    if (!await connection.QueryFirstOrDefaultAsync<bool>(groupPrivSql, new { GroupId = groupId, PrivilegeId = securityPrivilegeId }))
                    {
                        return CreateUnauthorizedResponse(actionContext, "UnauthorizedAccess");
                    }
                }
            }
            return await continuation();
        }

        /// <summary>
        /// The reason phrase is always "UnauthorizedAccess"; the message appears only in the JSON
        /// body, for example {"Unauthorized":"SecurityUserNotValid"}.
        /// </summary>
        public HttpResponseMessage CreateUnauthorizedResponse(HttpActionContext actionContext, string message = "Unauthorized Access")
        {
            var request = actionContext.Request;
            var response = request.CreateResponse(HttpStatusCode.Unauthorized);
            response.ReasonPhrase = "UnauthorizedAccess";
            var errorResponse = new
            {
                Unauthorized = message
            };
            response.Content = new System.Net.Http.StringContent(
                Newtonsoft.Json.JsonConvert.SerializeObject(errorResponse),
                System.Text.Encoding.UTF8,
                "application/json");
            return response;
        }
    }
    /// <summary>
    /// Several of these attributes may sit on one method, and each runs its own check against its
    /// own ids.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class DALTATOPermissionAction : AuthorizationFilterAttribute
    {
        private readonly int[] _securityPrivileges;

        /// <summary>
        /// The user needs any one of the listed ids, granted either directly or through the group.
        /// </summary>
        public DALTATOPermissionAction(params int[] securityPrivileges)
        {
            _securityPrivileges = securityPrivileges;
        }

        /// <summary>
        /// The flag is not stored; this overload builds an instance with no privilege ids.
        /// </summary>
        public DALTATOPermissionAction(bool isDALTATOOnly) : this(new int[0]) {}

        public string SecurityPrivilegesString
        {
            get
            {
                // For example, ids 3 and 7 become "3,7", which the queries pass as @Privileges to
                // dbo.f_split with a comma separator.
                return string.Join(",", _securityPrivileges);
            }
        }

       
        public override void OnAuthorization(HttpActionContext filterContext)
        {
            try
            {
                if (filterContext == null)
                {
                    SetUnauthorizedResponse(filterContext, "Invalid authorization context");
                    return;
                }

                // Extract user and branch info from headers
                int securityUserCode = 0;

                // Without an actionBy header the user code stays 0. A non-numeric value makes
                // Convert.ToInt32 throw, and the catch turns that into a 500 response.
                if (filterContext.Request.Headers.TryGetValues("actionBy", out var ActionByValue))
                {
                    securityUserCode = Convert.ToInt32(ActionByValue.FirstOrDefault());
                }
                int branchCode = 0;
                
                if (filterContext.Request.Headers.TryGetValues("RequestTypeCode", out var branchValue))
                {
                    branchCode = Convert.ToInt32(branchValue.FirstOrDefault());
                }

                // Any returned row counts as active; no row gives 401.
                bool active = DapperDataLayer.Query<bool>(ConnectionManager.BranchConnectionString,
               "select * from SecurityUser where SecurityUserCode=@SecurityUserCode and IsActive=1",
               new Dictionary<string, object> { { "SecurityUserCode", securityUserCode } }).Any();
                if (!active)
                {
                    SetUnauthorizedResponse(filterContext, "Invalid or inactive security user");
                    return;
                }


                var userName = DapperDataLayer.Query<string>(ConnectionManager.BranchConnectionString,
               "select UserName from SecurityUser where SecurityUserCode=@SecurityUserCode and IsActive=1",
               new Dictionary<string, object> { { "SecurityUserCode", securityUserCode } }).FirstOrDefault();

                // The name is compared case-insensitively, so "daltato" also matches. Such a user
                // skips the privilege queries, and returning without setting Response lets Web API
                // run the action.
                bool isDALTATOUser = userName.ToLower() == "DALTATO".ToLower();

                if (isDALTATOUser)
                {
                    return;
                }

                // Any row means that at least one listed privilege is granted to the user
                // directly.
                bool isAllowPrivilege = DapperDataLayer.Query<int>(ConnectionManager.BranchConnectionString,
                "select PrivilegeID from SecurityUserDetail where SecurityUserID=@SecurityUserCode and PrivilegeID IN(SELECT val FROM dbo.f_split(@Privileges, ','))  ",
                    new Dictionary<string, object> { { "SecurityUserCode", securityUserCode }, { "Privileges", SecurityPrivilegesString } }).Any();

                if (!isAllowPrivilege)
                {
                    // The group lookup runs only when no direct grant was found; a missing row
                    // yields 0.
                    int securityGroupCode = DapperDataLayer.Query<int>(ConnectionManager.BranchConnectionString,
                    "select SecurityGroupCode from SecurityUser where SecurityUserCode=@SecurityUserCode and IsActive=1",
                    new Dictionary<string, object> { { "SecurityUserCode", securityUserCode } }).FirstOrDefault();

                    bool isAllowGroupPrivilege = DapperDataLayer.Query<bool>(ConnectionManager.BranchConnectionString,
                    "select PrivilegeID from SecurityGroupDetail where SecurityGroupID=@SecurityGroupCode and PrivilegeID IN(SELECT val FROM dbo.f_split(@Privileges, ',')) ",
                         new Dictionary<string, object> { { "SecurityGroupCode", securityGroupCode }, { "Privileges", SecurityPrivilegesString } }).Any();

                    if (!isAllowGroupPrivilege)
                    {
                        // A known, active user without the privilege gets 403 instead of the 401
                        // used for unknown or inactive users.
                        SetForbiddenResponse(filterContext, "User does not have required privileges for this action");
                    }
                }
             
            }
            catch (Exception ex)
            {
                // Any exception from header parsing or the queries becomes a 500 whose body
                // includes the exception message.
                SetErrorResponse(filterContext, "Authorization error: " + ex.Message);
                return;
            }
        }

        private void SetUnauthorized(HttpActionContext context, string message)
        {
            context.Response = context.Request.CreateResponse(
                HttpStatusCode.Unauthorized, new { Unauthorized = message });
        }

        private void SetUnauthorizedResponse(HttpActionContext context, string message)
        {
            context.Response = context.Request.CreateResponse(
                HttpStatusCode.Unauthorized,
                new { Unauthorized = message });
        }

        private void SetForbiddenResponse(HttpActionContext context, string message)
        {
            context.Response = context.Request.CreateResponse(
                HttpStatusCode.Forbidden,
                new { Forbidden = message });
        }

        private void SetErrorResponse(HttpActionContext context, string message)
        {
            context.Response = context.Request.CreateResponse(
                HttpStatusCode.InternalServerError,
                new { Error = message });
        }
    }
}
