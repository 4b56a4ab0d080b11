// Stand-in for the Win32, GDI, serial-port and ATL runtime on a machine without Windows: memory
// blocks, drawing that records what the lamp shows, COMn ports as files, locks, archives over .NET
// streams, MFC exceptions and CStringW storage.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

internal unsafe partial class Module1
{
    private const uint GENERIC_READ = 0x80000000u;
    private const uint GENERIC_WRITE = 0x40000000u;
    private const uint OPEN_EXISTING = 3u;
    private const nint INVALID_HANDLE_VALUE = -1;

    private sealed class StringData
    {
        public char* Buffer;
        public int Length, Capacity;
    }

    private static readonly Dictionary<nint, (bool IsBrush, uint Colour)> gdiObjects = new Dictionary<nint, (bool IsBrush, uint Colour)>();
    private static readonly Dictionary<nint, (FileStream File, uint Baud)> ports = new Dictionary<nint, (FileStream File, uint Baud)>();
    private static readonly ConcurrentDictionary<nint, object> locks = new ConcurrentDictionary<nint, object>();
    private static readonly List<StringData> strings = new List<StringData>();
    private static nint nextHandle;

    internal static void* OperatorNew(uint size)
    {
        return NativeMemory.AllocZeroed(size);
    }

    internal static void OperatorDelete(void* p)
    {
        NativeMemory.Free(p);
    }

    private static nint NewGdiObject(bool isBrush, uint colour)
    {
        gdiObjects[++nextHandle] = (isBrush, colour);
        return nextHandle;
    }

    /// <summary>
    /// This stub keeps only the colour and ignores style and width, which Win32 CreatePen uses.
    /// </summary>
    internal static nint CreatePen(int iStyle, int cWidth, uint color)
    {
        return NewGdiObject(false, color);
    }

    internal static nint CreateSolidBrush(uint color)
    {
        return NewGdiObject(true, color);
    }

    internal static int GdiObject_Attach(CGdiObject* p, void* hObject)
    {
        p->m_hObject = hObject;
        return 1;
    }

    internal static int DeleteObject(nint ho)
    {
        return gdiObjects.Remove(ho) ? 1 : 0;
    }

    /// <summary>A window's device context is its HWND.</summary>
    internal static int GetDC(int hWnd)
    {
        return hWnd;
    }

    internal static int ReleaseDC(int hWnd, int hDC)
    {
        return 1;
    }

    /// <summary>
    /// This stub returns the handle just selected, not the previous object as Win32 SelectObject
    /// does, and selecting a pen has no effect.
    /// </summary>
    internal static nint SelectObject(int hdc, nint h)
    {
        if (gdiObjects[h].IsBrush)
        {
            FindWindow(hdc).Brush = gdiObjects[h].Colour;
        }
        return h;
    }

    private static int Paint(int hdc, string shape)
    {
        Window window = FindWindow(hdc);
        window.Shape = shape;
        window.Fill = window.Brush;
        return 1;
    }

    internal static int Ellipse(int hdc, int left, int top, int right, int bottom)
    {
        return Paint(hdc, "ellipse");
    }

    internal static int Rectangle(int hdc, int left, int top, int right, int bottom)
    {
        return Paint(hdc, "rectangle");
    }

