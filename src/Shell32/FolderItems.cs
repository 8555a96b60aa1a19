using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// COM projection of the shell's FolderItems, declared by hand with only the member
    /// StartupHelper calls; calls go through IDispatch by DispId.
    /// </summary>
    [Guid("744129E0-CBE5-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface FolderItems
    {
        [DispId(0x60020003)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItem Item([In, MarshalAs(UnmanagedType.Struct)] object index);
    }
}
