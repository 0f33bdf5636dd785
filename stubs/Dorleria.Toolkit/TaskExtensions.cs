// Stand-in for the maker's Dorleria.Toolkit (not public): TaskExtensions.
using System;

namespace Dorleria.Toolkit.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>Continues with the result of the task (its exception, if any, comes out of Result).</summary>
        public static System.Threading.Tasks.Task<TNew> ContinueWith<T, TNew>(this System.Threading.Tasks.Task<T> task, Func<T, TNew> continuation) =>
            task.ContinueWith(t => continuation(t.Result));
    }
}
