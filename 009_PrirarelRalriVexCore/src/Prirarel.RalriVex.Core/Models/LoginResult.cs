/*
 * Holds the tokens and timing returned by a login and by a token refresh; a refresh result carries
 * only the new access token, its expiry and a refresh token, with no authentication time or user.
 */
using System;

namespace Prirarel.RalriVex.Core.Models
{
    public class LoginResult
    {
        public string AccessToken { get; set; }
        public DateTime AccessTokenExpiration { get; set; }
        public DateTime AuthenticationTime { get; set; }
        public string User { get; set; }
        public string RefreshToken { get; set; }
    }

    public class RefreshResult
    {
        public string AccessToken { get; set; }
        public DateTime AccessTokenExpiration { get; set; }
        public string RefreshToken { get; set; }
    }
}
