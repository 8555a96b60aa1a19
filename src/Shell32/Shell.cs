using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// COM projection of the shell's IShellDispatch, declared by hand with only the member
    /// StartupHelper calls; calls go through IDispatch by DispId.
    /// </summary>
    [Guid("D8F015C0-C278-11CE-A49E-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface Shell
    {
        [DispId(0x60020002)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Folder NameSpace([In, MarshalAs(UnmanagedType.Struct)] object vDir);
    }
}
