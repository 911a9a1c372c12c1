// Stand-in for the Windows Script Host Object Model (the COM type library "IWshRuntimeLibrary",
// wshom.ocx), which is part of Windows and not a package. Only the members FileShortcuts calls.
// On Windows the COM object created from CLSID.Wsh provides them; elsewhere there is no such object.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        int WindowStyle { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        string Arguments { get; set; }
        void Save();
    }
}
