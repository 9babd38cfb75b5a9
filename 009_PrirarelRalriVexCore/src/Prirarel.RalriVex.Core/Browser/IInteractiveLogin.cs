using System.Threading;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Browser
{
    /// <summary>
    /// The user's sign-in at the authority (OpenID Connect).
    /// </summary>
    public interface IInteractiveLogin
    {
        /// <summary>
        /// Signs the user in, interactively; null when the user did not sign in.
        /// </summary>
        Task<LoginResult> LoginAsync(string authority, string clientId, string scopes, CancellationToken cancellationToken);

        /// <summary>
        /// A new access token for the refresh token, without the user.
        /// </summary>
        Task<RefreshResult> RefreshAsync(string authority, string clientId, string scopes, string refreshToken);

        /// <summary>
        /// Ends the user's session at the authority; what the authority answered.
        /// </summary>
        Task<string> LogoutAsync(string authority, string clientId, string scopes, CancellationToken cancellationToken);
    }
}
