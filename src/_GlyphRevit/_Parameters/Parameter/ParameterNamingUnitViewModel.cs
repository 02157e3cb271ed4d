/*
 * Represents one parameter as a unit of a naming scheme and keeps the parameter's category number
 * alongside it. The unit's name, id, text form and equality are all read through the held
 * ParameterViewModel.
 */
using System;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings;

namespace RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings.NamingUnits
{
    public class ParameterNamingUnitViewModel : NamingUnitViewModel
    {
        #region Private Fields

        private int _categoryEnum;
        private ParameterViewModel _parameter;

        #endregion

        #region Public Properties

        /// <summary>
        /// Copied once from the parameter in the constructor; the private setter means a later
        /// change of Parameter does not update it.
        /// </summary>
        public int CategoryEnum
        {
            get { return _categoryEnum; }
            private set
            {
                if (_categoryEnum == value)
                    return;

                _categoryEnum = value;

                OnPropertyChanged(nameof(CategoryEnum));
            }
        }
        
        public ParameterViewModel Parameter
        {
            get { return _parameter; }
            set
            {
                if (object.Equals(_parameter, value))
                    return;

                _parameter = value;

                // ParameterName and ParameterId are read from Parameter, so their change
                // notifications are raised here along with Parameter's own.
                OnPropertyChanged(nameof(ParameterName));
                OnPropertyChanged(nameof(ParameterId));
                OnPropertyChanged(nameof(Parameter));
            }
        }

        /// <summary>
        /// Both values are read through Parameter, so Parameter must be set.
        /// </summary>
        public string ParameterName => this.Parameter.ParameterName;
        public int ParameterId => this.Parameter.ParameterId;

        #endregion

        #region Constructors

        public ParameterNamingUnitViewModel(NamingSchemeViewModel parent, ParameterViewModel parameter)
            : base(parent)
        {
            this.CategoryEnum = parameter.CategoryEnum;
            this.Parameter = parameter;
        }

        #endregion

        #region Overrides
        
        public override string ToString()
        {
            return this.ParameterName;
        }

        /// <summary>
        /// Units are equal when their parameters are equal by ParameterViewModel.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ParameterNamingUnitViewModel && 
                ((ParameterNamingUnitViewModel) obj).Parameter.Equals(this.Parameter);
        }

        /// <summary>
        /// Hashing uses ParameterId, so it agrees with Equals only if equal parameters share an id.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ParameterId;
        }

        #endregion
    }
}
