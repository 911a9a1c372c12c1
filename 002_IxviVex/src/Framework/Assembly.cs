using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IxviVex
{
    /// <summary>
    /// Local object to handle the properties from the assembly linking
    /// Should not be used as a referener, but as a controler
    /// </summary>
    public class Assembly
    {
        #region properties

        #region public
        /// <summary>
        /// Gets the name of the executing assembly including path
        /// </summary>
        public static string GetExecutingFilename()
        {
            // GetExecutingAssembly is the assembly holding this code, not necessarily the
            // application's entry assembly.
            return System.Reflection.Assembly.GetExecutingAssembly().Location;
        }

        /// <summary>
        /// Gets the path of the executing assembly
        /// </summary>
        public static string GetExecutingPath()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Gets the major numer from the version 
        /// </summary>
        public int Major
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the minor numer from the version 
        /// </summary>
        public int Minor
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the release numer from the version 
        /// </summary>
        public int Release
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the revision numer from the version 
        /// </summary>
        public int Revision
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the version of the product in the form of xxxx.xx.xx.xx
        /// </summary>
        public String Version
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the simple name of the assembly
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        public Guid Id
        {
            get;
            private set;
        }
        #endregion

        #region private
        /// <summary>
        /// the local reference of the assembly whose properties are read
        /// </summary>
        private System.Reflection.Assembly myAssembly;
        #endregion

        #endregion

        /// <summary>
        /// Init and get the properties of the given or executing assembly
        /// </summary>
        /// <param name="assembly">Assembly to check or the current assembly if not specified</param>
        public Assembly(System.Reflection.Assembly assembly = null)
        {
            // A null argument falls back to the assembly containing this class, not the calling
            // application, so callers wanting their own version must pass it in.
            myAssembly = assembly ?? System.Reflection.Assembly.GetExecutingAssembly();
            Id = getAssemblyGuid(myAssembly);
            Name = getAssemblyName(myAssembly);
            // Version must be assigned before SeparateVersion runs, because that method parses
            // this string.
            Version = getFileVersion(myAssembly);
            SeparateVersion();
        }

        /// <summary>
        /// Extract the relevant fields of this classed based on the version supplied
        /// </summary>
        private void SeparateVersion()
        {
            Major = getVersion_Major(Version);
            Minor = getVersion_Minor(Version);
            Release = getVersion_Release(Version);
            Revision = myAssembly.GetName().Version.Revision;
        }

        /// <summary>
        /// Extract the major number from the version string
        /// </summary>
        /// <param name="versionStr"></param>
        /// <returns></returns>
        private int getVersion_Major(string versionStr)
        {
            string[] parts;

            // RemoveEmptyEntries drops empty segments, so an empty version yields no parts and 0.
            // int.Parse throws FormatException on a non-numeric segment.
            parts = (versionStr.Split(new char[]{'.'}, StringSplitOptions.RemoveEmptyEntries));
            if (parts == null)
            {
                return 0;
            }
            if (parts.Length != 0)
            {
                return int.Parse(parts[0]);
            }
            return 0;
        }

        /// <summary>
        /// Extract the minor number from the version string
        /// </summary>
        /// <param name="versionStr"></param>
        /// <returns></returns>
        private int getVersion_Minor(string versionStr)
        {
            string[] parts;

            parts = (versionStr.Split(new char[]{'.'},StringSplitOptions.RemoveEmptyEntries));
            if (parts == null)
            {
                return 0;
            }
            // A version with fewer than two segments gives a Minor of 0 rather than throwing.
            if (parts.Length > 1)
            {
                return int.Parse(parts[1]);
            }
            return 0;
        }

        /// <summary>
        /// Extract the Release number from the version string
        /// </summary>
        /// <param name="versionStr"></param>
        /// <returns></returns>
        private int getVersion_Release(string versionStr)
        {
            string[] parts;

            parts = (versionStr.Split(new char[]{'.'}, StringSplitOptions.RemoveEmptyEntries));
            if (parts == null)
            {
                return 0;
            }
            // A version with fewer than three segments gives a Release of 0.
            if (parts.Length > 2)
            {
                return int.Parse(parts[2]);
            }
            return 0;
        }

        /// <summary>
        /// Rerieve the name of the assembly as defined in the project properties
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        private string getAssemblyName(System.Reflection.Assembly assembly)
        {
            return (assembly.GetName().Name);
        }

        /// <summary>
        /// Extract the assmblies assigned GUID
        /// Note this need to be set with exactly one GUID in the project properties
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        private Guid getAssemblyGuid(System.Reflection.Assembly assembly)
        {
            GuidAttribute guid;
            object[] attrs;

            // Inherited attributes are not searched. Only the first GuidAttribute is used, and
            // having none gives Guid.Empty.
            attrs = assembly.GetCustomAttributes(typeof(GuidAttribute), false);
            if (attrs.Length > 0)
            {
                guid = ((GuidAttribute)(attrs[0]));
                // The Guid constructor throws FormatException if the attribute text is not a valid
                // GUID.
                return (new Guid(guid.Value));
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Gets the file version - this corresponds to the four part version number
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        private string getFileVersion(System.Reflection.Assembly assembly)
        {
            if (assembly != null)
            {
                return (assembly.GetName().Version.ToString(4));
            }
            return string.Empty;
        }
    }
}
