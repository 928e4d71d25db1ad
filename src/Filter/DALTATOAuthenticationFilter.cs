/*
 * Authenticates Web API requests that carry a Bearer JWT. AuthenticateAsync rejects a missing
 * header, a non-Bearer scheme or an empty token with an AuthenticationFailureMessage. Otherwise it
 * sets the request principal only when the id inside the token equals the actionBy header.
 * ChallengeAsync runs later on the outgoing result and adds a Bearer WWW-Authenticate header to
 * 401 responses. AuthenticationFailureMessage produces those 401 responses, with the failure text
 * as the reason phrase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using IAuthenticationFilter = System.Web.Http.Filters.IAuthenticationFilter;
using DALTATO.Dapper;
using Api.Authorization_Net.Helper;

namespace Api.Authorization_Net.Filter
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class DALTATOAuthentication : AuthorizeAttribute, IAuthenticationFilter
    {
        public async Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            var request = context.Request;

            AuthenticationHeaderValue authenticationHeader = request.Headers.Authorization;
            if(authenticationHeader == null)
            {
                context.ErrorResult = new AuthenticationFailureMessage("Missing Authorization Header", request);
                return;
            }
            // The scheme comparison is case-sensitive, so "bearer" is rejected.
            if (authenticationHeader.Scheme != "Bearer")
            {
                context.ErrorResult = new AuthenticationFailureMessage("Invalid Authorization Schema", request);
                return;
            }
            if (string.IsNullOrEmpty(authenticationHeader.Parameter))
            {
                context.ErrorResult = new AuthenticationFailureMessage("Missing Token ", request);
                return;
            }
            // ValidateToken returns the token's name claim, or null when validation fails.
            // Convert.ToInt32 turns null into 0 and throws FormatException on non-numeric text.
            int actionById = Convert.ToInt32(TokenManager.ValidateToken(authenticationHeader.Parameter));
            int headerActionById = 0;
            IEnumerable<string> actionId;
            // A missing actionBy header leaves the expected id at 0.
            if (request.Headers.TryGetValues("actionBy", out actionId))
            {
                headerActionById = Convert.ToInt32(actionId.FirstOrDefault());
            }
            // When the ids differ, neither Principal nor ErrorResult is set, so the request goes
            // on without an authenticated principal.
            if(actionById == headerActionById)
                context.Principal = TokenManager.GetPrincipal(authenticationHeader.Parameter);
        }

        public async Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            // The inner result is executed here so its status code can be checked before the
            // result is replaced with the decorated message.
            var challenge = await context.Result.ExecuteAsync(cancellationToken);
            if (challenge.StatusCode == HttpStatusCode.Unauthorized)
                challenge.Headers.WwwAuthenticate.Add(new AuthenticationHeaderValue("Bearer", "realm=localhost"));

            context.Result = new ResponseMessageResult(challenge);
        }
    }

    public class AuthenticationFailureMessage : IHttpActionResult
    {
        public string FailureReason { get; set; }
        public HttpRequestMessage Request { get; set; }
        public AuthenticationFailureMessage(string failureReason, HttpRequestMessage request)
        {
            FailureReason = failureReason;
            Request = request;
        }
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(Execute());
        }

        public HttpResponseMessage Execute()
        {
            var response = new HttpResponseMessage(HttpStatusCode.Unauthorized);
            response.RequestMessage = Request;
            response.ReasonPhrase = FailureReason;
            return response;
        }
    }
}
