using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// IsLoggedIn is a synchronous snapshot of the last login outcome, while CheckLoggedIn performs
    /// an asynchronous check. GetAuthenticationToken can return null, so callers must handle that
    /// before reading the token.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Whether the current login process is executing.
        /// </summary>
        bool IsLoggingIn { get; }
        /// <summary>
        /// Whether the user last logged-in successfully or not.
        /// </summary>
        bool IsLoggedIn { get; }
        /// <summary>
        /// Name of the logged-in user.
        /// </summary>
        string UserAccount { get; }
        /// <summary>
        /// The initial of the logged-in user.
        /// </summary>
        string UserAccountInitial { get; }

        /// <summary>
        /// Check whether the user is logged-in or not.
        /// </summary>
        /// <returns>True if the user is logged-in, false otherwise</returns>
        Task<bool> CheckLoggedIn();

        /// <summary>
        ///  Gets the authentication token if the user is currently logged-in.
        /// </summary>
        /// <returns>An authentication token if the user is logged-in, null if not.</returns>
        Task<AuthenticationToken> GetAuthenticationToken();

        /// <summary>
        /// Try to login the user.
        /// </summary>
        /// <returns>True if the login succeeds, false otherwise</returns>
        Task<bool> LoginAsync();

        /// <summary>
        /// Logout the current logged-in user.
        /// </summary>
        /// <returns>True if logout succeeds, false otherwise.</returns>
        Task<bool> LogoutAsync();
    }
}
