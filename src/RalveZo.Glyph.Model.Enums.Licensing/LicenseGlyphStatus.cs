namespace RalveZo.Glyph.Model.Enums.Licensing
{
    /// <summary>
    /// The licence state the Glyph UI shows.
    /// </summary>
    public enum LicenseGlyphStatus
    {
        None,
        Active,
        Trialing,
        Expired
    }
}
