using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Interop;
using RalveZo.Licensing.DotNet.Models;
using RalveZo.Licensing.DotNet.Services;
using RalveZo.Licensing.DotNet.UI;

namespace RalveZo.Licensing.DotNet
{
    /// <summary>
    /// The user's licence in this session: who is logged in, what the server granted, and the services that keep the session alive.
    /// </summary>
    public class LicenseStateManager
    {
        private static readonly TimeSpan HeartbeatPeriod = TimeSpan.FromMinutes(5);
        private RefreshService _refreshService;
        private Timer _heartbeat;

        public LicenseStateManager(ProductIds productId, IntPtr windowHandle, string addinVersion, string revitVersion, LicensingUrlType urlType)
        {
            ProductId = productId;
            WindowHandle = windowHandle;
            AddinVersion = addinVersion;
            RevitVersion = revitVersion;
            UrlType = urlType;
        }

        public ProductIds ProductId { get; }
        public IntPtr WindowHandle { get; }
        public string AddinVersion { get; }
        public string RevitVersion { get; }
        public LicensingUrlType UrlType { get; }
        public ChaosUser CurrentUser { get; set; }
        public LicenseInfo License { get; set; }

        /// <summary>
        /// True only for a licence that is Active or Trialing.
        /// </summary>
        public bool HasValidLicense => License != null && (License.Status == LicenseStatus.Active || License.Status == LicenseStatus.Trialing);

        /// <summary>
        /// Asks the user to log in through the customer portal. False when no valid licence comes of it, or when no window can be shown.
        /// </summary>
        public bool LoginWithCustomerPortal()
        {
            Result<AuthAction> result;
            try
            {
                result = ShowCustomerPortal(AuthAction.Login);
            }
            catch (Exception)
            {
                return false;
            }
            if (result == null || !result.Success || !HasValidLicense)
                return false;
            StartHeartbeatAndRefreshServices();
            return true;
        }

        /// <summary>
        /// Logs the user out in the customer portal and forgets the licence.
        /// </summary>
        public void LogOutWithCustomerPortal()
        {
            EndHeartbeatAndRefreshServices();
            try
            {
                ShowCustomerPortal(AuthAction.Logout);
            }
            catch (Exception)
            {
                // no window here: the local logout below still holds
            }
            CurrentUser = null;
            License = null;
        }

        /// <summary>Keeps the session alive; a heartbeat or refresh the server refuses leaves no valid licence.</summary>
        public void StartHeartbeatAndRefreshServices()
        {
            EndHeartbeatAndRefreshServices();
            if (CurrentUser?.token == null || CurrentUser.session == null)
                return;
            _refreshService = new RefreshService(LicensingService.ChaosApiBaseUrl.GetUrl(UrlType), CurrentUser);
            _refreshService.Refused += () => License = null;
            _refreshService.Start();
            _heartbeat = new Timer(_ => SendHeartbeat(), null, HeartbeatPeriod, HeartbeatPeriod);
        }

        public void EndHeartbeatAndRefreshServices()
        {
            _heartbeat?.Dispose();
            _heartbeat = null;
            _refreshService?.Stop();
            _refreshService = null;
        }

        private async void SendHeartbeat()
        {
            var user = CurrentUser;
            if (user?.session == null) return;
            var result = await LicensingService.SendHeartbeat(user.session, user.token?.access_token, UrlType).ConfigureAwait(false);
            if (result.Success) user.session.last_heartbeat = DateTime.UtcNow;
            else License = null; // the server no longer holds the session valid
        }

        // The window is made in a method of its own: where WPF cannot load, the failure surfaces at this call.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Result<AuthAction> ShowCustomerPortal(AuthAction action)
        {
            var window = new CustomerPortalWindow(this, action);
            new WindowInteropHelper(window).Owner = WindowHandle;
            window.ShowDialog();
            return window.AuthActionResult;
        }
    }
}
