/*
 * Orders opportunity products by creation date, with a null product placed before any non-null one
 * and the same reference treated as equal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Act.Framework.Opportunities;

namespace IxviVex
{
  /// <summary>Sort OpportunityProducts ascending by CreateDate</summary>
  public class ProductSort_CreateDate : IComparer<OpportunityProduct>
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int Compare(OpportunityProduct x, OpportunityProduct y)
    {
      if (ReferenceEquals(x, y))
      {
        return 0;
      }

      // Returning early for null keeps CreateDate from being read on a missing product.
      if (ReferenceEquals(x, null))
      {
        return -1;
      }

      if (ReferenceEquals(y, null))
      {
        return 1;
      }

      DateTime createDate = x.CreateDate;
      return createDate.CompareTo(y.CreateDate);
    }
  }
}
