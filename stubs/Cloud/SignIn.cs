// Stands in for the Prirarel cloud's sign-in (an OpenID Connect authority): it signs in whoever gives a name,
// without a password, and issues RS256-signed tokens with a key made at start.
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Prirarel.Cloud.StandIn
{
    public class SignIn
    {
        public const string ApiAudience = "prirarel-cloud";
        private const string KeyId = "stand-in";
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);

        private readonly string issuer;
        private readonly RSA key = RSA.Create(2048);
        private readonly ConcurrentDictionary<string, Grant> codes = new ConcurrentDictionary<string, Grant>();
        private readonly ConcurrentDictionary<string, Grant> refreshTokens = new ConcurrentDictionary<string, Grant>();

        public SignIn(string issuer)
        {
            this.issuer = issuer;
        }

        private record Grant(string User, string ClientId, string RedirectUri, string CodeChallenge, string Scope, string Nonce);

        public void Map(WebApplication app)
        {
            app.MapGet("/.well-known/openid-configuration", () => new JsonObject
            {
                ["issuer"] = this.issuer,
                ["authorization_endpoint"] = this.issuer + "/authorize",
                ["token_endpoint"] = this.issuer + "/oauth/token",
                ["userinfo_endpoint"] = this.issuer + "/userinfo",
                ["end_session_endpoint"] = this.issuer + "/logout",
                ["jwks_uri"] = this.issuer + "/.well-known/jwks.json",
                ["response_types_supported"] = new JsonArray("code"),
                ["grant_types_supported"] = new JsonArray("authorization_code", "refresh_token"),
                ["code_challenge_methods_supported"] = new JsonArray("S256"),
                ["subject_types_supported"] = new JsonArray("public"),
                ["id_token_signing_alg_values_supported"] = new JsonArray("RS256"),
                ["scopes_supported"] = new JsonArray("openid", "profile", "email", "offline_access")
            });
            app.MapGet("/.well-known/jwks.json", () =>
            {
                var parameters = this.key.ExportParameters(false);
                return new JsonObject
                {
                    ["keys"] = new JsonArray(new JsonObject
                    {
                        ["kty"] = "RSA",
                        ["use"] = "sig",
                        ["alg"] = "RS256",
                        ["kid"] = KeyId,
                        ["n"] = Base64Url.EncodeToString(parameters.Modulus),
                        ["e"] = Base64Url.EncodeToString(parameters.Exponent)
                    })
                };
            });
            app.MapGet("/authorize", this.Authorize);
            app.MapPost("/oauth/token", this.TokenAsync);
            app.MapGet("/userinfo", (HttpRequest request) =>
                this.ReadAccessToken(request) is JsonObject claims ? Results.Json(Profile((string)claims["sub"])) : Results.Unauthorized());
            app.MapGet("/logout", (HttpRequest request) =>
            {
                var returnTo = request.Query["post_logout_redirect_uri"].FirstOrDefault() ?? request.Query["returnTo"].FirstOrDefault();
                return string.IsNullOrEmpty(returnTo)
                    ? Results.Content("<html><body>Signed out of the Prirarel cloud stand-in.</body></html>", "text/html")
                    : Results.Redirect(WithQuery(returnTo, ("state", request.Query["state"].FirstOrDefault())));
            });
        }

        /// <summary>The claims of a valid access token in the request's Authorization header, else null.</summary>
        public JsonObject ReadAccessToken(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var parts = header.Substring(7).Trim().Split('.');
            try
            {
                if (parts.Length != 3 || !this.key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]),
                        Base64Url.DecodeFromChars(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                {
                    return null;
                }

                var claims = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1])) as JsonObject;
                return (string)claims?["iss"] == this.issuer && (string)claims["aud"] == ApiAudience
                       && (long)claims["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static JsonObject Profile(string user)
        {
            var profile = new JsonObject { ["sub"] = user, ["name"] = user, ["nickname"] = user.Split('@')[0] };
            if (user.Contains('@'))
            {
                profile["email"] = user;
                profile["email_verified"] = true;
            }

            return profile;
        }

        private static string WithQuery(string uri, params (string Name, string Value)[] parameters)
        {
            var query = string.Join("&", parameters.Where(p => p.Value != null).Select(p => p.Name + "=" + Uri.EscapeDataString(p.Value)));
            return query.Length == 0 ? uri : uri + (uri.Contains('?') ? "&" : "?") + query;
        }

        /// <summary>Signs in the user named by login_hint; without one, shows a form that asks for the name.</summary>
        private IResult Authorize(HttpRequest request)
        {
            var query = request.Query;
            var redirectUri = query["redirect_uri"].FirstOrDefault();
            if (string.IsNullOrEmpty(redirectUri) || query["response_type"] != "code")
            {
                return Results.BadRequest("redirect_uri and response_type=code are required");
            }

            var user = query["login_hint"].FirstOrDefault()?.Trim();
            if (string.IsNullOrEmpty(user))
            {
                var hidden = string.Concat(query.Where(q => q.Key != "login_hint").Select(q =>
                    $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(q.Key)}\" value=\"{WebUtility.HtmlEncode(q.Value.ToString())}\"/>"));
                return Results.Content(
                    "<html><body><h3>Sign in to the Prirarel cloud stand-in</h3><form method=\"get\" action=\"/authorize\">" + hidden +
                    "<label>Name or e-mail <input name=\"login_hint\" autofocus required/></label> <button type=\"submit\">Sign in</button></form></body></html>",
                    "text/html");
            }

            var code = NewSecret();
            this.codes[code] = new Grant(user, query["client_id"], redirectUri, query["code_challenge"].FirstOrDefault(), query["scope"], query["nonce"].FirstOrDefault());
            return Results.Redirect(WithQuery(redirectUri, ("code", code), ("state", query["state"].FirstOrDefault())));
        }

        private async Task<IResult> TokenAsync(HttpRequest request)
        {
            var form = await request.ReadFormAsync();
            Grant grant;
            switch (form["grant_type"].ToString())
            {
                case "authorization_code":
                    if (!this.codes.TryRemove(form["code"].ToString(), out grant) || grant.RedirectUri != form["redirect_uri"]
                        || (!string.IsNullOrEmpty(grant.CodeChallenge) && grant.CodeChallenge != Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())))))
                    {
                        return Results.BadRequest(new JsonObject { ["error"] = "invalid_grant" });
                    }

                    break;
                case "refresh_token":
                    if (!this.refreshTokens.TryGetValue(form["refresh_token"].ToString(), out grant))
                    {
                        return Results.BadRequest(new JsonObject { ["error"] = "invalid_grant" });
                    }

                    break;
                default:
                    return Results.BadRequest(new JsonObject { ["error"] = "unsupported_grant_type" });
            }

            var refreshToken = form["refresh_token"].FirstOrDefault() ?? NewSecret();
            this.refreshTokens[refreshToken] = grant;
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var expires = now + (long)Lifetime.TotalSeconds;
            var identity = Profile(grant.User);
            identity["iss"] = this.issuer;
            identity["aud"] = grant.ClientId;
            identity["iat"] = now;
            identity["exp"] = expires;
            identity["auth_time"] = now;
            if (grant.Nonce != null)
            {
                identity["nonce"] = grant.Nonce;
            }

            return Results.Json(new JsonObject
            {
                ["access_token"] = this.Sign(new JsonObject
                {
                    ["iss"] = this.issuer, ["sub"] = grant.User, ["aud"] = ApiAudience, ["azp"] = grant.ClientId,
                    ["scope"] = grant.Scope, ["iat"] = now, ["exp"] = expires
                }),
                ["id_token"] = this.Sign(identity),
                ["refresh_token"] = refreshToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = (long)Lifetime.TotalSeconds,
                ["scope"] = grant.Scope
            });
        }

        private string Sign(JsonObject claims)
        {
            var header = new JsonObject { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = KeyId };
            var content = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(header.ToJsonString())) + "." +
                          Base64Url.EncodeToString(Encoding.UTF8.GetBytes(claims.ToJsonString()));
            var signature = this.key.SignData(Encoding.ASCII.GetBytes(content), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return content + "." + Base64Url.EncodeToString(signature);
        }

        private static string NewSecret() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
    }
}
