// Stand-in for the maker's Dorleria.Toolkit (not public): ObjectExtensions.
using System;

namespace Dorleria.Toolkit.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>Runs the action when the object is not null; returns the object.</summary>
        public static T Do<T>(this T obj, Action<T> action) where T : class
        {
            if (obj != null) action(obj);
            return obj;
        }

        /// <summary>The evaluator's result for a non-null object, else the failure value.</summary>
        public static TResult With<TInput, TResult>(this TInput obj, Func<TInput, TResult> evaluator) where TInput : class where TResult : class
            => obj == null ? null : evaluator(obj);

        public static TResult Return<TInput, TResult>(this TInput obj, Func<TInput, TResult> evaluator, TResult failureValue = default) where TInput : class
            => obj != null ? evaluator(obj) : failureValue;

        /// <summary>Runs the action when the object is a <typeparamref name="T"/>.</summary>
        public static void IfIsOfType<T>(this object obj, Action<T> action)
        {
            if (obj is T value) action(value);
        }

        public static string SafeTrim(this string value) => value?.Trim();
    }
}
