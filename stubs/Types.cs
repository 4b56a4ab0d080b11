// Stand-in for the MFC, Win32 and ATL types that the program names, on a machine without Windows.
// Empty unless the stand-in needs fields; the layouts kept are the 32-bit ones the code reads.
using System;
using System.Runtime.InteropServices;

internal struct CObject { }
internal struct CWnd { }
internal struct CDialog { }
internal struct CDumpContext { }
internal struct CWinApp { }
internal struct CWinAppEx { }
internal struct CFrameWndEx { }
internal struct CFrameImpl { }
internal struct CDockablePane { }
internal struct CPaneFrameWnd { }
internal struct CMFCPopupMenu { }
internal struct CPane { }
internal struct CDC { }
internal struct CRect { }
internal struct CMFCToolBarButton { }
internal struct tagTOOLINFOW { }
internal struct _RTL_CRITICAL_SECTION { }

internal unsafe struct CGdiObject
{
    public void* m_hObject;
}

internal unsafe struct CPen
{
    public void* m_hObject;
}

internal unsafe struct CRuntimeClass
{
    public char* m_lpszClassName;
    public int m_nObjectSize;
    public delegate*<CRuntimeClass*> m_pfnGetBaseClass;
    public delegate*<CObject*> m_pfnCreateObject;
}

internal unsafe struct AFX_MSGMAP
{
    public delegate*<AFX_MSGMAP*> pfnGetBaseMap;
    public AFX_MSGMAP_ENTRY* lpEntries;
}

/// <summary>One message-map entry; the list ends with a zero message.</summary>
internal unsafe struct AFX_MSGMAP_ENTRY
{
    public uint nMessage;
    public uint nCode;
    public uint nID;
    public uint nSig;
    public void* pfn;
}

/// <summary>
/// The class table at offset 0 of each object with virtual functions: function pointers, cast back
/// on call; a null slot means the base behaviour.
/// </summary>
internal unsafe struct ClassTable
{
    public void* RuntimeClass;
    public void* GetMessageMap;
    public void* DoDataExchange;
    public void* OnInitDialog;
    public void* OnOK;
    public void* OnCancel;
    public void* PreCreateWindow;
    public void* OnConnect;
    public void* OnDisconnect;
    public void* OnRefresh;
    public void* OnCaptureStopped;
    public void* OnTabSelected;
}

internal unsafe struct CDataExchange
{
    public int m_bSaveAndValidate;
    public CWnd* m_pDlgWnd;
}

[StructLayout(LayoutKind.Explicit)]
internal struct CArchive
{
    /// <summary>Bit 0 set: loading.</summary>
    [FieldOffset(24)] public int m_nMode;
    /// <summary>A handle to the .NET stream the archive reads or writes.</summary>
    [FieldOffset(32)] public nint m_stream;
}

internal struct tagNMHDR
{
    public int hwndFrom;
    public uint idFrom;
    public int code;
}

internal unsafe struct tagCREATESTRUCTW
{
    public void* lpCreateParams;
}

internal struct _DCB
{
    public uint DCBlength;
    public uint BaudRate;
}

/// <summary>An MFC exception: the message names its class; Code carries the HRESULT or cause.</summary>
internal sealed class AfxException(string className, int code) : Exception(className)
{
    public int Code { get; } = code;
}

namespace ATL
{
    /// <summary>A 32-bit handle to the stand-in's string storage; 0 is the empty string.</summary>
    internal struct CStringW
    {
        public int m_handle;
    }

    internal struct CSimpleStringW
    {
        public int m_handle;
    }
}
