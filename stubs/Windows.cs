// Stand-in for the MFC and Win32 window host on a machine without Windows: a table of windows keyed
// by HWND, message maps, data exchange, dialogs built from templates, and a message loop that reads
// typed lines in place of mouse and keyboard.
using System;
using System.Collections.Generic;
using System.IO;

internal unsafe partial class Module1
{
    private const uint WM_CREATE = 0x0001u;
    private const uint WM_DESTROY = 0x0002u;
    private const uint WM_NOTIFY = 0x004Eu;
    private const uint WM_COMMAND = 0x0111u;
    private const uint WM_TIMER = 0x0113u;
    private const uint WM_APP = 0x8000u;
    private const uint WM_REFLECT_NOTIFY = 0xBC4Eu;
    private const uint TCM_GETCURSEL = 4875u;
    private const uint TCM_INSERTITEMW = 4926u;
    private const int UDN_DELTAPOS = -722;
    private const int TCN_SELCHANGE = -551;

    internal const uint AfxSigVoid = 0u;
    internal const uint AfxSigTimer = 1u;
    internal const uint AfxSigMessage = 2u;
    internal const uint AfxSigMessageVoid = 3u;
    internal const uint AfxSigNotify = 4u;
    internal const uint AfxSigCreate = 5u;

    private sealed class Window
    {
        public int Hwnd, Owner, Id, Check, Min, Max = 100, Pos, Step = 10, Items, Result;
        public string Kind, Text = "", Shape;
        public bool Enabled = true, Visible = true, Group, Ended;
        public uint Brush, Fill;
        public void* Object;
    }

    private sealed class DataExchangeFailure : Exception
    {
    }

    private static readonly List<Window> windows = new List<Window>();
    private static readonly List<(int Hwnd, uint Id)> timers = new List<(int Hwnd, uint Id)>();
    private static int nextHwnd;
    private static TextReader input;
    private static bool quitting;
    private static CWinApp* application;
    private static CRuntimeClass* documentClass;
    private static CRuntimeClass* frameClass;
    private static CObject* document;
    private static CWnd* mainWindow;

    private static readonly CRuntimeClass* DialogClass = NewRuntimeClass("CDialog", 148, null, null);
    private static readonly CRuntimeClass* DialogExClass = NewRuntimeClass("CDialogEx", 148, &Dialog_GetThisClass, null);
    private static readonly CRuntimeClass* DocumentClass = NewRuntimeClass("CDocument", 228, null, null);
    private static readonly CRuntimeClass* FrameWndExClass = NewRuntimeClass("CFrameWndEx", 8664, null, null);
    private static readonly AFX_MSGMAP* DialogMap = MessageMap(null, OnCommandEntry(1u, (delegate*<CDialog*, void>)&Dialog_OnOK), OnCommandEntry(2u, (delegate*<CDialog*, void>)&Dialog_OnCancel));

    internal static CRuntimeClass* NewRuntimeClass(string name, int size, delegate*<CRuntimeClass*> getBaseClass, delegate*<CObject*> createObject)
    {
        CRuntimeClass* runtimeClass = (CRuntimeClass*)OperatorNew((uint)sizeof(CRuntimeClass));
        runtimeClass->m_lpszClassName = (char*)System.Runtime.InteropServices.Marshal.StringToHGlobalUni(name);
        runtimeClass->m_nObjectSize = size;
        runtimeClass->m_pfnGetBaseClass = getBaseClass;
        runtimeClass->m_pfnCreateObject = createObject;
        return runtimeClass;
    }

    internal static ClassTable* NewClassTable(ClassTable table)
    {
        ClassTable* copy = (ClassTable*)OperatorNew((uint)sizeof(ClassTable));
        *copy = table;
        return copy;
    }

    internal static AFX_MSGMAP* MessageMap(delegate*<AFX_MSGMAP*> getBaseMap, params AFX_MSGMAP_ENTRY[] entries)
    {
        AFX_MSGMAP* map = (AFX_MSGMAP*)OperatorNew((uint)sizeof(AFX_MSGMAP));
        map->pfnGetBaseMap = getBaseMap;
        map->lpEntries = (AFX_MSGMAP_ENTRY*)OperatorNew((uint)(sizeof(AFX_MSGMAP_ENTRY) * (entries.Length + 1)));
        entries.CopyTo(new Span<AFX_MSGMAP_ENTRY>(map->lpEntries, entries.Length));
        return map;
    }

