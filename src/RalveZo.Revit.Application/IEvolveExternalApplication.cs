namespace RalveZo.Revit.Application
{
    /// <summary>
    /// An external application built on <see cref="EvolveExternalApplication"/>.
    /// </summary>
    public interface IEvolveExternalApplication
    {
    }
}
