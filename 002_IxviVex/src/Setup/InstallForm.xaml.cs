/*
 * Comparers for ContactFieldDescriptor and Activity: both sort null entries last, and order the
 * rest ascending by DisplayName or CreateDate.
 */
using System;
using System.Collections.Generic;
using Act.Framework.Activities;
using Act.Framework.Contacts;

namespace IxviVex {
    public class ContactFieldDescriptor_Sort : IComparer<ContactFieldDescriptor> {
        public int Compare(ContactFieldDescriptor x, ContactFieldDescriptor y) {
            // A null x compares as greater, so nulls go to the end; when both are null the result
            // is 1.
            if (x == null) {
                return 1;
            } else if (y == null) {
                return -1;
            } else {
                return x.DisplayName.CompareTo(y.DisplayName);
            }
        }
    }
    public class ActivityCreateDate_Sort : IComparer<Activity> {
        public int Compare(Activity x, Activity y) {
            if (x == null) {
                return 1;
            } else if (y == null) {
                return -1;
            } else {
                return x.CreateDate.CompareTo(y.CreateDate);
            }
        }
    }
}
