/*
 * Performs OidcClient's browser step in a WPF window that hosts a WebBrowser control. InvokeAsync
 * runs Show on the application's dispatcher, so it can be called from any thread. Show returns the
 * task of a TaskCompletionSource that completes one of two ways. It succeeds with the full
 * redirect address once navigation reaches the end address. It reports UserCancel if the window
 * closes first, including when the cancellation token fires.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IdentityModel.OidcClient.Browser;

namespace Prirarel.RalriVex.Core.Browser
{
    /// <summary>
    /// The browser step of the sign-in: a window with a <see cref="WebBrowser"/> at the authority's sign-in page,
    /// closed when the authority sends the browser back to the redirect address.
    /// </summary>
    internal class WebBrowserLogin : IBrowser
    {
        private readonly Window ownerWindow;

        public WebBrowserLogin(Window ownerWindow)
        {
            this.ownerWindow = ownerWindow;
        }

        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            // The dispatcher operation's task yields the Task from Show. Unwrap makes the caller
            // wait for sign-in to finish, not just for the window to appear.
            return Application.Current.Dispatcher.InvokeAsync(() => this.Show(options, cancellationToken)).Task.Unwrap();
        }

        private Task<BrowserResult> Show(BrowserOptions options, CancellationToken cancellationToken)
        {
            var result = new TaskCompletionSource<BrowserResult>();
            var browser = new WebBrowser();
            var window = new Window
            {
                Title = "Sign in",
                Width = 480,
                Height = 640,
                Content = browser,
                WindowStartupLocation = this.ownerWindow?.IsLoaded == true ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Owner = this.ownerWindow?.IsLoaded == true ? this.ownerWindow : null
            };

            browser.Navigating += (sender, e) =>
            {
                // The prefix match ignores case, so the redirect address still matches when it
                // carries the code and state in its query. Cancelling the navigation keeps the
                // control from loading the redirect address itself.
                if (e.Uri != null && e.Uri.AbsoluteUri.StartsWith(options.EndUrl, StringComparison.OrdinalIgnoreCase))
                {
                    e.Cancel = true;
                    result.TrySetResult(new BrowserResult { ResultType = BrowserResultType.Success, Response = e.Uri.AbsoluteUri });
                    // Closing raises Closed, which tries to set UserCancel. Because TrySetResult
                    // was used, the Success already set wins and the second result is ignored.
                    window.Close();
                }
            };
            window.Closed += (sender, e) => result.TrySetResult(new BrowserResult { ResultType = BrowserResultType.UserCancel });
            // The token may fire on another thread, so the close is sent through the window's
            // dispatcher. The Closed handler then completes the task with UserCancel.
            cancellationToken.Register(() => window.Dispatcher.InvokeAsync(window.Close));

            window.Show();
            // Navigation starts only after the window is shown.
            browser.Navigate(options.StartUrl);
            return result.Task;
        }
    }
}
