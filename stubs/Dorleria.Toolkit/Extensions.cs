// Stand-in for Dorleria.Toolkit.Extensions: null-safe helpers (Do, Return, IfIsOfType, SafeTrim) and
// sequence helpers (Wrap, ForEach, Shuffle, GetRandomItem), Property.Equals (is a PropertyChanged about this property),
// Task.ContinueWith on the result.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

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
        public static TResult Return<TInput, TResult>(this TInput obj, Func<TInput, TResult> evaluator, TResult failureValue) where TInput : class
            => obj != null ? evaluator(obj) : failureValue;

        /// <summary>Runs the action when the object is a <typeparamref name="T"/>.</summary>
        public static void IfIsOfType<T>(this object obj, Action<T> action)
        {
            if (obj is T value) action(value);
        }

        public static string SafeTrim(this string value) => value?.Trim();
    }

    public static class Property
    {
        /// <summary>True when the event names the property the expression reads (a boxing conversion is looked through).</summary>
        public static bool Equals<T>(PropertyChangedEventArgs e, Expression<Func<T, object>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return e.PropertyName == ((MemberExpression)body).Member.Name;
        }
    }

    public static class EnumerableExtensions
    {
        [ThreadStatic] private static Random s_random;

        private static Random Random => s_random ??= new Random(Guid.NewGuid().GetHashCode());

        /// <summary>Hides the source (a query or a list) behind a plain enumerable.</summary>
        public static IEnumerable<T> Wrap<T>(this IEnumerable<T> source)
        {
            foreach (var item in source) yield return item;
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
        }

        /// <summary>Shuffles the list in place (Fisher–Yates) and returns it.</summary>
        public static IList<T> Shuffle<T>(this IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = Random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }

            return list;
        }

        /// <summary>The items of the sequence in random order.</summary>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source) => source.ToList().Shuffle();

        /// <summary>A random item among the first <paramref name="count"/> items of the list.</summary>
        public static T GetRandomItem<T>(this IList<T> list, int count) => list[Random.Next(Math.Min(count, list.Count))];
    }
}

namespace Dorleria.Toolkit.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>Continues with the result of the task (its exception, if any, comes out of Result).</summary>
        public static System.Threading.Tasks.Task<TNew> ContinueWith<T, TNew>(this System.Threading.Tasks.Task<T> task, Func<T, TNew> continuation) =>
            task.ContinueWith(t => continuation(t.Result));
    }
}
