/*
 * The base for view models, giving them change notification and a shared command that closes a
 * window.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel;
using Jalvivex.UI.Commands;

namespace Jalvivex.UI.ViewModel
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private RelayCommand<Window> _closeCommand;
        /// <summary>
        /// Created on first access; a null window argument is ignored.
        /// </summary>
        public RelayCommand<Window> CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand<Window>(wnd => wnd?.Close()));

        /// <summary>
        /// Returns false and raises nothing when the value equals the field; otherwise stores it
        /// and notifies. CallerMemberName fills in the calling property's name.
        /// </summary>
        public virtual bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(value, field))
            {
                return false;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises a notice without any equality check, for properties with no backing field set
        /// through SetField.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
