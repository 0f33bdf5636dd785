// Stand-in for Catel.Core 4 (not served): Argument.
using System;
using System.Linq.Expressions;

namespace Catel
{
    public static class Argument
    {
        public static void IsNotNull(string paramName, object paramValue)
        {
            if (paramValue == null) throw new ArgumentNullException(paramName);
        }

        public static void IsNotNull<T>(Expression<Func<T>> expression)
            => IsNotNull(((MemberExpression)expression.Body).Member.Name, expression.Compile()());
    }
}
