namespace RalveZo.Common.Enums.Revit
{
    /// <summary>
    /// How high the crop of an interior elevation reaches.
    /// </summary>
    public enum RoomElevationHeight
    {
        RoomHeight,
        TopOfWall,
        BottomOfFloorOrRoof
    }
}
