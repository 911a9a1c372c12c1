/*
 * Collects the version, name and GUID of an assembly, or only the version numbers of a
 * caller-supplied string. Either constructor stores a dotted string in Version and then calls
 * SeparateVersion, which splits it into Major, Minor, Release and Revision. The reflection
 * constructor also reads Name and Id from the same assembly. The static helpers report where the
 * assembly containing this class is located.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Guid = System.Guid;



namespace IxviVex
{

	public class Assembly
	{
		public int Major { get; private set; }
		public int Minor { get; private set; }
		public int Release { get; private set; }
		public int Revision { get; private set; }

		public string Version { get; private set; }
		public string Name { get; private set; }
		public Guid Id { get; private set; }

		
		
		/// <summary>
		/// Set only by the reflection constructor; the string constructor leaves this field, Name
		/// and Id unset.
		/// </summary>
		private System.Reflection.Assembly myAssembly;
		


		/// <summary>
		/// NoInlining keeps this frame, so GetExecutingAssembly reports the assembly holding this
		/// code rather than that of an inlining caller.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static string GetExecutingFilename()
		{
			return System.Reflection.Assembly.GetExecutingAssembly().Location;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public static string GetExecutingPath()
		{
			return Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location );
		}



		/// <summary>
		/// Ability to pass in custom version from whatever source they like.
		/// </summary>
		/// <remarks>Note: AssemblyName/GUID information will not be available if using this constructor.</remarks>
		/// <param name="versionStr">Ex: 23.4.1</param>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public Assembly( string versionStr )
		{
			Version = versionStr;
			SeparateVersion();
		}




		[MethodImpl( MethodImplOptions.NoInlining )]
		public Assembly( System.Reflection.Assembly assembly = null )
		{
			// A null argument falls back to the assembly containing this class, so the
			// parameterless call describes this library itself.
			this.myAssembly = assembly ?? System.Reflection.Assembly.GetExecutingAssembly();

			Version = getFileVersion( myAssembly );

			SeparateVersion();
			Name = getAssemblyName( myAssembly );
			Id = getAssemblyGuid( myAssembly );
		}



		/// <summary>
		/// Must run after Version is set, since each getter splits Version again on its own.
		/// Example: "23.4.1" gives Major 23, Minor 4, Release 1 and Revision 0, because there is no
		/// fourth part.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		private void SeparateVersion()
		{
			Major = getVersion_Major( Version );
			Minor = getVersion_Minor( Version );
			Release = getVersion_Release( Version );
			Revision = getVersion_Revision( Version );
		}




		[MethodImpl( MethodImplOptions.NoInlining )]
		private int getVersion_Major( string versionStr )
		{
			// Empty entries are dropped, so "1..2" yields {"1","2"} and Minor becomes 2. A
			// non-numeric part makes int.Parse throw FormatException, and a null string throws
			// before splitting.
			string[] parts = versionStr.Split( new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries );

			if ( parts != null )
			{
				if ( parts.Length > 0 )
				{
					return int.Parse( parts[ 0 ] );
				}
			}

			return 0;
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		private int getVersion_Minor( string versionStr )
		{
			string[] parts = versionStr.Split( new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries );

			if ( parts != null )
			{
				if ( parts.Length > 1 )
				{
					return int.Parse( parts[ 1 ] );
				}
			}

			return 0;
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		private int getVersion_Release( string versionStr )
		{
			string[] parts = versionStr.Split( new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries );

			if ( parts != null )
			{
				if ( parts.Length > 2 )
				{
					return int.Parse( parts[ 2 ] );
				}
			}

			return 0;
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		private int getVersion_Revision( string versionStr )
		{
			string[] parts = versionStr.Split( new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries );

			if ( parts != null )
			{
				if ( parts.Length > 3 )
				{
					return int.Parse( parts[ 3 ] );
				}
			}

			return 0;
		}




		[MethodImpl( MethodImplOptions.NoInlining )]
		private string getAssemblyName( System.Reflection.Assembly assembly )
		{
			return assembly.GetName().Name;
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		private Guid getAssemblyGuid( System.Reflection.Assembly assembly )
		{
			// Only the first non-inherited GuidAttribute is used; when there is none, the result
			// is Guid.Empty.
			object[] attributes = assembly.GetCustomAttributes( typeof( GuidAttribute ), false );

			if ( attributes.Length > 0 )
			{
				return new Guid( ( ( GuidAttribute ) attributes[ 0 ] ).Value );
			}


			return Guid.Empty;
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		private string getFileVersion( System.Reflection.Assembly assembly )
		{
			if ( assembly != null )
			{
				return assembly.GetName().Version.ToString( 4 );    // "4" forces it to always show all version parts
			}


			return string.Empty;
		}


	} 

}
