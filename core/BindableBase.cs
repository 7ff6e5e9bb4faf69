/*
 * Base class for bindable objects: SetProperty stores a new value and raises PropertyChanged
 * through the virtual OnPropertyChanged, so a subclass that overrides it sees every change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixdalin.MapView.Core.Annotations;

namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// Implements <see cref="INotifyPropertyChanged"/> for view models and bindable models.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field to the value when they differ (default equality comparer) and raises
        /// PropertyChanged. Returns true when the value changed, false when it was already equal.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
