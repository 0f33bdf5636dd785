using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NetExam.Theory.Entities
{
    /// <summary>
    /// Класс, существенно упрощающий описание всякого
    /// рода данных. По сути, наследуя его, объект уже
    /// имеет в себе все, что нужно для фреймворка WPF.
    /// Такой объект может использоваться всюду, где
    /// требуется INotifyPropertyChanged.
    /// </summary>
    public class ObservableEntity : INotifyPropertyChanged
    {
        // событие уведомления об изменении
        public event PropertyChangedEventHandler PropertyChanged;
        // метод уведомленния
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
