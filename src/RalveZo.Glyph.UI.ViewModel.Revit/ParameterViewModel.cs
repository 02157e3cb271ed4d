/*
 * Describes one parameter of a category: its access flags and storage type, with the values a user
 * can pick for it. Equality and hash both use ParameterId alone, so two instances with the same id
 * count as one in sets, dictionaries and Contains, whatever their name or category.
 */
using System.Collections.Generic;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.UI.ViewModel.Revit
{
    /// <summary>
    /// A parameter of a category's elements, with the values the user can pick for it.
    /// </summary>
    public class ParameterViewModel : BaseViewModel
    {
        public ParameterViewModel(int categoryEnum, string parameterName, int parameterId, bool userModifiable, bool isReadOnly, bool isInstance, StorageType storageType)
        {
            CategoryEnum = categoryEnum;
            ParameterName = parameterName;
            ParameterId = parameterId;
            UserModifiable = userModifiable;
            IsReadOnly = isReadOnly;
            IsInstance = isInstance;
            StorageType = storageType;
        }

        public int CategoryEnum { get; }
        public string ParameterName { get; }
        public int ParameterId { get; }
        public bool UserModifiable { get; }
        public bool IsReadOnly { get; }
        public bool IsInstance { get; }
        public StorageType StorageType { get; }
        public List<string> UserInputValueOptions { get; set; } = new List<string>();

        /// <summary>
        /// Lets a list or combo box show the parameter by its name.
        /// </summary>
        public override string ToString() => ParameterName;

        /// <summary>The same parameter, whichever view model shows it.</summary>
        public override bool Equals(object obj) => obj is ParameterViewModel other && other.ParameterId == ParameterId;

        /// <summary>
        /// Matches Equals, which compares only the id; change both together or hashed lookups
        /// break.
        /// </summary>
        public override int GetHashCode() => ParameterId;
    }
}
