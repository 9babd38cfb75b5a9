/*
 * Opens a URI with the operating system's default handler once it passes validation, and reports
 * success as a boolean instead of throwing.
 */
using System;

using System.Diagnostics;

using Prirarel.RalriVex.Core.Helpers;

namespace Prirarel.RalriVex.Core.Services
{
    public class BrowserService : IBrowserService
    {
        public bool ShowBrowser(string uri)
        {
            if (!StringUtils.IsValidUri(uri))
            {
                return false;
            }

            try
            {
                // UseShellExecute lets the shell choose the handler for the URI.
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                // Any launch failure becomes false.
                return false;
            }
        }
    }
}
