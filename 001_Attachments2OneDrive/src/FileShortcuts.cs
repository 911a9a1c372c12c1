/*
 * Reads and writes Windows shortcut files through the Windows Script Host COM object, created
 * late-bound each call from the class ID in CLSID.Wsh. GetLinkedFile returns a shortcut's target
 * path; CreateShortcut points a shortcut at a file, saves it and returns its full path.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace IxviVex
{
    class FileShortcuts
    {
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static string GetLinkedFile(string SHORTCUT_FILENAME)
        {
            IWshRuntimeLibrary.WshShell wsh = null;

            {
                Type wshType = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid(CLSID.Wsh));
                wsh = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(wshType);
            }
            
            // WshShell.CreateShortcut opens an existing shortcut file, so reading TargetPath here
            // saves nothing to disk.
            return ((IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(SHORTCUT_FILENAME)).TargetPath;
        }
       
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static string CreateShortcut(string LINKED_FILENAME, string SHORTCUT_FILENAME)
        {
            IWshRuntimeLibrary.WshShell wsh = null;

            {
                Type wshType = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid(CLSID.Wsh));
                wsh = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(wshType);
            }

            IWshRuntimeLibrary.IWshShortcut link =
                (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(SHORTCUT_FILENAME);

            link.TargetPath = LINKED_FILENAME;
            // Style 1 opens the target in a normal window.
            link.WindowStyle = 1;
            // The working folder is the target file's own folder.
            link.WorkingDirectory = Path.GetDirectoryName(LINKED_FILENAME);
            link.Description = "";
            link.Arguments = "";
            // Nothing is written to disk before Save.
            link.Save();

            return link.FullName;
        }
    }
}
