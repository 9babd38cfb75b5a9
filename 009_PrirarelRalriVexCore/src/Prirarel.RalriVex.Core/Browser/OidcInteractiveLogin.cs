/*
 * Signs in, refreshes tokens and signs out against an OpenID Connect authority using
 * IdentityModel's OidcClient. Each call builds a new client from the authority, client id and
 * scopes. Only sign-in gets a browser: a WebBrowserLogin shown over the static OwnerWindow. Login
 * maps the OidcClient result into the app's LoginResult and returns null on error. Refresh throws
 * on error instead. Logout builds the end-session address and requests it with a plain HTTP GET.
 */
using System;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Serilog;
using LoginResult = Prirarel.RalriVex.Core.Models.LoginResult;
using RefreshResult = Prirarel.RalriVex.Core.Models.RefreshResult;

namespace Prirarel.RalriVex.Core.Browser
{
    /// <summary>
    /// Sign-in with IdentityModel's OidcClient (authorization code with PKCE): the browser step of
    /// <see cref="LoginAsync"/> is a window shown over <see cref="OwnerWindow"/>; refresh and logout need no window.
    /// </summary>
    public class OidcInteractiveLogin : IInteractiveLogin
    {
        /// <summary>
        /// The window the sign-in window is shown over (set by the shell).
        /// </summary>
        public static System.Windows.Window OwnerWindow { get; set; }

        public async Task<LoginResult> LoginAsync(string authority, string clientId, string scopes, CancellationToken cancellationToken)
        {
            // OwnerWindow is read when the call is made. If it is null or not loaded yet, the
            // sign-in window opens centred on the screen with no owner.
            var client = CreateClient(authority, clientId, scopes, new WebBrowserLogin(OwnerWindow));
            var result = await client.LoginAsync(new LoginRequest(), cancellationToken);
            // A failed sign-in is logged as a warning and returns null rather than throwing, so
            // callers must check the result for null.
            if (result.IsError)
            {
                Log.Warning("{OidcInteractiveLogin}.{LoginAsync}: {Error}", nameof(OidcInteractiveLogin), nameof(LoginAsync), result.Error);
                return null;
            }

            // The user name falls back from the "email" claim to the "name" claim to the
            // identity's name. When the result carries no authentication time, the current UTC
            // time is used.
            return new LoginResult
            {
                AccessToken = result.AccessToken,
                AccessTokenExpiration = result.AccessTokenExpiration.UtcDateTime,
                AuthenticationTime = result.AuthenticationTime?.UtcDateTime ?? DateTime.UtcNow,
                User = result.User?.FindFirst("email")?.Value ?? result.User?.FindFirst("name")?.Value ?? result.User?.Identity?.Name,
                RefreshToken = result.RefreshToken
            };
        }

        public async Task<RefreshResult> RefreshAsync(string authority, string clientId, string scopes, string refreshToken)
        {
            // A null browser is passed because a refresh token exchange needs no window.
            var result = await CreateClient(authority, clientId, scopes, null).RefreshTokenAsync(refreshToken);
            if (result.IsError)
            {
                // Unlike LoginAsync, a failed refresh throws, so callers need a try/catch rather
                // than a null check.
                throw new InvalidOperationException($"Refresh failed: {result.Error}");
            }

            return new RefreshResult
            {
                AccessToken = result.AccessToken,
                AccessTokenExpiration = result.AccessTokenExpiration.UtcDateTime,
                RefreshToken = result.RefreshToken ?? refreshToken
            };
        }

        public async Task<string> LogoutAsync(string authority, string clientId, string scopes, CancellationToken cancellationToken)
        {
            var endSessionUrl = await CreateClient(authority, clientId, scopes, null).PrepareLogoutAsync(new LogoutRequest(), cancellationToken);
            using (var httpClient = new HttpClient())
            {
                var response = await httpClient.GetAsync(endSessionUrl, cancellationToken);
                // On success this returns the numeric status and the address, for example "200 "
                // followed by the end-session address. Any non-success status returns null.
                return response.IsSuccessStatusCode ? $"{(int)response.StatusCode} {endSessionUrl}" : null;
            }
        }

        private static OidcClient CreateClient(string authority, string clientId, string scopes, IBrowser browser)
        {
            return new OidcClient(new OidcClientOptions
            {
                Authority = authority,
                ClientId = clientId,
                Scope = scopes,
                RedirectUri = authority.TrimEnd('/') + "/mobile",
                Browser = browser
            });
        }
    }
}
