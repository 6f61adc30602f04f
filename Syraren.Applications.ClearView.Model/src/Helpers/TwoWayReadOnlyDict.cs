/*
 * Keeps a one-to-one mapping that can be looked up from either side. The constructor copies the
 * source into a forward dictionary and a reverse dictionary, and nothing changes them afterwards,
 * so later edits to the source are not seen.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.Model.Helpers
{
    /// <summary>
    /// This class is designed to make it easy to convert stuff like "IoPointConfig" between socket and network layers without a huge switch statement.
    /// </summary>
    public class TwoWayReadOnlyDict<T1, T2>
    {
        private readonly Dictionary<T1, T2> m_dict;
        private readonly Dictionary<T2, T1> m_dictReverse;

        public TwoWayReadOnlyDict(Dictionary<T1, T2> dict)
        {
            m_dict = new Dictionary<T1, T2>();
            m_dictReverse = new Dictionary<T2, T1>();

            foreach (var key in dict.Keys)
            {
                // A value already in the reverse map was claimed by an earlier key, so the later
                // key is left out of both maps. With {A→1, B→1}, only the key enumerated first is
                // kept.
                if (m_dictReverse.ContainsKey(dict[key]))
                {
                    // Attempt ignore dupes
                    continue;
                }

                m_dict.Add(key, dict[key]);
                m_dictReverse.Add(dict[key], key);
            }
        }

        public T2 this[T1 keyFrom] => m_dict[keyFrom];

        public bool TryGetValue(T1 keyFrom, [NotNullWhen(true)]out T2 valTo)
        {
            return m_dict.TryGetValue(keyFrom, out valTo);
        }

        public T1 this[T2 keyTo] => m_dictReverse[keyTo];

        public bool TryGetValue(T2 keyTo, [NotNullWhen(true)]out T1 valFrom)
        {
            return m_dictReverse.TryGetValue(keyTo, out valFrom);
        }
    }
}
