/*
 * Orders files by last write time in UTC, oldest first, with null entries placed before any file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxviVex {
	internal class SortFileInfo_ByModifiedDate : IComparer<FileInfo> {
		public int Compare ( FileInfo x, FileInfo y ) {
			if ( x == null ) {
				if ( y == null ) {
					return 0;
				} else {
					return -1;
				}
			} else {
				DateTime DT1;

				if ( y == null ) {
					return 1;
				}

				DT1 = x.LastWriteTimeUtc;

				// UTC times compare without time-zone or daylight-saving shifts.
				return DT1.CompareTo ( y.LastWriteTimeUtc );
			}
		}
	}
}
