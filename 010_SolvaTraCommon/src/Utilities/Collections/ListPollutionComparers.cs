using System;
using System.Collections;
using System.Collections.Generic;

namespace SolvaTra.Common.Utilities.Collections
{
    /// <summary>
    /// Items count as equal when the extractor's keys are equal by the key's own Equals; the
    /// extractor must never return null.
    /// </summary>
    public class KeyEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, object> _keyExtractor;
        public KeyEqualityComparer(Func<T, object> keyExtractor)
        {
            _keyExtractor = keyExtractor;
        }

        public virtual bool Equals(T x, T y)
        {
            return _keyExtractor(x).Equals(_keyExtractor(y));
        }

        public int GetHashCode(T obj)
        {
            return _keyExtractor(obj).GetHashCode();
        }
    }

    public class StringArrayComparer : EqualityComparer<string[]>
    {
        public override bool Equals(string[] x, string[] y)
        {
            //used two check  to avoid comparing "Null" objects to each other, ex: [null,null] ==> [null,null]
            if (x == null && y == null)
            {
                return true;
            }

            if (x != null && y != null)
            {
                if (x.Length == 0 && y.Length == 0)
                {
                    return true; 
                }
                // Non-empty arrays are equal when they hold the same strings in the same order;
                // null and empty arrays both hash to 0 yet never equal each other.
                if (x.Length != y.Length) return false;
                for (int i = 0; i < x.Length; i++)
                {
                    if (!string.Equals(x[i], y[i])) return false;
                }
                return true;
            }          
            return false;
        }

        public override int GetHashCode(string[] obj)
        {
            if (obj == null || obj.Length == 0) return 0;
            return string.Join(Environment.NewLine, obj).GetHashCode();
        }
    }
}
