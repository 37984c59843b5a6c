/*
 * Stores key-value pairs in an ordered list, so keys may repeat.
 */
using System.Collections.Generic;

namespace IdleEngine.Modules
{
    public class Table<TKey, TVal> : List<KeyValuePair<TKey, TVal>>
    {
        public Table() : base()
        {
        }
    }
}
