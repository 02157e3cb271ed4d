namespace RalveZo.Licensing.DotNet
{
    /// <summary>
    /// The products the licence server knows.
    /// </summary>
    public enum ProductIds
    {
        Glyph = 1
    }

    /// <summary>
    /// What the customer portal window is asked to do, and what it reports back.
    /// </summary>
    public enum AuthAction
    {
        Login,
        Logout,
        LogoutThenLogin
    }
}
