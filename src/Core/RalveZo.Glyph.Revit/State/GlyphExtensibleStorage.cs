using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace RalveZo.Glyph.Revit.State;

/// <summary>
/// Stores one serialized task string per element under a fixed extensible storage schema.
/// </summary>
public static class GlyphExtensibleStorage
{
    /// <summary>
    /// Entities are found by this GUID, so changing it leaves data written under the old GUID
    /// unreadable here. A schema with this GUID must keep the same definition.
    /// </summary>
    private static readonly Guid Guid = new("02e2c4de-8f6a-40b0-9768-cb281ae530c4");
    private const string SchemaName = "GlyphExtensibleStorageSchema";
    private const string Documentation = "Storage Location for Glyph Tasks";
    internal const string GlyphTasksFieldName = "GlyphTasksField";

    private static Schema? _glyphExtensibleStorageSchema;

    private static Schema GlyphExtensibleStorageSchema
    {
        // The schema is looked up on every access, so one already in the session is reused. It is
        // created only when absent.
        get
        {
            // Look up to see if a Schema already exists in the Revit Session 
            _glyphExtensibleStorageSchema = Schema.Lookup(Guid);

            // If the Schema does not Exists, create it.
            if (_glyphExtensibleStorageSchema is null)
            {
                // Configure the Schema 
                var schemaGuid = Guid;
                var schemaBuilder = new SchemaBuilder(schemaGuid);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                schemaBuilder.SetSchemaName(SchemaName);
                schemaBuilder.SetDocumentation(Documentation);

                // First Field for Serialized Task Json String
                schemaBuilder.AddSimpleField(GlyphTasksFieldName, typeof(string));

                // Create the Schema in the Session 
                _glyphExtensibleStorageSchema = schemaBuilder.Finish();
            }

            return _glyphExtensibleStorageSchema;
        }
    }

    // Extension Method to easily Grab Glyph Storage Field Value from Revit Element.
    public static string GetGlyphItemsField(this Element element) =>
        GetGlyphSchemaFieldValue(element, GlyphTasksFieldName);

    /// <summary>
    /// GetEntity returns an entity without a schema when the element stores no data under this
    /// schema.
    /// </summary>
    public static bool HasGlyphSchema(this Element element) =>
        element.GetEntity(GlyphExtensibleStorageSchema).Schema is not null;

    // Extension Method to Query a Field Value from a Revit Element's Schema.
    private static string GetGlyphSchemaFieldValue(this Element element, string fieldName)
    {
        // Lookup Specific Field from Name
        var glyphExtensibleStorageSchemaField = GlyphExtensibleStorageSchema.GetField(fieldName);

        // Get Element Entity from Schema
        var glyphExtensibleStorageSchemaEntity = element.GetEntity(GlyphExtensibleStorageSchema);

        // Pull Field Value from Entity
        var glyphExtensibleStorageSchemaFieldValue = glyphExtensibleStorageSchemaEntity.Get<string>(glyphExtensibleStorageSchemaField);

        return glyphExtensibleStorageSchemaFieldValue;
    }

    // Extension Method to Easily Set Key and Value String in Glyph Task Storage Field 
    public static Element SetSchemaEntity(this Element element, string fieldname, string fieldValue)
    {
        // Create a new Storage Entity from Existing Storage Schema
        var glyphExtensibleStorageSchemaEntity = new Entity(GlyphExtensibleStorageSchema);

        // Set the Schema Entity Field Value
        glyphExtensibleStorageSchemaEntity.Set(GlyphExtensibleStorageSchema.GetField(fieldname), fieldValue);

        // Set the Entity on the Element
        element.SetEntity(glyphExtensibleStorageSchemaEntity);

        return element;
    }
}
