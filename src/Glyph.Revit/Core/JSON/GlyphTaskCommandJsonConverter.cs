/*
 * Turns a JSON object whose "$type" string names a known Glyph command into a new instance of that
 * command class, for Newtonsoft.Json to use wherever an IGlyphExternalCommand is expected.
 * Matching is by substring, so namespace-qualified type names also match. Only the type name is
 * used, and the returned command keeps its default state. Writing is switched off, so
 * serialization of these commands falls back to the serializer's default handling.
 */
using Autodesk.Revit.UI;
using RalveZo.Glyph.Model.Commands;
using RalveZo.Glyph.Revit.Commands.Dimensions;
using RalveZo.Glyph.Revit.Commands.Sheets;
using RalveZo.Glyph.Revit.Commands.Tags;
using RalveZo.Glyph.Revit.Commands.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace RalveZo.Glyph.Core.JSON
{
    public class GlyphTaskCommandJsonConverter : JsonConverter
    {
        /// <summary>
        /// Matches the interface itself and any type that implements it.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(IGlyphExternalCommand).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the whole object moves the reader past it, so the reader stays in step even
            // when null is returned.
            var jsonObject = JObject.Load(reader);
            // With "$type" set to "RalveZo.Glyph.Revit.Commands.Tags.TagViewsByCategoryCommand",
            // only the TagViewsByCategoryCommand test below matches.
            var commandType = jsonObject["$type"]?.ToString();

            // A missing "$type" gives null rather than an exception.
            if (commandType == null)
            {
                return null;
            }

            if (commandType.Contains("CreateViewsByLevelCommand"))
            {
                return new CreateViewsByLevelCommand();
            }
            else if (commandType.Contains("CreateViewsByRoomCommand"))
            {
                return new CreateViewsByRoomCommand();
            }
            else if (commandType.Contains("CreateViewsByScopeBoxCommand"))
            {
                return new CreateViewsByScopeBoxCommand();
            }
            else if (commandType.Contains("CreateViewsByCategoryCommand"))
            {
                return new CreateViewsByCategoryCommand();
            }
            else if (commandType.Contains("SheetCreationCommand"))
            {
                return new SheetCreationCommand();
            }
            else if (commandType.Contains("SheetCreationGenericCommand"))
            {
                return new SheetCreationGenericCommand();
            }
            else if (commandType.Contains("CreateLegendsByCategoryCommand"))
            {
                return new CreateLegendsByCategoryCommand();
            }
            else if (commandType.Contains("SheetImportCommand"))
            {
                return new SheetImportCommand();
            }
            else if (commandType.Contains("SheetPackCommand"))
            {
                return new SheetPackCommand();
            }
            else if (commandType.Contains("TagViewsByCategoryCommand"))
            {
                return new TagViewsByCategoryCommand();
            }
            else if (commandType.Contains("DimensionViewsByCategoryCommand"))
            {
                return new DimensionViewsByCategoryCommand();
            }
            else if (commandType.Contains("CreateViewsByAssemblyCommand"))
            {
                return new CreateViewsByAssemblyCommand();
            }
            else if(commandType.Contains("SheetCreationAssemblyCommand"))
            {
                return new SheetCreationAssemblyCommand();
            }




            // A type name that matches none of the tests above also yields null.
            return null;
        }

        /// <summary>
        /// Setting this to false makes the serializer skip this converter when writing, so
        /// WriteJson is never reached from there.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
