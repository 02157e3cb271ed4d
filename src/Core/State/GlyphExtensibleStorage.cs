using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Linq;

namespace RalveZo.Glyph.Core.State
{
    /// <summary>
    /// Keeps one string field per element in Revit extensible storage under a fixed schema.
    /// </summary>
    public static class GlyphExtensibleStorage
    {
        /// <summary>
        /// This GUID identifies the stored data in saved documents. Changing it leaves existing
        /// data unreadable through this class.
        /// </summary>
        static readonly Guid Guid = new Guid("02e2c4de-8f6a-40b0-9768-cb281ae530c4");
        private static Schema _glyphExtensibleStorageSchema;
        private const string SchemaName = "GlyphExtensibleStorageSchema";
        private const string Documentation = "Storage Location for Glyph Tasks";
        internal const string GlyphTasksFieldName = "GlyphTasksField";

        /// <summary>
        /// Gets or creates the schema for Glyph Extensible Storage
        /// </summary>
        private static Schema GlyphExtensibleStorageSchema
        {
            get
            {
                // Looked up on every access, so the static field is overwritten each time rather
                // than serving as a cache.
                _glyphExtensibleStorageSchema = Schema.Lookup(Guid);

                if (_glyphExtensibleStorageSchema is null)
                {
                    var guid = Guid;
                    // A schema can't be redefined under the same GUID once built, so changing the
                    // fields needs a new GUID.
                    var schemaBuilder = new SchemaBuilder(guid);
                    // Public access lets any add-in read and write this data.
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetSchemaName(SchemaName);
                    schemaBuilder.SetDocumentation(Documentation);
                    schemaBuilder.AddSimpleField(GlyphTasksFieldName, typeof(string));
                    _glyphExtensibleStorageSchema = schemaBuilder.Finish();
                }

                return _glyphExtensibleStorageSchema;
            }
        }

        /// <summary>
        /// Gets the Glyph Tasks field value from an element's extensible storage
        /// </summary>
        /// <param name="element">The element to query</param>
        /// <returns>The Glyph Tasks field value, or null if not found</returns>
        public static string GetGlyphTasksField(this Element element)
        {
            return element.GetGlyphSchemaFieldValue(GlyphTasksFieldName);
        }

        /// <summary>
        /// Gets a field value from an element's extensible storage
        /// </summary>
        /// <param name="element">The element to query</param>
        /// <param name="fieldName">The name of the field to retrieve</param>
        /// <returns>The field value</returns>
        private static string GetGlyphSchemaFieldValue(this Element element, string fieldName)
        {
            Field schemaField = GlyphExtensibleStorageSchema.GetField(fieldName);
            Entity entity = element.GetEntity(GlyphExtensibleStorageSchema);
            // Elements that never had this schema set return an invalid entity. They yield null
            // instead of a read attempt.
            if (!entity.IsValid())
            {
                return null;
            }
            return entity.Get<string>(schemaField);
        }

        /// <summary>
        /// Sets a schema entity on an element with the specified field name and value
        /// </summary>
        /// <param name="element">The element to set the entity on</param>
        /// <param name="fieldname">The field name</param>
        /// <param name="fieldValue">The field value</param>
        /// <returns>The modified element</returns>
        public static Element SetSchemaEntity(this Element element, string fieldname, string fieldValue)
        {
            // A new Entity replaces any existing one for this schema on the element. Revit
            // requires an open transaction for SetEntity.
            Entity entity = new Entity(GlyphExtensibleStorageSchema);
            entity.Set<string>(GlyphExtensibleStorageSchema.GetField(fieldname), fieldValue);
            element.SetEntity(entity);
            return element;
        }
    }
}
