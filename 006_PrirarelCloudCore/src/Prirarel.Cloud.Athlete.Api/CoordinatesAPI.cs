/*
 * Extends HttpStatusCode with a check for the inclusive 200–299 success range, throwing for values
 * that are not named enum members.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Prirarel.Cloud.Athlete.Api
{
    public static class HttpStatusCodeExtension
    {
        public static bool IsSuccessStatusCode(this HttpStatusCode statusCode)
        {
            // A cast integer with no named member throws here, even if it lies within 200–299.
            if (!Enum.IsDefined(typeof(HttpStatusCode), statusCode))
            {
                throw new InvalidEnumArgumentException(nameof(statusCode), (int)statusCode, typeof(HttpStatusCode));
            }
            // Both bounds are inclusive, so 200 returns true and 300 returns false.
            return (int)statusCode >= 200 && (int)statusCode <= 299;
        }
    }
}