    internal static AFX_MSGMAP_ENTRY MapEntry(uint message, int code, uint id, uint sig, void* handler)
    {
        return new AFX_MSGMAP_ENTRY { nMessage = message, nCode = (uint)code, nID = id, nSig = sig, pfn = handler };
    }

    /// <summary>BN_CLICKED and menu commands both carry notify code 0.</summary>
    internal static AFX_MSGMAP_ENTRY OnCommandEntry(uint id, void* handler)
    {
        return MapEntry(WM_COMMAND, 0, id, AfxSigVoid, handler);
    }

    internal static AFX_MSGMAP_ENTRY OnMessageEntry(uint message, uint sig, void* handler)
    {
        return MapEntry(message, 0, 0u, sig, handler);
    }

    internal static CRuntimeClass* Dialog_GetThisClass()
    {
        return DialogClass;
    }

    internal static CRuntimeClass* DialogEx_GetThisClass()
    {
        return DialogExClass;
    }

    internal static CRuntimeClass* Document_GetThisClass()
    {
        return DocumentClass;
    }

    internal static CRuntimeClass* FrameWndEx_GetThisClass()
    {
        return FrameWndExClass;
    }

    internal static AFX_MSGMAP* Dialog_GetThisMessageMap()
    {
        return DialogMap;
    }

    private static ClassTable* TableOf(void* p)
    {
        return p == null ? null : *(ClassTable**)p;
    }

    private static Window FindWindow(int hwnd)
    {
        return windows.Find(w => w.Hwnd == hwnd);
    }

    private static Window DlgItem(int dialog, int id)
    {
        return windows.Find(w => w.Owner == dialog && w.Id == id);
    }

    private static Window NewWindow(string kind, int id, int owner, void* p)
    {
        Window window = new Window { Hwnd = ++nextHwnd, Kind = kind, Id = id, Owner = owner };
        windows.Add(window);
        if (p != null)
        {
            Attach(window, p);
        }
        return window;
    }

    private static void Attach(Window window, void* p)
    {
        window.Object = p;
        *IntAt(p, HwndOffset) = window.Hwnd;
    }

    internal static int Wnd_Create(CWnd* p, string kind, CWnd* pParentWnd, uint nID)
    {
        NewWindow(kind, (int)nID, WindowHandle(pParentWnd), p);
        return 1;
    }

    private static void DestroyWindows(Predicate<Window> match)
    {
        foreach (Window window in windows.FindAll(match))
        {
            Send(window.Hwnd, WM_DESTROY, 0u, 0);
        }
        windows.RemoveAll(match);
        timers.RemoveAll(timer => FindWindow(timer.Hwnd) == null);
    }

    internal static int SendMessageW(int hWnd, uint Msg, uint wParam, int lParam)
    {
        return (int)Send(hWnd, Msg, wParam, lParam);
    }

    private static nint Send(int hwnd, uint message, nuint wParam, nint lParam)
    {
        Window window = FindWindow(hwnd);
        if (window == null)
        {
            return 0;
        }
        int old = window.Pos;
        switch (message)
        {
            case UDM_SETRANGE:
                window.Max = (short)lParam;
                window.Min = (short)(lParam >> 16);
                return 0;
            case PBM_SETRANGE:
                window.Min = (ushort)lParam;
                window.Max = (ushort)(lParam >> 16);
                return 0;
            case PBM_SETPOS:
                window.Pos = (int)wParam;
                return old;
            case PBM_SETSTEP:
                window.Step = (int)wParam;
                return 0;
            case PBM_STEPIT:
                window.Pos = old + window.Step > window.Max ? window.Min : old + window.Step;
                return old;
            case TCM_SETCURSEL:
                if ((int)wParam >= window.Items)
                {
                    return -1;
                }
                window.Pos = (int)wParam;
                return old;
            case TCM_GETCURSEL:
                return old;
            // The tab control inserts at the index in wParam and returns that index; this stub
            // ignores wParam and the item in lParam, appends the tab, and returns the count before
            // the append.
            case TCM_INSERTITEMW:
                return window.Items++;
        }
        nint result = 0;
        // Commands the main frame does not handle go on to the application.
        if (!Dispatch(window.Object, message, wParam, lParam, ref result) && message == WM_COMMAND && window.Object == mainWindow)
        {
            Dispatch(application, message, wParam, lParam, ref result);
        }
        return result;
    }

