using System;
using Prirarel.Cloud.Core.Models;

namespace Prirarel.RalriVex.Core.Models
{
	/// <summary>
	/// Athentication token model.
	/// </summary>
	public class AuthenticationToken
	{
		private const double RefreshExpires = 0d;
		private const double RefreshValidMult = 0.25;
		private DateTime authenticationTime;

		public AuthenticationToken()
		{
			// do nothing
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationToken"/> class.
		/// </summary>
		/// <param name="result">The <see cref="LoginResult"/>.</param>
		public AuthenticationToken(LoginResult result)
		{
			if (result != null)
			{
				AccessToken = result.AccessToken;
				AccessTokenExpiration = result.AccessTokenExpiration;
				AuthenticationTime = result.AuthenticationTime;
				Email = result.User;
				RefreshToken = result.RefreshToken;
				RefreshTime = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Gets or sets the JWT access token used to authorize requests.
		/// </summary>
		/// <value>
		/// The JWT access token.
		/// </value>
		public string AccessToken { get; set; }

		/// <summary>
		/// Gets or sets when the access token expires (UTC).
		/// </summary>
		/// <value>
		/// When the access token expires (UTC).
		/// </value>
		public DateTime AccessTokenExpiration { get; set; }

		/// <summary>
		/// Gets or sets when the user has authenticated.
		/// </summary>
		public DateTime AuthenticationTime
		{
			get => authenticationTime;
			set
			{
				authenticationTime = value;

				if (RefreshTime < new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc))
				{
					RefreshTime = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the email address.
		/// </summary>
		/// <value>
		/// The email address.
		/// </value>
		public string Email { get; set; }

		/// <summary>
		/// Gets or sets the refresh token used to obtain a new access token.
		/// </summary>
		/// <value>
		/// The refresh token.
		/// </value>
		public string RefreshToken { get; set; }

		/// <summary>
		/// Gets or sets when the access token was last refreshed (UTC).
		/// </summary>
		/// <value>
		/// When the access token was last refreshed (UTC).
		/// </value>
		public DateTime RefreshTime { get; set; }

		/// <summary>
		/// Gets the AccessTokenExpiration UTC time as local.
		/// </summary>
		/// <returns></returns>
		public DateTime ExpiresLocal => AccessTokenExpiration.ToLocalTime();


		/// <summary>
		/// Gets the access token information.
		/// </summary>
		/// <returns></returns>
		public string ExpiresInfo => $"{(IsLoginRequired ? $"Expired at {ExpiresLocal}, after {(int)ValidPeriod} seconds" : $"Expires at {ExpiresLocal}, in {(int)ExpiresIn} seconds")}, {(int)RefreshAge} seconds since update{(IsRefreshRequired ? ", Refresh required" : IsLoginRequired ? string.Empty : $", Refresh in {(int)RefreshIn} seconds")}";

		/// <summary>
		/// Gets the how long until the access token expires (in seconds).
		/// This value can be negative if the token has expired.
		/// </summary>
		public double ExpiresIn => (AccessTokenExpiration - DateTime.UtcNow).TotalSeconds;

		/// <summary>
		/// Gets the age of the Last Refresh in seconds.
		/// </summary>
		/// <returns></returns>
		public double RefreshAge => (DateTime.UtcNow - RefreshTime).TotalSeconds;

		/// <summary>
		/// Gets the the valid period for this token in seconds.
		/// </summary>
		/// <returns></returns>
		public double ValidPeriod => (AccessTokenExpiration - RefreshTime).TotalSeconds;

		/// <summary>
		/// Gets the refresh period in seconds.
		/// </summary>
		public double RefreshPeriod => ValidPeriod * RefreshValidMult;

		/// <summary>
		/// Gets a value indicating whether this instance is authenticated.
		/// </summary>
		public bool IsAuthenticated => !string.IsNullOrWhiteSpace(AccessToken) && AccessTokenExpiration >= DateTime.UtcNow;

		/// <summary>
		/// Gets a value indicating whether this instance is login required.
		/// </summary>
		public bool IsLoginRequired => !string.IsNullOrWhiteSpace(AccessToken) && AccessTokenExpiration < DateTime.UtcNow;

		/// <summary>
		/// Gets a value indicating whether this instance is refresh required.
		/// </summary>
		public bool IsRefreshRequired => IsAuthenticated && !string.IsNullOrWhiteSpace(RefreshToken) && (ExpiresIn < RefreshExpires || RefreshAge >= RefreshPeriod);

		/// <summary>
		/// Gets the time to refresh in seconds, if authenticated.
		/// Will return zero (0) if authentication is not found.
		/// </summary>
		public double RefreshIn => Math.Max(0d, Math.Min(ExpiresIn - RefreshExpires, RefreshPeriod - RefreshAge));

		/// <summary>
		/// Refreshes the access token.
		/// </summary>
		/// <param name="result">The <see cref="RefreshResult"/></param>
		public void Refresh(RefreshResult result)
		{
			if (result != null)
			{
				AccessToken = result.AccessToken;
				AccessTokenExpiration = result.AccessTokenExpiration;
				RefreshToken = result.RefreshToken;
				RefreshTime = DateTime.UtcNow;
			}
		}
	}
}
