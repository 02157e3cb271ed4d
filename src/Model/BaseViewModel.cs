/*
 * Base class for view models that supplies PropertyChanged and gives each instance a new Guid at
 * construction. Equality and hash code both rest on that Guid, so two instances count as equal
 * only when they carry the same ViewModelGuid.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalveZo.Glyph.UI.ViewModel
{
    public partial class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public override int GetHashCode()
        {
            return ViewModelGuid.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // For null or a non-BaseViewModel, the argument becomes a null Guid?, and the result
            // is false.
            return ViewModelGuid.Equals((obj as BaseViewModel)?.ViewModelGuid);

        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }

        public BaseViewModel()
        {
            ViewModelGuid = System.Guid.NewGuid();
        }
    }

}