    /// <summary>
    /// This stub opens an existing file named after the port in the SENSORINTERFACE_PORTS folder
    /// (or the current one) and ignores access, share mode and flags, where Win32 opens the serial
    /// device.
    /// </summary>
    internal static nint CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode, void* lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, nint hTemplateFile)
    {
        string path = Path.Combine(Environment.GetEnvironmentVariable("SENSORINTERFACE_PORTS") ?? ".", lpFileName);
        if (!File.Exists(path))
        {
            return INVALID_HANDLE_VALUE;
        }
        ports[++nextHandle] = (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite), 0u);
        return nextHandle;
    }

    /// <summary>
    /// This stub keeps only the baud rate; Win32 SetCommState applies every DCB field to the
    /// device.
    /// </summary>
    internal static int SetCommState(nint hFile, _DCB* lpDCB)
    {
        if (!ports.TryGetValue(hFile, out (FileStream File, uint Baud) port))
        {
            return 0;
        }
        ports[hFile] = (port.File, lpDCB->BaudRate);
        return 1;
    }

    internal static int CloseHandle(nint hObject)
    {
        if (!ports.Remove(hObject, out (FileStream File, uint Baud) port))
        {
            return 0;
        }
        port.File.Dispose();
        return 1;
    }

    internal static int TryEnterCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection)
    {
        return Monitor.TryEnter(locks.GetOrAdd((nint)lpCriticalSection, address => new object())) ? 1 : 0;
    }

    internal static void LeaveCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection)
    {
        Monitor.Exit(locks[(nint)lpCriticalSection]);
    }

    internal static void Archive_Construct(CArchive* p, Stream stream, bool bLoading)
    {
        p->m_nMode = bLoading ? 1 : 0;
        p->m_stream = GCHandle.ToIntPtr(GCHandle.Alloc(stream));
    }

    private static Stream ArchiveStream(CArchive* p)
    {
        return (Stream)GCHandle.FromIntPtr(p->m_stream).Target;
    }

    internal static void Archive_Write(CArchive* p, void* lpBuf, uint nMax)
    {
        ArchiveStream(p).Write(new ReadOnlySpan<byte>(lpBuf, (int)nMax));
    }

    internal static uint Archive_Read(CArchive* p, void* lpBuf, uint nMax)
    {
        return (uint)ArchiveStream(p).ReadAtLeast(new Span<byte>(lpBuf, (int)nMax), (int)nMax, false);
    }

    internal static void AfxThrowMemoryException()
    {
        throw new AfxException("CMemoryException", 0);
    }

    internal static void AfxThrowOleException(int sc)
    {
        throw new AfxException("COleException", sc);
    }

    internal static void AfxThrowInvalidArgException()
    {
        throw new AfxException("CInvalidArgException", 0);
    }

    internal static void AfxThrowArchiveException(int cause, string lpszArchiveName)
    {
        throw new AfxException("CArchiveException", cause);
    }

    private static StringData Data(ATL.CSimpleStringW* p)
    {
        if (p->m_handle == 0)
        {
            strings.Add(new StringData { Buffer = (char*)OperatorNew(2u), Capacity = 1 });
            p->m_handle = strings.Count;
        }
        return strings[p->m_handle - 1];
    }

    internal static int CString_GetLength(ATL.CSimpleStringW* p)
    {
        return Data(p).Length;
    }

    internal static char* CString_GetBuffer(ATL.CSimpleStringW* p, int nMinBufferLength)
    {
        StringData data = Data(p);
        if (data.Capacity < nMinBufferLength + 1)
        {
            data.Buffer = (char*)NativeMemory.Realloc(data.Buffer, (nuint)(nMinBufferLength + 1) * 2u);
            data.Capacity = nMinBufferLength + 1;
        }
        return data.Buffer;
    }

    internal static void CString_ReleaseBuffer(ATL.CSimpleStringW* p, int nNewLength)
    {
        StringData data = Data(p);
        data.Length = nNewLength == -1 ? new ReadOnlySpan<char>(data.Buffer, data.Capacity).IndexOf('\0') : nNewLength;
        data.Buffer[data.Length] = '\0';
    }

    internal static void CString_Set(ATL.CStringW* p, string text)
    {
        char* buffer = CString_GetBuffer((ATL.CSimpleStringW*)p, text.Length);
        text.CopyTo(new Span<char>(buffer, text.Length));
        CString_ReleaseBuffer((ATL.CSimpleStringW*)p, text.Length);
    }

    internal static string CString_ToString(ATL.CStringW* p)
    {
        StringData data = Data((ATL.CSimpleStringW*)p);
        return new string(data.Buffer, 0, data.Length);
    }

    internal static void CString_Assign(ATL.CStringW* p, ATL.CStringW* source)
    {
        CString_Set(p, CString_ToString(source));
    }
}
