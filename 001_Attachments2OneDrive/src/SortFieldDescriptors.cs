/*
 * Orders field descriptors by comparing their display names with CompareTo, so the order follows
 * that comparison.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Act.Framework.MutableEntities;

namespace IxviVex
{
  internal class SortFieldDescriptors : IComparer<MutableEntityFieldDescriptor>
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int Compare(MutableEntityFieldDescriptor x, MutableEntityFieldDescriptor y)
    {
      return x.DisplayName.CompareTo(y.DisplayName);
    }
  }
}
