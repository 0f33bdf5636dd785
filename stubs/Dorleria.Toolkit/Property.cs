// Stand-in for the maker's Dorleria.Toolkit (not public): Property.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Dorleria.Toolkit.Extensions
{
    public static class Property
    {
        /// <summary>True when the event names the property the expression reads (a boxing conversion is looked through).</summary>
        public static bool Equals<T>(PropertyChangedEventArgs e, Expression<Func<T, object>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return e.PropertyName == ((MemberExpression)body).Member.Name;
        }
    }
}
