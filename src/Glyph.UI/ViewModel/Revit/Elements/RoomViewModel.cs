/*
 * Room item whose name is stored as the base ElementName, with the room number kept beside it.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class RoomViewModel : ElementViewModel
    {
        public string RoomName => ElementName;
        /// <summary>
        /// Room number "101" and name "Office" give "101, Office".
        /// </summary>
        public string DisplayName => $@"{RoomNumber}, {RoomName}";

        public RoomViewModel(string docName, int elementId, string roomName, string roomNumber, string uniqueId) : base(docName, elementId, uniqueId, roomName)
        {
            RoomNumber = roomNumber;
        }



        public override string ToString()
        {
            return RoomName;
        }



        /// <summary>
        /// Compares ElementId only. GetHashCode returns the same id, so equal rooms hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is RoomViewModel r)
                return ElementId == r.ElementId;
            return false;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
