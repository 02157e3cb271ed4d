// Stand-in for Revit's API (RevitAPI.dll): extensible storage. Schemas live for the session; entities are stored on elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public class Field
    {
        /// <summary>
        /// The value type is dropped, so Entity.Set takes a value of any type for this field; Revit
        /// throws when the value's type does not match the field's type.
        /// </summary>
        internal Field(string name, Type valueType) { FieldName = name; }
        public string FieldName { get; }
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Session = new Dictionary<Guid, Schema>();
        internal Schema(Guid guid, string name, IEnumerable<Field> fields) { GUID = guid; SchemaName = name; _fields = fields.ToList(); }
        private readonly List<Field> _fields;
        public Guid GUID { get; }
        public string SchemaName { get; }
        public string Documentation { get; internal set; }
        public static Schema Lookup(Guid guid) { lock (Session) return Session.TryGetValue(guid, out var s) ? s : null; }
        internal static Schema Register(Schema schema) { lock (Session) { if (Session.TryGetValue(schema.GUID, out var existing)) return existing; Session[schema.GUID] = schema; return schema; } }
        public Field GetField(string name) => _fields.FirstOrDefault(f => f.FieldName == name);
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly List<Field> _fields = new List<Field>();
        private string _name, _documentation;
        public SchemaBuilder(Guid guid) { _guid = guid; }
        /// <summary>
        /// The access level is ignored in this stub, so entities are never restricted on read or
        /// write, whereas Revit enforces the read and write access levels of a schema.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetSchemaName(string name) { _name = name; return this; }
        public SchemaBuilder SetDocumentation(string documentation) { _documentation = documentation; return this; }
        public FieldBuilder AddSimpleField(string name, Type valueType) { _fields.Add(new Field(name, valueType)); return new FieldBuilder(); }
        public Schema Finish() => Schema.Register(new Schema(_guid, _name, _fields) { Documentation = _documentation });
    }

    public class FieldBuilder
    {
        public FieldBuilder SetDocumentation(string documentation) => this;
    }

    /// <summary>The values of one schema's fields on one element. An entity without a schema is what an element without one returns.</summary>
    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        internal Entity(Entity other) { Schema = other.Schema; foreach (var kv in other._values) _values[kv.Key] = kv.Value; }
        public Schema Schema { get; }
        /// <summary>
        /// No check is made that the field belongs to this entity's schema, unlike Revit, which
        /// throws for such a field or for an entity that has no schema.
        /// </summary>
        public T Get<T>(Field field) => _values.TryGetValue(field.FieldName, out var v) ? (T)v : default;
        public T Get<T>(string fieldName) => _values.TryGetValue(fieldName, out var v) ? (T)v : default;
        public void Set<T>(Field field, T value)
        {
            if (Schema == null || Schema.GetField(field.FieldName) == null) throw new Exceptions.ArgumentException("The field is not in the entity's schema.");
            _values[field.FieldName] = value;
        }
        public void Set<T>(string fieldName, T value) => Set(Schema.GetField(fieldName), value);
    }
}

namespace Autodesk.Revit.DB
{
    using Autodesk.Revit.DB.ExtensibleStorage;

    /// <summary>An element that exists only to carry extensible storage.</summary>
    public class DataStorage : Element
    {
        private DataStorage() : base(BuiltInCategory.INVALID) { }
        public static DataStorage Create(Document document) => document.AddElement(new DataStorage());
    }
}
