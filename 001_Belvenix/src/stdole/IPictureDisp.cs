/*
 * Redeclares the OLE picture dispatch interface so picture objects are read through IDispatch,
 * with Handle fetched as dispatch member 0.
 */
namespace stdole
{
    [System.Runtime.InteropServices.ComImport]
    [System.Reflection.DefaultMember("Handle")]
    [System.Runtime.InteropServices.Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPictureDisp
    {
        int Handle { [System.Runtime.InteropServices.DispId(0)] get; }
    }
}
