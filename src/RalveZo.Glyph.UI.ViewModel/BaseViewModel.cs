using System;

namespace RalveZo.Glyph.UI.ViewModel
{
    public partial class BaseViewModel
    {
        /// <summary>Who this view model is: two view models are equal when they have the same id.</summary>
        public Guid ViewModelGuid { get; protected set; }
    }
}
