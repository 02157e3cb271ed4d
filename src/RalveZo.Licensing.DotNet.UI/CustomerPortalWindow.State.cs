using RalveZo.Licensing.DotNet.Models;

namespace RalveZo.Licensing.DotNet.UI
{
    public partial class CustomerPortalWindow
    {
        public LicenseStateManager LicenseManager { get; }
        public AuthAction AuthAction { get; }

        /// <summary>
        /// What the portal did: the action that succeeded, or why it failed. Null while the window is open.
        /// </summary>
        public Result<AuthAction> AuthActionResult { get; set; }
    }
}
