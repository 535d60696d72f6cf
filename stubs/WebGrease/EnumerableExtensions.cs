// Stand-in for WebGrease.Css.Extensions (package not served): only the ForEach that the controllers call.
using System;
using System.Collections.Generic;

namespace WebGrease.Css.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>Runs the action on each item, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> polozky, Action<T> akce)
        {
            foreach (var polozka in polozky)
            {
                akce(polozka);
            }
        }
    }
}
