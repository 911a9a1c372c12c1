/*
 * Treats two characters as equal when their lowercase forms under the current culture match, for
 * example 'A' and 'a'.
 */
using System.Collections.Generic;

namespace IxviVex {
	internal class CaseInsensitiveComparer : IEqualityComparer <char>
  {
        public bool Equals(char x, char y)
        {
            try
            {
                return char.ToLower(x) == char.ToLower(y);
            }
            catch
            {
            }

            return false;
        }

        public int GetHashCode(char obj)
        {
            return this.GetHashCode();
        }
    }
}
