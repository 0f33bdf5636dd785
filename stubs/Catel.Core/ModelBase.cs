// Stand-in for Catel.Core 4 (not served): ModelBase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Catel.Data
{
    /// <summary>
    /// Keeps each instance's registered property values in a dictionary, finding the PropertyData
    /// of a type and its base types through their static fields and caching them per type.
    /// </summary>
    [Serializable]
    public class ModelBase : ObservableObject
    {
        private static readonly Dictionary<Type, Dictionary<string, PropertyData>> s_properties = new Dictionary<Type, Dictionary<string, PropertyData>>();
        private readonly Dictionary<string, PropertyData> _properties;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private ValidationContext _validationContext = new ValidationContext(new List<IValidationResult>());

        protected ModelBase()
        {
            _properties = GetProperties(GetType());
            foreach (var property in _properties.Values)
                _values[property.Name] = property.CreateDefaultValue?.Invoke() ?? (property.Type.IsValueType ? Activator.CreateInstance(property.Type) : null);
        }

        /// <summary>
        /// This constructor ignores info, so deserialization restores no saved values and every
        /// property keeps its default, unlike Catel, which reads the serialized property values
        /// back.
        /// </summary>
        protected ModelBase(SerializationInfo info, StreamingContext context) : this()
        {
        }

        protected bool SuspendValidation { get; set; }

        /// <summary>
        /// In this stub includeInSerialization, and in the longer overloads includeInBackup and
        /// setParent, are accepted but ignored, unlike Catel, where they decide whether a property
        /// is serialized or backed up.
        /// </summary>
        protected static PropertyData RegisterProperty(string name, Type type, object defaultValue = null, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true)
            => new PropertyData(name, type, defaultValue == null ? null : () => defaultValue, propertyChangedEventHandler);

        protected static PropertyData RegisterProperty(string name, Type type, Func<object> createDefaultValue, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true)
            => new PropertyData(name, type, createDefaultValue, propertyChangedEventHandler);

        protected static PropertyData RegisterProperty<TValue>(string name, Type type, TValue defaultValue, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler = null, bool includeInSerialization = true)
            => new PropertyData(name, type, defaultValue == null ? null : () => defaultValue, propertyChangedEventHandler);

        protected static PropertyData RegisterProperty<TValue>(string name, Type type, TValue defaultValue, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler, bool includeInSerialization, bool includeInBackup, bool setParent = true)
            => RegisterProperty<TValue>(name, type, defaultValue, propertyChangedEventHandler);

        protected static PropertyData RegisterProperty<TValue>(string name) => RegisterProperty(name, typeof(TValue));

        protected static PropertyData RegisterProperty(string name, Type type, Func<object> createDefaultValue, bool includeInSerialization, bool includeInBackup = true, bool setParent = true)
            => RegisterProperty(name, type, createDefaultValue, (EventHandler<AdvancedPropertyChangedEventArgs>)null);

        protected static PropertyData RegisterProperty(string name, Type type, object defaultValue, bool includeInSerialization, bool includeInBackup = true, bool setParent = true)
            => RegisterProperty(name, type, defaultValue, (EventHandler<AdvancedPropertyChangedEventArgs>)null);

        protected static PropertyData RegisterProperty(string name, Type type, object defaultValue, EventHandler<AdvancedPropertyChangedEventArgs> propertyChangedEventHandler, bool includeInSerialization, bool includeInBackup = true, bool setParent = true)
            => RegisterProperty(name, type, defaultValue, propertyChangedEventHandler);

        public bool IsPropertyRegistered(string name) => _properties.ContainsKey(name);

        protected TValue GetValue<TValue>(PropertyData property) => GetValue<TValue>(property.Name);

        protected TValue GetValue<TValue>(string propertyName) => _values[propertyName] is TValue value ? value : default;

        protected void SetValue(PropertyData property, object value) => SetValue(property.Name, value);

        protected void SetValue(string propertyName, object value)
        {
            var oldValue = _values[propertyName];
            if (Equals(oldValue, value) && !AlwaysInvokeNotifyChanged) return;
            _values[propertyName] = value;
            RaisePropertyChanged(propertyName, oldValue, value);
        }

        /// <summary>Raises the change (and runs the property's registered handler) even when the value set equals the old one.</summary>
        protected bool AlwaysInvokeNotifyChanged { get; set; }

        /// <summary>A registered property's handler runs on every change raised for it, also when raised by name.</summary>
        internal override void RaisePropertyChanged(string propertyName, object oldValue, object newValue)
        {
            if (oldValue == null && newValue == null && _values.TryGetValue(propertyName, out var current)) oldValue = newValue = current;
            if (_properties.TryGetValue(propertyName, out var property))
                property.PropertyChangedEventHandler?.Invoke(this, new AdvancedPropertyChangedEventArgs(this, propertyName, oldValue, newValue));
            base.RaisePropertyChanged(propertyName, oldValue, newValue);
        }

        /// <summary>Models are equal when they are of one type and their registered properties hold equal values.</summary>
        public override bool Equals(object obj) =>
            obj is ModelBase other && other.GetType() == GetType() && _values.All(p => Equals(p.Value, other._values[p.Key]));

        public override int GetHashCode() => GetType().GetHashCode();

        /// <summary>Runs the field and business-rule validation (skipped while validation is suspended, unless forced).</summary>
        public void Validate(bool force = false)
        {
            if (SuspendValidation && !force) return;
            var fields = new List<IFieldValidationResult>();
            var rules = new List<IBusinessRuleValidationResult>();
            ValidateFields(fields);
            ValidateBusinessRules(rules);
            _validationContext = new ValidationContext(fields.Cast<IValidationResult>().Concat(rules).ToList());
        }

        public IValidationContext GetValidationContext() => _validationContext;

        protected virtual void ValidateFields(List<IFieldValidationResult> validationResults) { }

        protected virtual void ValidateBusinessRules(List<IBusinessRuleValidationResult> validationResults) { }

        private static Dictionary<string, PropertyData> GetProperties(Type type)
        {
            lock (s_properties)
            {
                if (s_properties.TryGetValue(type, out var properties)) return properties;
                properties = new Dictionary<string, PropertyData>();
                for (var t = type; t != null; t = t.BaseType)
                    foreach (var field in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.FieldType == typeof(PropertyData) && field.GetValue(null) is PropertyData data && !properties.ContainsKey(data.Name))
                            properties[data.Name] = data;
                return s_properties[type] = properties;
            }
        }
    }
}
