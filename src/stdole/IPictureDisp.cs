/*
 * COM dispatch interface for an OLE picture, used for barcode images. TypeIdentifier makes it
 * equivalent to other declarations with the same GUID. Each property is reached by its fixed
 * DispId, not by member order.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace stdole
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
    [DefaultMember("Handle")]
    public interface IPictureDisp
    {
        int Handle
        {
            [DispId(0)]
            get;
        }
        int hPal
        {
            [DispId(2)]
            get;
            [DispId(2)]
            set;
        }
        short Type
        {
            [DispId(3)]
            get;
        }

    }

}
