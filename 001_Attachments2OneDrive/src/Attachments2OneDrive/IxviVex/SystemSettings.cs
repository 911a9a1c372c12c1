/*
 * Builds a CultureInfo from the Windows system default locale identifier that kernel32's
 * GetSystemDefaultLCID returns.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;



namespace IxviVex
{
	public class SystemSettings
	{
		[DllImport( "kernel32.dll" )]
		static extern uint GetSystemDefaultLCID();


		[MethodImpl( MethodImplOptions.NoInlining )]
		public static CultureInfo getSystemRegionalSettings()
		{
			return new CultureInfo( ( int ) GetSystemDefaultLCID() );
		}

	}

}
