/*
 * Points a draw box at one element by its EvolveElementId, anchored at the centre unless set
 * otherwise. Id is serialized even though its setter is private.
 */
namespace RalveZo.Revit.Sheets.SchemaDesign;
using Common.Enums.Geometry;
using Common.Identity;
using Common.Structs;
using RalveZo.Revit.Sheets.SchemaDesign.Base;
using Newtonsoft.Json;

    [JsonObject]
    public class SchemaViewItem : ISchemaViewItem
    {
        [JsonProperty]
        public EvolveElementId Id { get; private set; }
        public AnchorPoint AnchorPoint { get; set; } = AnchorPoint.Center;

        [JsonConstructor]
        private SchemaViewItem() { }

        public SchemaViewItem(EvolveElementId id)
        {
            Id = id;
        }
    }
