using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// COM projection of the shell's IShellLinkDual, declared by hand with only the member
    /// StartupHelper calls; calls go through IDispatch by DispId.
    /// </summary>
    [Guid("88A05C00-F000-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface ShellLinkObject
    {
        [DispId(0x60020000)]
        string Path
        {
            [DispId(0x60020000)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