    private static bool Dispatch(void* p, uint message, nuint wParam, nint lParam, ref nint result)
    {
        ClassTable* table = TableOf(p);
        if (table == null || table->GetMessageMap == null)
        {
            return false;
        }
        tagNMHDR* header = (tagNMHDR*)lParam;
        uint code = message == WM_COMMAND ? (uint)wParam >> 16 : message == WM_NOTIFY || message == WM_REFLECT_NOTIFY ? (uint)header->code : 0u;
        uint id = message == WM_COMMAND ? (ushort)wParam : message == WM_NOTIFY ? header->idFrom : 0u;
        AFX_MSGMAP* map = ((delegate*<void*, AFX_MSGMAP*>)table->GetMessageMap)(p);
        for (; map != null; map = map->pfnGetBaseMap == null ? null : map->pfnGetBaseMap())
        {
            for (AFX_MSGMAP_ENTRY* entry = map->lpEntries; entry->nMessage != 0u; entry++)
            {
                if (entry->nMessage == message && entry->nCode == code && entry->nID == id)
                {
                    result = Call(entry, p, wParam, lParam);
                    return true;
                }
            }
        }
        return false;
    }

    private static int Call(AFX_MSGMAP_ENTRY* entry, void* p, nuint wParam, nint lParam)
    {
        int result = 0;
        switch (entry->nSig)
        {
            case AfxSigVoid:
                ((delegate*<void*, void>)entry->pfn)(p);
                break;
            case AfxSigTimer:
                ((delegate*<void*, uint, void>)entry->pfn)(p, (uint)wParam);
                break;
            case AfxSigMessage:
                result = ((delegate*<void*, uint, int, int>)entry->pfn)(p, (uint)wParam, (int)lParam);
                break;
            case AfxSigMessageVoid:
                ((delegate*<void*, uint, int, void>)entry->pfn)(p, (uint)wParam, (int)lParam);
                break;
            case AfxSigNotify:
                ((delegate*<void*, tagNMHDR*, int*, void>)entry->pfn)(p, (tagNMHDR*)lParam, &result);
                break;
            case AfxSigCreate:
                result = ((delegate*<void*, tagCREATESTRUCTW*, int>)entry->pfn)(p, (tagCREATESTRUCTW*)lParam);
                break;
        }
        return result;
    }

    /// <summary>
    /// Sends WM_NOTIFY to the control's owner; what the owner does not handle is reflected to the
    /// control itself. The header keeps the 32-bit NMUPDOWN layout.
    /// </summary>
    private static int Notify(Window control, int code, int pos, int delta)
    {
        int* header = stackalloc int[] { control.Hwnd, control.Id, code, pos, delta };
        Window owner = FindWindow(control.Owner);
        nint result = 0;
        if (!Dispatch(owner == null ? null : owner.Object, WM_NOTIFY, (nuint)control.Id, (nint)header, ref result))
        {
            Dispatch(control.Object, WM_REFLECT_NOTIFY, 0u, (nint)header, ref result);
        }
        return (int)result;
    }

    internal static void CmdTarget_OnCmdMsg(void* p, uint nID)
    {
        nint result = 0;
        Dispatch(p, WM_COMMAND, nID, 0, ref result);
    }

    internal static int EnableWindow(int hWnd, int bEnable)
    {
        Window window = FindWindow(hWnd);
        bool wasEnabled = window.Enabled;
        window.Enabled = bEnable != 0;
        return wasEnabled ? 0 : 1;
    }

    internal static int ShowWindow(int hWnd, int nCmdShow)
    {
        Window window = FindWindow(hWnd);
        int wasVisible = window.Visible ? 1 : 0;
        window.Visible = nCmdShow != 0;
        return wasVisible;
    }

    /// <summary>
    /// The elapse time and callback are ignored here, unlike Win32: the timer fires once after each
    /// typed input line, from PumpLine, not every uElapse milliseconds.
    /// </summary>
    internal static uint SetTimer(int hWnd, uint nIDEvent, uint uElapse, nint lpTimerFunc)
    {
        if (!timers.Contains((hWnd, nIDEvent)))
        {
            timers.Add((hWnd, nIDEvent));
        }
        return nIDEvent;
    }

    internal static int KillTimer(int hWnd, uint uIDEvent)
    {
        return timers.Remove((hWnd, uIDEvent)) ? 1 : 0;
    }

