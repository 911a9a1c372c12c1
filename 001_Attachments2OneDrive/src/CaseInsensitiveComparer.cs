/*
 * Tests two characters for equality by lowering both with the current culture and comparing the
 * results, returning false if that conversion throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace IxviVex
{
  internal class CaseInsensitiveComparer : IEqualityComparer<char>
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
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

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetHashCode(char obj)
    {
      return base.GetHashCode();
    }
  }
}
