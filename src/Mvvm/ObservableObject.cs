/*
 * Base for bindable objects: every change notification goes through OnPropertyChanged, which
 * raises PropertyChanged with this object as sender. Derived classes either raise by name or by
 * expression, or use SetProperty to store a value and notify in one step.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace SetupLib.Mvvm
{
    [Serializable]
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Handlers are left out of serialization, so subscribers are not serialized along with the
        /// object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            string propertyName = PropertySupport.ExtractPropertyName(propertyExpression);
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void SetProperty(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When a property setter calls this without a name, CallerMemberName supplies that
        /// property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T fieldReference, T newValue, [CallerMemberName] string propertyName = null)
        {
            return this.SetProperty<T>(ref fieldReference, newValue, true, propertyName);
        }

        /// <summary>
        /// Returns whether the field changed. Example: with the field "A" and checkEqual true, a
        /// newValue of "A" returns false and raises nothing. A newValue of "B" stores it, raises
        /// PropertyChanged and returns true. With checkEqual false it always stores and raises.
        /// </summary>
        protected bool SetProperty<T>(ref T fieldReference, T newValue, bool checkEqual, string propertyName)
        {
            if (checkEqual && object.Equals(fieldReference, newValue))
            {
                return false;
            }

            fieldReference = newValue;
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            return true;
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            _ = TypeDescriptor.GetProperties(this)[propertyName];
        }
    }

}
