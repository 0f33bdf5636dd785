// Stand-in for Catel.Core 4 (not served): AdvancedPropertyChangedEventArgs.
using System.ComponentModel;

namespace Catel.Data
{
    public class AdvancedPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public AdvancedPropertyChangedEventArgs(object originalSender, string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            OriginalSender = originalSender; OldValue = oldValue; NewValue = newValue;
        }

        public object OriginalSender { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }
}
