using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BririRel
{
    // ReSharper disable once CheckNamespace
    /// <summary>
    /// A helperclass with Extensionmethods for collections.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Called by <see cref="Merge{K,V}(IDictionary{K,V}, IDictionary{K,V}, OnDuplicate{K,V})"/> for every key that is already present.
        /// </summary>
        public delegate void OnDuplicate<K, V>(K key, V value, V newValue, IDictionary<K, V> dictionary);

        /// <summary>
        /// Position and length of a single word inside a text.
        /// </summary>
        public struct WordInfo
        {
            public int length;
            public int startIndex;
            public int endIndex;
        }

        #region Generic
        /// <summary>
        /// Method to check if a collection is empty
        /// </summary>
        /// <see cref="https://stackoverflow.com/questions/3861625/what-is-the-best-way-to-check-for-an-empty-or-null-value"/>
        /// <typeparam name="T">The type of the data</typeparam>
        /// <param name="enumerable">The data for the IEnumerable</param>
        /// <returns>IsNullOrEmpty: true / false</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
            {
                return true;
            }
            // A collection with Count 0 is answered without starting an enumeration.
            if (enumerable is ICollection<T> { Count: 0 })
            {
                return true;
            }
            // Any reads at most one element, but for a lazy sequence that still runs its source.
            return !enumerable.Any();
        }

        /// <summary>
        /// Returns true if the list has no elements.
        /// </summary>
        public static bool IsEmpty<T>(this IList<T> list)
        {
            return list.Count == 0;
        }

        /// <summary>
        /// We only have a List<T>.ForEach so far
        /// This one here is a shortcut that creates it for simple Ts, just as ForEach does for enumerables
        /// Use foreach for more elaborate implementations
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            if (enumerable is List<T> list)
            {
                // Lists use List.ForEach, which hands each element directly to the action.
                list.ForEach(action);
                return;
            }

            foreach (var item in enumerable)
            {
                action(item);
            }
        }

        /// <summary>
        /// Like the ForEach above, but also passes the index of each element, counting up from startIndex.
        /// This one here is a shortcut that creates it for simple Ts, just as ForEach does for enumerables
        /// Use foreach for more elaborate implementations
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T, int> action, int startIndex = 0)
        {
            // With startIndex 1 the action receives 1, 2, 3 for three elements.
            int index = startIndex;
            foreach (var item in enumerable)
            {
                action(item, index);
                index++;
            }
        }

        /// <summary>
        /// Sorts the list in place with insertion sort, using the given comparison or the default comparison of T.
        /// </summary>
        public static void InsertionSort<T>(this IList<T> list, Comparison<T> comparison)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            if (comparison == null)
            {
                // A null comparison falls back to IComparable<T> when T implements it; otherwise
                // it throws.
                if (typeof(IComparable<T>).IsAssignableFrom(typeof(T)))
                {
                    comparison = (x, y) => ((IComparable<T>)x).CompareTo(y);
                }
                else
                {
                    throw new ArgumentNullException(nameof(comparison));
                }
            }

            int count = list.Count;
            for (int i = 1; i < count; i++)
            {
                T current = list[i];
                int j = i - 1;
                // Only elements that compare strictly greater are moved, so equal elements keep
                // their order. For [3, 1, 2] the passes give [1, 3, 2], then [1, 2, 3].
                while (j >= 0 && comparison(list[j], current) > 0)
                {
                    list[j + 1] = list[j];
                    j--;
                }
                list[j + 1] = current;
            }
        }

        /// <summary>
        /// Sorts the list in place with insertion sort.
        /// </summary>
        public static void InsertionSort<T>(this IList<T> list) where T : IComparable<T>
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            int count = list.Count;
            for (int i = 1; i < count; i++)
            {
                T current = list[i];
                int j = i - 1;
                // Same stable rule as above, using CompareTo directly.
                while (j >= 0 && list[j].CompareTo(current) > 0)
                {
                    list[j + 1] = list[j];
                    j--;
                }
                list[j + 1] = current;
            }
        }

        /// <summary>
        /// Trivial shuffle function
        /// </summary>
        public static TSource[] Shuffle<TSource>(this TSource[] array)
        {
            // Draws from the shared UnityEngine.Random state, so a seed set elsewhere holds here.
            var n = array.Length;
            var elements = new TSource[n];
            // The shuffle works on a copy; the input array keeps its order.
            array.CopyTo(elements, 0);
            while (n > 1)
            {
                n--;
                // The integer Range excludes its maximum, so k is in [0, n] and an element may
                // stay in place.
                var k = UnityEngine.Random.Range(0, n + 1);
                if (k != n)
                {
                    var tmp = elements[n];
                    elements[n] = elements[k];
                    elements[k] = tmp;
                }
            }
            return elements;
        }

        /// <summary>
        /// Wrapper for shuffle on list
        /// </summary>
        public static List<TSource> Shuffle<TSource>(this List<TSource> list)
        {
            // Returns a new list; the input list is not reordered.
            return list.ToArray().Shuffle().ToList();
        }

        /// <summary>
        /// Pick a random element from the list if any is present.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the List</typeparam>
        /// <param name="iList">the list from which to pick</param>
        /// <returns>random element</returns>
        /// <exception cref="ArgumentException"></exception>
        public static T PickRandom<T>(this IList<T> iList)
        {
            if (iList.Count == 0)
                throw new ArgumentException("Cannot select a random element from an empty IList.", nameof(iList));
            // The integer Range excludes its maximum, so the index is always in [0, Count - 1].
            return iList[UnityEngine.Random.Range(0, iList.Count)];
        }

        /// <summary>
        /// Returns true if no element matches the predicate.
        /// </summary>
        public static bool None<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            return !enumerable.Any(predicate);
        }
        #endregion

        #region Dictionary
        /// <summary>
        /// Adds all entries of the inputDictionary to the dictionary. Keys already present are passed to onDuplicate, if given.
        /// </summary>
        public static IDictionary<K, V> Merge<K, V>(this IDictionary<K, V> dictionary, IDictionary<K, V> inputDictionary, OnDuplicate<K, V> onDuplicate = null)
        {
            // Iterates a snapshot, so onDuplicate may write to the dictionary even when both
            // arguments are the same dictionary.
            inputDictionary.ToList().ForEach(pair =>
            {
                if (dictionary.ContainsKey(pair.Key))
                {
                    // Without onDuplicate the existing value is kept and the new one is dropped.
                    onDuplicate?.Invoke(pair.Key, dictionary[pair.Key], pair.Value, dictionary);
                    return;
                }
                dictionary.Add(pair);
            });
            // Returns the same instance that was modified, for chaining.
            return dictionary;
        }

        /// <summary>
        /// This is a helper for <see cref="Merge{K,V}"/> with an alternative onDuplicate using overwrites
        /// </summary>
        private static void OverWrite<K, V>(K key, V value, V newValue, IDictionary<K, V> dictionary)
        {
            // Matches OnDuplicate, so it can be passed as a method group.
            dictionary[key] = newValue;
        }

        /// <summary>
        /// Shortcut for <see cref="Merge{K,V}"/> using <see cref="OverWrite{K,V}"/>.
        /// </summary>
        public static IDictionary<K, V> Merge<K, V>(this IDictionary<K, V> dictionary, IDictionary<K, V> inputDictionary, bool overwrite)
        {
            return overwrite ? dictionary.Merge(inputDictionary, OverWrite) : dictionary.Merge(inputDictionary, null);
        }

        /// <summary>
        /// Returns the values of the given keys that the dictionary holds, in the order of the keys.
        /// </summary>
        public static IEnumerable<V> GetAvailableValues<K, V>(this IDictionary<K, V> dictionary, IEnumerable<K> keys)
        {
            return keys.Where(dictionary.ContainsKey).Select(key => dictionary[key]);
        }
        #endregion

        /// <summary>
        /// Allows to Unpack any <see cref="KeyValuePair{TKey, TValue}"/> into its key and value.
        /// </summary>
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> kvp, out TKey key, out TValue val)
            => (key, val) = (kvp.Key, kvp.Value);

        #region String
        /// <summary>
        /// Returns the indices of all occurences of any of the given chars, grouped by char.
        /// </summary>
        public static List<int> AllIndexOf(this string s, char[] chars, int startIndex = 0)
        {
            // Indices come grouped by char in array order, not sorted; a char listed twice gives
            // its indices twice.
            return chars.Aggregate(new List<int>(), (allOccurences, c) => allOccurences.Concat(s.AllIndexOf(c, startIndex)).ToList());
        }

        /// <summary>
        /// Returns the indices of all occurences of the given char.
        /// </summary>
        public static List<int> AllIndexOf(this string s, char c, int startIndex = 0)
        {
            List<int> indices = new List<int>();
            // The search resumes after each hit: "a,b,c" with ',' gives [1, 3]. A startIndex
            // beyond the string length throws.
            for (int index = s.IndexOf(c, startIndex); index > -1; index = s.IndexOf(c, index + 1))
            {
                indices.Add(index);
            }
            return indices;
        }

        /// <summary>
        /// Splits the text at spaces and line breaks and returns the position of every word.
        /// </summary>
        public static List<WordInfo> ToWordInfos(this string text, int startIndex = 0)
        {
            // The leading -1 lets the first word start at index 0. The sort merges the separate
            // space and line break lists.
            int[] separators = new[] { -1 }.Concat(text.AllIndexOf(new[] { ' ', '\n' }, startIndex).OrderBy(index => index)).ToArray();
            List<WordInfo> wordInfos = new List<WordInfo>();
            for (int i = 0; i < separators.Length - 1; i++)
            {
                int wordStart = separators[i] + 1;
                int nextSeparator = separators[i + 1];
                int wordEnd = nextSeparator - 1;
                int length = nextSeparator - wordStart;
                // Adjacent separators produce length 0 and are skipped.
                if (length != 0)
                {
                    wordInfos.Add(new WordInfo { length = length, startIndex = wordStart, endIndex = wordEnd });
                }
            }
            int lastStart = separators[separators.Length - 1] + 1;
            // The text after the last separator is always added, even with length 0 when the text
            // ends in a separator. "ab cd" gives (0..1, length 2) and (3..4, length 2).
            wordInfos.Add(new WordInfo { length = text.Length - lastStart, startIndex = lastStart, endIndex = text.Length - 1 });
            return wordInfos;
        }
        #endregion
    }
}
