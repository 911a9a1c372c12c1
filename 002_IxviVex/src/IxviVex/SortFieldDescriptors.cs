/*
 * Orders mutable entity field descriptors by their display names, compared with the current
 * culture's string ordering.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Act.Framework.MutableEntities;

namespace IxviVex {
	internal class SortFieldDescriptors : IComparer<MutableEntityFieldDescriptor> {
		public int Compare ( MutableEntityFieldDescriptor x, MutableEntityFieldDescriptor y ) {
			return ((MemberDescriptor)x).DisplayName.CompareTo(((MemberDescriptor)y).DisplayName);
		}
	}
}
