/*
 * Orders opportunity products by creation date, oldest first, with null entries placed before any
 * product.
 */
using System;
using System.Collections.Generic;
using Act.Framework.Opportunities;

namespace IxviVex {
	public class ProductSort_CreateDate : IComparer<OpportunityProduct> {
		public int Compare ( OpportunityProduct x, OpportunityProduct y ) {
			// The same reference, including both null, counts as equal.
			if ( (object)x == (object)y ) {
				return 0;
			}

			if ( (object)x == null ) {
				return -1;
			}

			if ( (object)y == null ) {
				return 1;
			}

			DateTime DT1 = ( x ).CreateDate;

			return DT1.CompareTo ( ( y ).CreateDate ) ;
		}
	}
}
