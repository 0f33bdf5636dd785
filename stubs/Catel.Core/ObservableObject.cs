// Stand-in for Catel.Core 4 (not served): ObservableObject.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Catel.Data
{
    [Serializable]
    public class ObservableObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<TProperty>(Expression<Func<TProperty>> propertyExpression)
            => RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);

        protected void RaisePropertyChanged(string propertyName) => RaisePropertyChanged(propertyName, null, null);

        internal virtual void RaisePropertyChanged(string propertyName, object oldValue, object newValue)
            => OnPropertyChanged(new AdvancedPropertyChangedEventArgs(this, propertyName, oldValue, newValue));

        protected virtual void OnPropertyChanged(AdvancedPropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);
    }
}
