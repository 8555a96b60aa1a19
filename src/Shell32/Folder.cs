using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// COM projection of the shell's Folder, declared by hand with only the member StartupHelper
    /// calls; calls go through IDispatch by DispId.
    /// </summary>
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface Folder
    {
        [DispId(0x60020004)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();
    }
}
