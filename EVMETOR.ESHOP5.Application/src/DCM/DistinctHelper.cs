/*
 * Lazily yields source elements in order, keeping only the first element for each selector key;
 * later elements whose key was already seen are skipped.
 */
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public static class DistinctHelper
    {
        public static IEnumerable<T> DistinctBy<T, V>(this IEnumerable<T> source, Func<T, V> keySelector)
        {
            HashSet<V> seenKeys = new HashSet<V>();
            foreach (T element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
