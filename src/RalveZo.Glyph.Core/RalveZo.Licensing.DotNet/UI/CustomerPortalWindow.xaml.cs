/*
 * Hosts a WebView2 browser that runs either a sign-in that returns an authorization code or a
 * sign-out page, then writes the outcome to AuthActionResult and closes the window. The
 * constructor stores the shared LicenseStateManager and the requested action, then starts browser
 * setup. Setup creates a cache folder under AppData, attaches both navigation handlers and
 * navigates. When a redirect carrying a code arrives, the code is exchanged for a token, then user
 * info, then session and entitlement, filling CurrentUser and License on the shared manager before
 * the window closes.
 */
using RalveZo.Licensing.DotNet.Models;
using RalveZo.Licensing.DotNet.Services;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace RalveZo.Licensing.DotNet.UI
{
    public partial class CustomerPortalWindow : Window
    {
        /// <summary>
        /// Both base URLs, like the token and user calls below, are picked by the manager's
        /// UrlType, so every request goes to the same environment.
        /// </summary>
        private string BaseLoginUrl => LicensingService.ChaosLoginBaseUrl.GetUrl(LicenseManager.UrlType);
        private string BaseLogoutUrl => LicensingService.ChaosLogoutBaseUrl.GetUrl(LicenseManager.UrlType);

        /// <summary>
        /// The redirect target is localhost:8080, but OnNavigationStarting cancels any navigation
        /// whose query holds code=, so that page is never actually loaded.
        /// </summary>
        private Uri LoginUri => new Uri(BaseLoginUrl +
            "?response_type=code&client_id=YOUR_CLIENT_ID" +
            "&scope=openid+profile+email+entitlement-service" +
            "&redirect_uri=http%3A%2F%2Flocalhost%3A8080");

        private Uri LogoutUri => new Uri(BaseLogoutUrl);

        public CustomerPortalWindow(LicenseStateManager licenseManager, AuthAction authAction)
        {
            LicenseManager = licenseManager;
            AuthAction = authAction;

            InitializeComponent();
            // Runs after InitializeComponent because it uses the webView element from the XAML;
            // the constructor returns before navigation starts.
            InitializeWebView2Async();
        }

        private async void InitializeWebView2Async()
        {
            // CreateDirectory does nothing if the folder already exists, so reopening the window
            // reuses the same browser cache.
            string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RalveZo\\cache");
            Directory.CreateDirectory(userDataFolder);
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
            // The handlers are attached and Source is set only after the core is ready.
            await webView.EnsureCoreWebView2Async(environment);

            webView.NavigationStarting += OnNavigationStarting;
            webView.NavigationCompleted += OnNavigationCompleted;

            // Any action other than Login opens the logout page.
            webView.Source = AuthAction == AuthAction.Login ? LoginUri : LogoutUri;
        }

        private async void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            var url = e.Uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Query.Contains("code="))
            {
                // This is set before the first await, while the handler is still running
                // synchronously, so the browser never navigates to the redirect target.
                e.Cancel = true;

                // The value runs up to the next &, so for ?code=abc%2Fd&state=x group 1 is
                // "abc%2Fd", which is unescaped to "abc/d" below.
                var match = Regex.Match(url, @"[?&]code=([^&]+)");
                if (!match.Success)
                {
                    AuthActionResult = Result<AuthAction>.CreateFailedResult("Authorization code not found in redirect URL");
                    Dispatcher.Invoke(() => Close());
                    return;
                }

                // Each step needs the previous one's output (code, then token, then user, then
                // session); any failure stores its error and closes the window.
                var tokenResult = await LicensingService.GetTokenFromCode(Uri.UnescapeDataString(match.Groups[1].Value), LicenseManager.UrlType);
                if (!tokenResult.Success)
                {
                    AuthActionResult = Result<AuthAction>.CreateFailedResult(tokenResult.Error);
                    Dispatcher.Invoke(() => Close());
                    return;
                }

                var token = tokenResult.Value!;

                var userResult = await LicensingService.GetUserInfo(token.access_token, LicenseManager.UrlType);
                if (!userResult.Success)
                {
                    AuthActionResult = Result<AuthAction>.CreateFailedResult(userResult.Error);
                    Dispatcher.Invoke(() => Close());
                    return;
                }

                var user = userResult.Value!;
                // CurrentUser is set before the session request, because that call receives the
                // manager.
                LicenseManager.CurrentUser = new ChaosUser { info = user, token = token };

                var sessionResult = await LicensingService.GetSessionAndEntitlement(LicenseManager, token.access_token, LicenseManager.UrlType);
                if (!sessionResult.Success)
                {
                    // A session failure still reports a successful Login; the License status
                    // records the reason, with any unmatched message treated as Expired.
                    if (sessionResult.Error == "No floating seats currently available.")
                        LicenseManager.License = new LicenseInfo { Status = LicenseStatus.NoSeatsAvailable, NoFloatingSeatsAvailable = true };
                    else if (sessionResult.Error == "User not allowed to start more sessions. Please close one or more existing sessions and try again.")
                        LicenseManager.License = new LicenseInfo { Status = LicenseStatus.TooManySessions };
                    else
                        LicenseManager.License = new LicenseInfo { Status = LicenseStatus.Expired };
                    AuthActionResult = Result<AuthAction>.CreateSuccessfulResult(AuthAction.Login);
                    Dispatcher.Invoke(() => Close());
                    return;
                }

                // Item1 is the session; Item2 is either an entitlement or a ready-made
                // LicenseInfo.
                LicenseManager.CurrentUser.session = sessionResult.Value.Item1;

                var entOrLicense = sessionResult.Value.Item2;
                if (entOrLicense is ChaosEntitlement entitlement)
                {
                    LicenseManager.CurrentUser.entitlement = entitlement;
                    var yes = LicenseStatus.Expired;

                    // A product code whose ninth character is 'T' gives Trialing, any other ninth
                    // character gives Active, and a null or shorter code stays Expired.
                    var productCode = entitlement.metadata.product_code;
                    if (productCode is not null && productCode.Length > 8)
                        yes = productCode[8] == 'T' ? LicenseStatus.Trialing : LicenseStatus.Active;

                    LicenseManager.License = new LicenseInfo { Status = yes, NoFloatingSeatsAvailable = false };
                }
                else if (entOrLicense is LicenseInfo licenseInfo)
                {
                    LicenseManager.License = licenseInfo;
                }
                else
                {
                    // CurrentUser keeps its session, but License is left unchanged.
                    AuthActionResult = Result<AuthAction>.CreateSuccessfulResult(AuthAction.Login);
                    Dispatcher.Invoke(() => Close());
                    return;
                }

                Dispatcher.Invoke(() =>
                {
                    // If a logout page finished earlier in this window, the result already holds
                    // Logout, so the combined LogoutThenLogin is reported.
                    if (AuthActionResult != null && AuthActionResult.Value == AuthAction.Logout)
                        AuthActionResult = Result<AuthAction>.CreateSuccessfulResult(AuthAction.LogoutThenLogin);
                    else
                        AuthActionResult = Result<AuthAction>.CreateSuccessfulResult(AuthAction);
                    Close();
                });
            }
        }

        private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Any source URL containing "logout" counts as a finished sign-out.
            if (webView.Source.ToString().Contains("logout"))
            {
                AuthActionResult = Result<AuthAction>.CreateSuccessfulResult(AuthAction.Logout);
                Dispatcher.Invoke(() => Close());
            }

            // The first finished navigation swaps the loading text for the browser.
            if (LoadingText.Visibility != Visibility.Collapsed)
                LoadingText.Visibility = Visibility.Collapsed;

            if (webView.Visibility != Visibility.Visible)
                webView.Visibility = Visibility.Visible;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribe event handlers to avoid memory leaks.
            webView.NavigationStarting -= OnNavigationStarting;
            webView.NavigationCompleted -= OnNavigationCompleted;
            base.OnClosed(e);
        }
    }
}
