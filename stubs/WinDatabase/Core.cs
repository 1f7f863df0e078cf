// Replacement for WinDatabase.Core, part of the maker's local database library: the base class of
// the models, which tells its table when a row changes, and the model interface.
using System.Collections.Generic;
using System.ComponentModel;

namespace WinDatabase.Core
{
    public interface IModel { }

    public class PropertyChangedCore : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(T value, ref T field, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
