/*
 * Builds a new Revit document for each test that asks for one. The constructor runs one
 * transaction that makes a level at elevation 0, four walls enclosing a 20 by 10 ft rectangle, and
 * a room at (5, 5) inside it. The properties expose these elements, and TypeOf looks up view
 * family types.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace RalveZo.Glyph.Tests
{
    /// <summary>
    /// A small Revit project built through the API, as a test inside Revit would: one level, four walls round a 20 x 10 ft room.
    /// </summary>
    public class RevitModel
    {
        public RevitModel()
        {
            Application = new Application();
            Document = new Document(Application, "Test Project");
            using (var t = new Transaction(Document, "Build"))
            {
                t.Start();
                Level = Level.Create(Document, 0);
                var corners = new[] { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 10, 0), new XYZ(0, 10, 0) };
                // The (i + 1) % 4 index closes the loop: for i = 3 the wall runs from (0, 10) back
                // to (0, 0).
                Walls = Enumerable.Range(0, 4).Select(i => Wall.Create(Document, Line.CreateBound(corners[i], corners[(i + 1) % 4]), Level.Id, false)).ToList();
                Room = Document.Create.NewRoom(Level, new UV(5, 5));
                t.Commit();
            }
        }

        public Application Application { get; }
        public Document Document { get; }
        public Level Level { get; }
        public IList<Wall> Walls { get; }
        public Room Room { get; }

        /// <summary>
        /// Takes the first type of the given family; First throws if the document has none.
        /// </summary>
        public ElementId TypeOf(ViewFamily family) =>
            new FilteredElementCollector(Document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().First(t => t.ViewFamily == family).Id;
    }
}