    internal static int AfxMessageBox(string lpszText)
    {
        // Unlike MFC's modal message box, the text only goes to the console and 1 (IDOK) is always
        // returned, so nothing waits for a choice.
        Console.WriteLine("message: " + lpszText);
        return 1;
    }

    internal static CWnd* AfxGetMainWnd()
    {
        return mainWindow;
    }

    internal static CWnd* Wnd_GetDlgItem(CWnd* p, int nID)
    {
        Window window = DlgItem(WindowHandle(p), nID);
        if (window == null)
        {
            return null;
        }
        // A control no object is attached to gets a temporary CWnd holding only its HWND.
        if (window.Object == null)
        {
            Attach(window, OperatorNew(HwndOffset + 4));
        }
        return (CWnd*)window.Object;
    }

    internal static int Wnd_EnableWindow(CWnd* p, int bEnable)
    {
        return EnableWindow(WindowHandle(p), bEnable);
    }

    internal static nint Wnd_Default(CWnd* p)
    {
        // MFC's Default passes the current message on to default window processing; this stub
        // processes nothing and always gives 0.
        return 0;
    }

    internal static void Wnd_OnDestroy(CWnd* p)
    {
    }

    internal static int Wnd_UpdateData(CWnd* p, int bSaveAndValidate)
    {
        ClassTable* table = TableOf(p);
        CDataExchange exchange = new CDataExchange { m_bSaveAndValidate = bSaveAndValidate, m_pDlgWnd = p };
        try
        {
            if (table != null && table->DoDataExchange != null)
            {
                ((delegate*<CWnd*, CDataExchange*, void>)table->DoDataExchange)(p, &exchange);
            }
        }
        catch (DataExchangeFailure)
        {
            return 0;
        }
        return 1;
    }

    private static void Fail(string message)
    {
        AfxMessageBox(message);
        throw new DataExchangeFailure();
    }

    private static Window DlgItem(CDataExchange* pDX, int nIDC)
    {
        return DlgItem(WindowHandle(pDX->m_pDlgWnd), nIDC);
    }

    internal static void DDX_Text(CDataExchange* pDX, int nIDC, ATL.CStringW* value)
    {
        Window window = DlgItem(pDX, nIDC);
        if (pDX->m_bSaveAndValidate != 0)
        {
            CString_Set(value, window.Text);
        }
        else
        {
            window.Text = CString_ToString(value);
        }
    }

    internal static void DDX_Text(CDataExchange* pDX, int nIDC, int* value)
    {
        Window window = DlgItem(pDX, nIDC);
        if (pDX->m_bSaveAndValidate == 0)
        {
            window.Text = value->ToString();
        }
        else if (int.TryParse(window.Text, out int number))
        {
            *value = number;
        }
        else
        {
            Fail("Please enter an integer.");
        }
    }

    internal static void DDX_Text(CDataExchange* pDX, int nIDC, short* value)
    {
        int number = *value;
        DDX_Text(pDX, nIDC, &number);
        if (number != (short)number)
        {
            Fail("Please enter an integer.");
        }
        *value = (short)number;
    }

    internal static void DDV_MinMaxShort(CDataExchange* pDX, short value, short minVal, short maxVal)
    {
        if (pDX->m_bSaveAndValidate != 0 && (value < minVal || value > maxVal))
        {
            Fail($"Enter an integer between {minVal} and {maxVal}.");
        }
    }

    /// <summary>The group of a radio: from the radio that starts it, on while the radios run.</summary>
    private static List<Window> RadioGroup(Window radio)
    {
        int start = windows.IndexOf(radio);
        while (!windows[start].Group)
        {
            start--;
        }
        int end = start + 1;
        while (end < windows.Count && windows[end].Kind == "radio" && !windows[end].Group)
        {
            end++;
        }
        return windows.GetRange(start, end - start);
    }

    internal static void DDX_Radio(CDataExchange* pDX, int nIDC, int* value)
    {
        List<Window> group = RadioGroup(DlgItem(pDX, nIDC));
        if (pDX->m_bSaveAndValidate != 0)
        {
            *value = group.FindIndex(radio => radio.Check != 0);
            return;
        }
        for (int index = 0; index < group.Count; index++)
        {
            group[index].Check = index == *value ? 1 : 0;
        }
    }

