/*
 * A room entry that keeps the room number beside the name, which is stored as the base element
 * name; identity rests on the element id alone.
 */
namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class RoomViewModel : ElementViewModel
    {
        #region Properties, Indexers

        public string RoomName
        {
            get { return ElementName; }
        }

        public string RoomNumber { get; }

        public string DisplayName
        {
            // Number 101 and name Office give "101, Office"; a null part is concatenated as empty
            // text.
            get => (RoomNumber + ", " + RoomName);
        }

        #endregion Properties, Indexers

        #region Constructors

        public RoomViewModel(int elementId, string roomName, string roomNumber, string uniqueId)
            : base(elementId, uniqueId, roomName)
        {
            RoomNumber = roomNumber;
        }

        #endregion Constructors

        #region Overridden Methods

        public override string ToString()
        {
            return this.RoomName;
        }

        /// <summary>
        /// Only ElementId is compared, and GetHashCode returns the same id, so a renamed or
        /// renumbered room still matches its older entry.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is RoomViewModel item)
                return this.ElementId == item.ElementId;
            return false;
        }

        public override int GetHashCode()
        {
            return this.ElementId;
        }

        #endregion Overridden Methods
    }
}
