/*
 * Orders files by last write time, oldest first, with a null file sorting before a non-null one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace IxviVex
{
  internal class SortFileInfo_ByModifiedDate : IComparer<FileInfo>
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int Compare(FileInfo x, FileInfo y)
    {
      if (x == null)
      {
        if (y != null)
        {
          return -1;
        }
      }
      else if (y == null)
      {
        return 1;
      }

      // Comparing UTC times keeps the order independent of the local time zone and daylight-saving
      // shifts.
      DateTime lastWriteTimeUtc = x.LastWriteTimeUtc;
      return lastWriteTimeUtc.CompareTo(y.LastWriteTimeUtc);
    }
  }
}
