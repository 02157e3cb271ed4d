using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.Model.Settings.NamingScheme
{
    /// <summary>
    /// A part of a name: a parameter's value or a fixed text.
    /// </summary>
    public interface INamingUnit
    {
    }

    /// <summary>
    /// The value of one parameter of the named element.
    /// </summary>
    public class ParameterNamingUnit : INamingUnit
    {
        [JsonConstructor]
        public ParameterNamingUnit(int parameterId, string parameterName)
        {
            ParameterId = parameterId;
            ParameterName = parameterName;
        }

        public int ParameterId { get; }
        public string ParameterName { get; }
    }

    /// <summary>
    /// A fixed text, or a separator between the other units.
    /// </summary>
    public class UserNamingUnit : INamingUnit
    {
        [JsonConstructor]
        public UserNamingUnit(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
        public bool IsSeparator { get; set; }
    }

    /// <summary>
    /// How the elements a task makes are named: units read from the element the name is for, in order.
    /// </summary>
    public class NamingScheme
    {
        /// <summary>
        /// The id a naming unit uses for "Level - Name" when a name is made from a scope box and a level.
        /// </summary>
        public const int LevelNameParameterId = -1008000;

        [JsonProperty]
        private List<INamingUnit> namingUnits = new List<INamingUnit>();

        [JsonConstructor]
        private NamingScheme()
        {
        }

        public NamingScheme(int categoryEnum)
        {
            CategoryEnum = categoryEnum;
        }

        public int CategoryEnum { get; set; }
        public bool UseSeparators { get; set; }
        public bool AllCaps { get; set; }

        public IList<INamingUnit> GetNamingSchemeUnits() => namingUnits.ToList();

        public void UpdateNamingScheme(IList<INamingUnit> units) => namingUnits = units.ToList();

        public NamingScheme AddUserUnit(string value)
        {
            namingUnits.Add(new UserNamingUnit(value));
            return this;
        }

        public NamingScheme AddParameterUnit(int parameterId, string parameterName)
        {
            namingUnits.Add(new ParameterNamingUnit(parameterId, parameterName));
            return this;
        }

        public NamingScheme AddSeparator(string separator)
        {
            UseSeparators = true;
            namingUnits.Add(new UserNamingUnit(separator) { IsSeparator = true });
            return this;
        }

        /// <summary>
        /// The name for the elements: each parameter unit reads the first of them that has the parameter
        /// ("Level - Name" reads the level among them); separators are left out unless the scheme uses them.
        /// </summary>
        public string GetSettingString(params Element[] elements)
        {
            var sb = new StringBuilder();
            foreach (var unit in namingUnits)
            {
                switch (unit)
                {
                    case UserNamingUnit user when user.IsSeparator:
                        if (UseSeparators) sb.Append(user.Value);
                        break;
                    case UserNamingUnit user:
                        sb.Append(user.Value);
                        break;
                    case ParameterNamingUnit parameterUnit:
                        sb.Append(ReadParameter(elements, parameterUnit.ParameterId));
                        break;
                }
            }
            var name = sb.ToString();
            return AllCaps ? name.ToUpper() : name;
        }

        private static string ReadParameter(IEnumerable<Element> elements, int parameterId)
        {
            if (parameterId == LevelNameParameterId)
                return elements.OfType<Level>().FirstOrDefault()?.Name ?? string.Empty;
            foreach (var element in elements.Where(e => e != null))
            {
                var parameter = element.Parameters.Cast<Parameter>().FirstOrDefault(p => p.Id.Value == parameterId);
                if (parameter != null)
                    return parameter.AsString() ?? parameter.AsValueString() ?? string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// The default name of a task's output: the source element's name, a separator and the suffix.
        /// </summary>
        public static NamingScheme MakeDefaultNaming(TaskObject taskObject, string suffix)
        {
            var (_, nameParameterId, nameLabel) = NamingSchemeUtil.DefaultsFor(taskObject);
            return NamingSchemeUtil.CreateDefaultNamingSchemeSetting(taskObject)
                .AddParameterUnit(nameParameterId, nameLabel).AddSeparator(" - ").AddUserUnit(suffix);
        }
    }

    public static class NamingSchemeUtil
    {
        /// <summary>
        /// An empty scheme for the category of the task object.
        /// </summary>
        public static NamingScheme CreateDefaultNamingSchemeSetting(TaskObject taskObject) => new NamingScheme(DefaultsFor(taskObject).CategoryId);

        /// <summary>
        /// The category of a task object and the parameter that holds its name.
        /// </summary>
        internal static (int CategoryId, int NameParameterId, string NameLabel) DefaultsFor(TaskObject taskObject)
        {
            switch (taskObject)
            {
                case TaskObject.Level: return ((int)BuiltInCategory.OST_Levels, (int)BuiltInParameter.DATUM_TEXT, "Name");
                case TaskObject.Room: return ((int)BuiltInCategory.OST_Rooms, (int)BuiltInParameter.ROOM_NAME, "Name");
                case TaskObject.ScopeBox: return ((int)BuiltInCategory.OST_VolumeOfInterest, (int)BuiltInParameter.VOLUME_OF_INTEREST_NAME, "Name");
                case TaskObject.Sheet: return ((int)BuiltInCategory.OST_Sheets, (int)BuiltInParameter.SHEET_NAME, "Sheet Name");
                case TaskObject.Assembly: return ((int)BuiltInCategory.OST_Assemblies, (int)BuiltInParameter.ASSEMBLY_NAME, "Assembly Name");
                case TaskObject.View:
                case TaskObject.Legend: return ((int)BuiltInCategory.OST_Views, (int)BuiltInParameter.VIEW_NAME, "View Name");
                default: return (-1, (int)BuiltInParameter.ALL_MODEL_MARK, "Mark");
            }
        }
    }

    /// <summary>
    /// A filter on the rooms a room schedule lists.
    /// </summary>
    /// <summary>
    /// The filters of a schedule, handed to the web page.
    /// </summary>
    public class RoomScheduleSetFilter
    {
        public List<RoomScheduleFilter> Filters { get; set; } = new List<RoomScheduleFilter>();
    }

    public class RoomScheduleFilter
    {
        [JsonConstructor]
        private RoomScheduleFilter()
        {
        }

        public RoomScheduleFilter(string name, string value, bool includeRoomsWOvalues, Models.GlyphFilter filter = null)
        {
            ParameterFilterSelectedName = name;
            Value = value;
            RoomValuesChecked = includeRoomsWOvalues;
            Filter = filter;
        }

        public string ParameterFilterSelectedName { get; set; }
        public string Value { get; set; }
        public bool RoomValuesChecked { get; set; }
        public Models.GlyphFilter Filter { get; set; }
    }
}
