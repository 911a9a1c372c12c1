/*
 * Orders contact field descriptors alphabetically by DisplayName, with nulls placed last and two
 * nulls comparing equal.
 */
using Act.Framework.Contacts;
using System.Collections.Generic;

namespace IxviVex
{

    public class ContactFieldDescriptor_Sort : IComparer<ContactFieldDescriptor>
    {
        //We are sorting by:
        //ContactFieldDescriptor  .DisplayName

        public int Compare(ContactFieldDescriptor x, ContactFieldDescriptor y)
        {
            if (x == null)
            {
                return y == null ? 0 : 1;
            }
            if (y == null)
            {
                return -1;
            }
            // string.CompareTo is culture-sensitive, so the order follows the current culture
            // rather than ordinal code points.
            return x.DisplayName.CompareTo(y.DisplayName);
        }

    }

}
