// Stand-in for Catel.Core 4 (not served): PropertyData.
using System;

namespace Catel.Data
{
    public class PropertyData
    {
        internal PropertyData(string name, Type type, Func<object> createDefaultValue, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler)
        {
            Name = name; Type = type; CreateDefaultValue = createDefaultValue; PropertyChangedEventHandler = propertyChangedEventHandler;
        }

        public string Name { get; }
        public Type Type { get; }
        internal Func<object> CreateDefaultValue { get; }
        internal EventHandler<AdvancedPropertyChangedEventArgs> PropertyChangedEventHandler { get; }
    }
}
