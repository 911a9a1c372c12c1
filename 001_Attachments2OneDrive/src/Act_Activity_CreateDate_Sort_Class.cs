/*
 * Orders activities by CreateDate, earliest first, as a comparer for sorting; null activities go
 * after all non-null ones.
 */
using Act.Framework.Activities;
using System;
using System.Collections.Generic;

namespace IxviVex
{
    public class ActivityCreateDate_Sort : IComparer<Activity>
    {
        public int Compare(Activity x, Activity y)
        {
            var xDate = new DateTime();

            if (x != null && y != null)
            {
                xDate = x.CreateDate;
                return xDate.CompareTo(y.CreateDate);
            }

            if (x == null && y == null)
            {
                return 0;
            }
            else if (x == null)
            {
                // A null x ranks after a non-null y, so [null, a] sorts to [a, null].
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