    internal static void DDX_Check(CDataExchange* pDX, int nIDC, int* value)
    {
        Window window = DlgItem(pDX, nIDC);
        if (pDX->m_bSaveAndValidate != 0)
        {
            *value = window.Check;
        }
        else
        {
            window.Check = *value;
        }
    }

    internal static void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl)
    {
        Attach(DlgItem(pDX, nIDC), rControl);
    }

    /// <summary>
    /// Builds the dialog and its controls from the template, then runs the class's OnInitDialog. The
    /// parent is never read: CDiagDialog's parent pointer overlaps its template id.
    /// </summary>
    internal static int Dialog_Create(CDialog* p, char* lpszTemplateName, CWnd* pParentWnd)
    {
        int id = (ushort)lpszTemplateName;
        Window dialog = NewWindow("dialog", id, 0, p);
        foreach (string control in DialogTemplates[id].Split(';'))
        {
            string[] field = control.Split(' ', 3);
            Window window = NewWindow(field[0] == "group" ? "radio" : field[0], int.Parse(field[1]), dialog.Hwnd, null);
            window.Group = field[0] == "group";
            window.Text = field.Length > 2 ? field[2] : "";
        }
        ClassTable* table = TableOf(p);
        if (table->OnInitDialog != null)
        {
            ((delegate*<CDialog*, int>)table->OnInitDialog)(p);
        }
        else
        {
            Dialog_OnInitDialog(p);
        }
        return 1;
    }

    internal static int Dialog_OnInitDialog(CDialog* p)
    {
        Wnd_UpdateData((CWnd*)p, 0);
        return 1;
    }

    private static void Dialog_OnOK(CDialog* p)
    {
        ClassTable* table = TableOf(p);
        if (table->OnOK != null)
        {
            ((delegate*<CDialog*, void>)table->OnOK)(p);
        }
        else if (Wnd_UpdateData((CWnd*)p, 1) != 0)
        {
            Dialog_EndDialog(p, 1);
        }
    }

    private static void Dialog_OnCancel(CDialog* p)
    {
        ClassTable* table = TableOf(p);
        if (table->OnCancel != null)
        {
            ((delegate*<CDialog*, void>)table->OnCancel)(p);
        }
        else
        {
            Dialog_EndDialog(p, 2);
        }
    }

    internal static void Dialog_EndDialog(CDialog* p, int nResult)
    {
        // As in Windows, EndDialog also hides the dialog.
        Window window = FindWindow(WindowHandle(p));
        window.Visible = false;
        window.Ended = true;
        window.Result = nResult;
    }

    /// <summary>Runs the typed-input loop until EndDialog; the end of input counts as Cancel.</summary>
    internal static int Dialog_DoModal(CDialog* p, uint nIDTemplate)
    {
        Dialog_Create(p, nIDTemplate, null);
        Window dialog = FindWindow(WindowHandle(p));
        while (!dialog.Ended && !quitting)
        {
            PumpLine();
        }
        DestroyWindows(window => window == dialog || window.Owner == dialog.Hwnd);
        return dialog.Ended ? dialog.Result : 2;
    }

    internal static int FrameWndEx_PreCreateWindow(CFrameWndEx* p, tagCREATESTRUCTW* cs)
    {
        // Always accepts and leaves cs untouched, unlike MFC's frame version, which fills in the
        // window class and styles before creation.
        return 1;
    }

    internal static void FrameImpl_AddDefaultButtonsToCustomizePane(CFrameImpl* p, CMFCPopupMenu* pMenuPane, uint uiToolbarID)
    {
    }

    internal static void WinApp_AddDocTemplate(CWinApp* p, CRuntimeClass* pDocClass, CRuntimeClass* pFrameClass)
    {
        application = p;
        documentClass = pDocClass;
        frameClass = pFrameClass;
        document = null;
    }

    private static bool IsDerivedFrom(CRuntimeClass* runtimeClass, CRuntimeClass* baseClass)
    {
        while (runtimeClass != null && runtimeClass != baseClass)
        {
            runtimeClass = runtimeClass->m_pfnGetBaseClass == null ? null : runtimeClass->m_pfnGetBaseClass();
        }
        return runtimeClass != null;
    }

    internal static void WinApp_OnFileNew(CWinAppEx* p)
    {
        if (document != null)
        {
            return;
        }
        if (!IsDerivedFrom(documentClass, DocumentClass) || !IsDerivedFrom(frameClass, FrameWndExClass))
        {
            AfxThrowInvalidArgException();
        }
        document = documentClass->m_pfnCreateObject();
        CWnd* frame = (CWnd*)frameClass->m_pfnCreateObject();
        tagCREATESTRUCTW cs = new tagCREATESTRUCTW { lpCreateParams = document };
        ClassTable* table = TableOf(frame);
        if (table->PreCreateWindow != null ? ((delegate*<CWnd*, tagCREATESTRUCTW*, int>)table->PreCreateWindow)(frame, &cs) == 0 : FrameWndEx_PreCreateWindow((CFrameWndEx*)frame, &cs) == 0)
        {
            return;
        }
        mainWindow = frame;
        Send(NewWindow("frame", 0, 0, frame).Hwnd, WM_CREATE, 0u, (nint)(&cs));
    }

    internal static void WinApp_Run(CWinApp* p, TextReader reader)
    {
        input = reader;
        while (!quitting)
        {
            PumpLine();
        }
        DestroyWindows(window => true);
        quitting = false;
        nextHwnd = 0;
    }

    private static Window TopDialog(int id)
    {
        return windows.FindLast(w => w.Kind == "dialog" && w.Visible && (id == 1 || id == 2 || DlgItem(w.Hwnd, id) != null));
    }

    private static Window Control(int id)
    {
        return DlgItem(TopDialog(id).Hwnd, id);
    }

    private static void PumpLine()
    {
        string[] word = (input.ReadLine() ?? "quit").Split(' ', 3);
        int.TryParse(word.Length > 1 ? word[1] : "", out int id);
        switch (word[0])
        {
            case "quit":
                quitting = true;
                return;
            case "click":
                Click(id);
                break;
            case "type":
                Control(id).Text = word.Length > 2 ? word[2] : "";
                break;
            case "spin":
                Spin(Control(id), int.Parse(word[2]));
                break;
            case "tab":
                Window tabs = windows.Find(w => w.Kind == "tab");
                Send(tabs.Hwnd, TCM_SETCURSEL, (nuint)id, 0);
                Notify(tabs, TCN_SELCHANGE, 0, 0);
                break;
            case "send":
                string[] value = word[2].Split(' ');
                Send(id, uint.Parse(value[0]), nuint.Parse(value[1]), nint.Parse(value[2]));
                break;
            case "show":
                windows.ForEach(window => Console.WriteLine(Describe(window)));
                break;
        }
        foreach ((int Hwnd, uint Id) timer in timers.ToArray())
        {
            if (timers.Contains(timer))
            {
                Send(timer.Hwnd, WM_TIMER, timer.Id, 0);
            }
        }
    }

    private static void Click(int id)
    {
        Window dialog = TopDialog(id);
        if (dialog == null)
        {
            Send(WindowHandle(mainWindow), WM_COMMAND, (nuint)id, 0);
            return;
        }
        Window control = DlgItem(dialog.Hwnd, id);
        if (control?.Kind == "radio")
        {
            RadioGroup(control).ForEach(radio => radio.Check = radio == control ? 1 : 0);
        }
        if (control?.Kind == "check")
        {
            control.Check ^= 1;
        }
        Send(dialog.Hwnd, WM_COMMAND, (nuint)id, 0);
    }

    private static void Spin(Window spin, int delta)
    {
        Window buddy = windows[windows.IndexOf(spin) - 1];
        int.TryParse(buddy.Text, out int pos);
        if (Notify(spin, UDN_DELTAPOS, pos, delta) == 0)
        {
            buddy.Text = Math.Clamp(pos + delta, spin.Min, spin.Max).ToString();
        }
    }

    private static string Describe(Window window)
    {
        ClassTable* table = TableOf(window.Object);
        CRuntimeClass* runtimeClass = table == null || table->RuntimeClass == null ? null : ((delegate*<CRuntimeClass*>)table->RuntimeClass)();
        string name = runtimeClass == null ? window.Kind : new string(runtimeClass->m_lpszClassName);
        string lamp = window.Shape == null ? "" : $" lamp={window.Shape} #{(byte)window.Fill:X2}{(byte)(window.Fill >> 8):X2}{(byte)(window.Fill >> 16):X2}";
        return $"{window.Hwnd} {name} {window.Id} \"{window.Text}\" enabled={(window.Enabled ? 1 : 0)} visible={(window.Visible ? 1 : 0)} check={window.Check} range={window.Min}..{window.Max} pos={window.Pos}{lamp}";
    }
}
