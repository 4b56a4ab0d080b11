/*
 * Runs the sensor interface app on an MFC-style object model. Each object is a raw memory block
 * whose offset 0 holds a ClassTable of function pointers, and whose other fields are read at fixed
 * byte offsets. Run constructs the app, whose InitInstance registers the document and frame
 * classes and dispatches command 0xE100. On WM_CREATE the frame builds a tab control holding the
 * port settings, data capture and terminal dialogs, all bound to the document from the create
 * parameters. Message maps route commands, notifications and WM_APP messages to static handlers.
 * The document owns the port handle and connection byte, and after each connect attempt or
 * disconnect it calls notice slots on its registered dialogs, then messages the main window.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Empty tags that only give each object kind its own pointer type; fields are reached by byte
/// offset from the start, and offset 0 holds the ClassTable pointer that each Construct method
/// stores.
/// </summary>
internal struct CSensorInterfaceApp { }
internal struct CSensorInterfaceDoc { }
internal struct CMainFrame { }
internal struct CDocDialog { }
internal struct CPortSettings { }
internal struct CDataCapture { }
internal struct CALSTerminal { }
internal struct CConnectDlg { }
internal struct CAboutDlg { }
internal struct CDiagDialog { }
internal struct CDynamicLED { }
internal struct CDynamicTabCtrl { }
internal struct CPacketBuffer { }
internal struct CCircularBuffer { }

internal unsafe partial class Module1
{
    /// <summary>
    /// Whole-object sizes for OperatorNew, the dialog ones also recorded in their runtime class.
    /// Each must reach past the last field written: ConnectDlg's int at 188 ends at 192, and
    /// AboutDlg's string handle at 152 ends at 156.
    /// </summary>
    private const int AppSize = 256;
    private const int DocDialogSize = 296;
    private const int PortSettingsSize = 1016;
    private const int DataCaptureSize = 700;
    private const int ALSTerminalSize = 300;
    private const int ConnectDlgSize = 192;
    private const int AboutDlgSize = 156;
    private const int DiagDialogSize = 316;
    private const int DynamicTabCtrlSize = 152;

    /// <summary>
    /// Document offsets: a connection byte that is 1 only after a successful open, the dialog
    /// count, the 8-byte port handle, 8-byte dialog pointers from 248, then port number and baud.
    /// The pointer array fits (9264 - 248) / 8 = 1127 entries before it reaches the port number.
    /// </summary>
    private const int ConnectedOffset = 228;
    private const int DialogCountOffset = 232;
    private const int PortHandleOffset = 240;
    private const int DialogsOffset = 248;
    private const int PortNumberOffset = 9264;
    private const int PortBaudOffset = 9268;
    /// <summary>
    /// The lamp sits at 296 inside the port settings dialog, just after its 296-byte CDocDialog
    /// part. The tab control keeps a count at 116 and 4-byte window handles from 120, so its 152
    /// bytes hold (152 - 120) / 4 = 8 handles.
    /// </summary>
    private const int LedMemberOffset = 296;
    private const int TabCountOffset = 116;
    private const int TabWindowsOffset = 120;

    /// <summary>
    /// Indexes into a ClassTable read as an array of pointers: 7 to 10 are OnConnect, OnDisconnect,
    /// OnRefresh and OnCaptureStopped in field order, so reordering ClassTable's fields shifts
    /// these slots.
    /// </summary>
    private const int OnConnectSlot = 7;
    private const int OnDisconnectSlot = 8;
    private const int OnRefreshSlot = 9;
    private const int OnCaptureStoppedSlot = 10;

    /// <summary>
    /// The dialog templates: controls in tab order as "kind id caption". A radio group is a run of
    /// radios that a "group" radio starts; a spin's buddy is the edit just before it.
    /// </summary>
    internal static readonly Dictionary<int, string> DialogTemplates = new Dictionary<int, string>
    {
        [100] = "static 1110;static 1111;button 1 OK",
        [101] = "static 1023;group 1003 1200;radio 1004 2400;radio 1005 4800;radio 1006 9600;radio 1007 19200;radio 1008 38400;radio 1010 57600;static 1127 Baud rate;button 1011 Connect",
        [102] = "static 1062;button 1063 Stop;group 1064 On;radio 1065 Off;group 1066 On;radio 1067 Off;group 1068 Manual;radio 1069 Automatic;edit 1070;edit 1071;spin 1074;edit 1072;spin 1075;check 1076;check 1077;edit 1078;edit 1079;spin 1080;group 1073;radio 1087;group 1088;radio 1089;static 1081;static 1082;static 1083;static 1084;static 1085;static 1086",
        [103] = "edit 1024",
        [104] = "edit 1116 Port;edit 1115 Baud;button 1 OK;button 2 Cancel",
        [105] = "progress 1017;static 1109",
    };

    /// <summary>
    /// Only the document and frame records get a creator function, and their sizes are literals
    /// rather than size constants.
    /// </summary>
    private static readonly CRuntimeClass* DocDialogClass = NewRuntimeClass("CDocDialog", DocDialogSize, &DocDialog_GetBaseClass, null);
    private static readonly CRuntimeClass* PortSettingsClass = NewRuntimeClass("CPortSettings", PortSettingsSize, &PortSettings_GetBaseClass, null);
    private static readonly CRuntimeClass* DataCaptureClass = NewRuntimeClass("CDataCapture", DataCaptureSize, &DataCapture_GetBaseClass, null);
    private static readonly CRuntimeClass* ALSTerminalClass = NewRuntimeClass("CALSTerminal", ALSTerminalSize, &ALSTerminal_GetBaseClass, null);
    private static readonly CRuntimeClass* ConnectDlgClass = NewRuntimeClass("CConnectDlg", ConnectDlgSize, &ConnectDlg_GetBaseClass, null);
    private static readonly CRuntimeClass* DiagDialogClass = NewRuntimeClass("CDiagDialog", DiagDialogSize, &DiagDialog_GetBaseClass, null);
    private static readonly CRuntimeClass* SensorInterfaceDocClass = NewRuntimeClass("CSensorInterfaceDoc", 116104, &SensorInterfaceDoc_GetBaseClass, &SensorInterfaceDoc_CreateObject);
    private static readonly CRuntimeClass* MainFrameClass = NewRuntimeClass("CMainFrame", 8672, &MainFrame_GetBaseClass, &MainFrame_CreateObject);

    /// <summary>
    /// No base map; InitInstance relies on the 0xE100 entry to reach SensorInterfaceApp_OnFileNew.
    /// </summary>
    private static readonly AFX_MSGMAP* SensorInterfaceAppMap = MessageMap(null,
        OnCommandEntry(0xE100u, (delegate*<CSensorInterfaceApp*, void>)&SensorInterfaceApp_OnFileNew),
        OnCommandEntry(0xE140u, (delegate*<CSensorInterfaceApp*, void>)&SensorInterfaceApp_OnAppAbout));
    /// <summary>
    /// No base map; the WM_APP + 1 message that SensorInterfaceDoc_Connect sends with the
    /// connection byte lands in MainFrame_OnSetStatus.
    /// </summary>
    private static readonly AFX_MSGMAP* MainFrameMap = MessageMap(null,
        OnMessageEntry(WM_CREATE, AfxSigCreate, (delegate*<CMainFrame*, tagCREATESTRUCTW*, int>)&MainFrame_OnCreate),
        OnMessageEntry(WM_APP + 1u, AfxSigMessage, (delegate*<CMainFrame*, uint, int, int>)&MainFrame_OnSetStatus));
    /// <summary>
    /// Chains to the dialog map. Ids 1003 to 1008 and 1010 are the seven baud radios of template
    /// 101, each with its own handler (1009 is not in that template), and 1011 is its Connect
    /// button.
    /// </summary>
    private static readonly AFX_MSGMAP* PortSettingsMap = MessageMap(&Dialog_GetThisMessageMap,
        OnCommandEntry(1003u, (delegate*<CPortSettings*, void>)&PortSettings_OnBaud1200),
        OnCommandEntry(1004u, (delegate*<CPortSettings*, void>)&PortSettings_OnBaud2400),
        OnCommandEntry(1005u, (delegate*<CPortSettings*, void>)&PortSettings_OnBaud4800),
        OnCommandEntry(1006u, (delegate*<CPortSettings*, void>)&PortSettings_OnBaud9600),
        OnCommandEntry(1007u, (delegate*<CPortSettings*, void>)&PortSettings_OnBaud19200),
        OnCommandEntry(1008u, (delegate*<CPortSettings*, void>)&PortSettings_OnBaud38400),
        OnCommandEntry(1010u, (delegate*<CPortSettings*, void>)&PortSettings_OnBaud57600),
        OnCommandEntry(1011u, (delegate*<CPortSettings*, void>)&PortSettings_OnConnectButton));
    /// <summary>
    /// Spin notices are keyed by the spin's id: by the template rule, 1074 drives edit 1071, 1075
    /// drives 1072, and 1080 drives 1079. 1068 and 1069 are the Manual and Automatic radios of
    /// template 102.
    /// </summary>
    private static readonly AFX_MSGMAP* DataCaptureMap = MessageMap(&Dialog_GetThisMessageMap,
        OnCommandEntry(1063u, (delegate*<CDataCapture*, void>)&DataCapture_OnStop),
        OnCommandEntry(1068u, (delegate*<CDataCapture*, void>)&DataCapture_OnManualCapture),
        OnCommandEntry(1069u, (delegate*<CDataCapture*, void>)&DataCapture_OnAutomaticCapture),
        MapEntry(WM_NOTIFY, UDN_DELTAPOS, 1074u, AfxSigNotify, (delegate*<CDataCapture*, tagNMHDR*, int*, void>)&DataCapture_OnDeltaposHourSpin),
        MapEntry(WM_NOTIFY, UDN_DELTAPOS, 1075u, AfxSigNotify, (delegate*<CDataCapture*, tagNMHDR*, int*, void>)&DataCapture_OnDeltaposMinuteSpin),
        MapEntry(WM_NOTIFY, UDN_DELTAPOS, 1080u, AfxSigNotify, (delegate*<CDataCapture*, tagNMHDR*, int*, void>)&DataCapture_OnDeltaposIntervalSpin),
        OnMessageEntry(WM_APP + 2u, AfxSigMessageVoid, (delegate*<CDataCapture*, uint, int, void>)&DataCapture_OnCaptureComplete));
    private static readonly AFX_MSGMAP* DynamicLEDMap = MessageMap(null,
        OnMessageEntry(WM_TIMER, AfxSigTimer, (delegate*<CDynamicLED*, uint, void>)&DynamicLED_OnTimer),
        OnMessageEntry(WM_DESTROY, AfxSigVoid, (delegate*<CDynamicLED*, void>)&DynamicLED_OnDestroy));
    private static readonly AFX_MSGMAP* DynamicTabCtrlMap = MessageMap(null,
        MapEntry(WM_REFLECT_NOTIFY, TCN_SELCHANGE, 0u, AfxSigNotify, (delegate*<CDynamicTabCtrl*, tagNMHDR*, int*, void>)&DynamicTabCtrl_OnSelchange));

    /// <summary>
    /// Each table sets only the slots its class overrides; the three tab dialog tables share
    /// DocDialog_OnOK and DocDialog_OnCancel.
    /// </summary>
    private static readonly ClassTable* SensorInterfaceAppTable = NewClassTable(new ClassTable
    {
        GetMessageMap = (delegate*<CSensorInterfaceApp*, AFX_MSGMAP*>)&SensorInterfaceApp_GetMessageMap,
    });
    private static readonly ClassTable* SensorInterfaceDocTable = NewClassTable(new ClassTable
    {
        RuntimeClass = (delegate*<CRuntimeClass*>)&SensorInterfaceDoc_GetThisClass,
    });
    private static readonly ClassTable* MainFrameTable = NewClassTable(new ClassTable
    {
        RuntimeClass = (delegate*<CRuntimeClass*>)&MainFrame_GetThisClass,
        GetMessageMap = (delegate*<CMainFrame*, AFX_MSGMAP*>)&MainFrame_GetMessageMap,
        PreCreateWindow = (delegate*<CMainFrame*, tagCREATESTRUCTW*, int>)&MainFrame_PreCreateWindow,
    });
    /// <summary>
    /// The only table here with a notice slot filled. Its OnRefresh slot is called by
    /// SensorInterfaceDoc_Connect on every registered dialog after each connect attempt or
    /// disconnect.
    /// </summary>
    private static readonly ClassTable* PortSettingsTable = NewClassTable(new ClassTable
    {
        RuntimeClass = (delegate*<CRuntimeClass*>)&PortSettings_GetThisClass,
        GetMessageMap = (delegate*<CPortSettings*, AFX_MSGMAP*>)&PortSettings_GetMessageMap,
        DoDataExchange = (delegate*<CPortSettings*, CDataExchange*, void>)&PortSettings_DoDataExchange,
        OnInitDialog = (delegate*<CPortSettings*, int>)&PortSettings_OnInitDialog,
        OnOK = (delegate*<CDocDialog*, void>)&DocDialog_OnOK,
        OnCancel = (delegate*<CDocDialog*, void>)&DocDialog_OnCancel,
        OnRefresh = (delegate*<CPortSettings*, void>)&PortSettings_OnRefresh,
    });
    private static readonly ClassTable* DataCaptureTable = NewClassTable(new ClassTable
    {
        RuntimeClass = (delegate*<CRuntimeClass*>)&DataCapture_GetThisClass,
        GetMessageMap = (delegate*<CDataCapture*, AFX_MSGMAP*>)&DataCapture_GetMessageMap,
        DoDataExchange = (delegate*<CDataCapture*, CDataExchange*, void>)&DataCapture_DoDataExchange,
        OnInitDialog = (delegate*<CDataCapture*, int>)&DataCapture_OnInitDialog,
        OnOK = (delegate*<CDocDialog*, void>)&DocDialog_OnOK,
        OnCancel = (delegate*<CDocDialog*, void>)&DocDialog_OnCancel,
    });
    private static readonly ClassTable* ALSTerminalTable = NewClassTable(new ClassTable
    {
        RuntimeClass = (delegate*<CRuntimeClass*>)&ALSTerminal_GetThisClass,
        GetMessageMap = (delegate*<CALSTerminal*, AFX_MSGMAP*>)&ALSTerminal_GetMessageMap,
        DoDataExchange = (delegate*<CALSTerminal*, CDataExchange*, void>)&ALSTerminal_DoDataExchange,
        OnInitDialog = (delegate*<CALSTerminal*, int>)&ALSTerminal_OnInitDialog,
        OnOK = (delegate*<CDocDialog*, void>)&DocDialog_OnOK,
        OnCancel = (delegate*<CDocDialog*, void>)&DocDialog_OnCancel,
    });
    private static readonly ClassTable* ConnectDlgTable = NewClassTable(new ClassTable
    {
        RuntimeClass = (delegate*<CRuntimeClass*>)&ConnectDlg_GetThisClass,
        GetMessageMap = (delegate*<CConnectDlg*, AFX_MSGMAP*>)&ConnectDlg_GetMessageMap,
        DoDataExchange = (delegate*<CConnectDlg*, CDataExchange*, void>)&ConnectDlg_DoDataExchange,
    });
    private static readonly ClassTable* AboutDlgTable = NewClassTable(new ClassTable
    {
        GetMessageMap = (delegate*<CAboutDlg*, AFX_MSGMAP*>)&AboutDlg_GetMessageMap,
        DoDataExchange = (delegate*<CAboutDlg*, CDataExchange*, void>)&AboutDlg_DoDataExchange,
    });
    private static readonly ClassTable* DiagDialogTable = NewClassTable(new ClassTable
    {
        RuntimeClass = (delegate*<CRuntimeClass*>)&DiagDialog_GetThisClass,
        DoDataExchange = (delegate*<CDiagDialog*, CDataExchange*, void>)&DiagDialog_DoDataExchange,
        OnInitDialog = (delegate*<CDiagDialog*, int>)&DiagDialog_OnInitDialog,
    });
    private static readonly ClassTable* DynamicLEDTable = NewClassTable(new ClassTable
    {
        GetMessageMap = (delegate*<CDynamicLED*, AFX_MSGMAP*>)&DynamicLED_GetMessageMap,
    });
    private static readonly ClassTable* DynamicTabCtrlTable = NewClassTable(new ClassTable
    {
        GetMessageMap = (delegate*<CDynamicTabCtrl*, AFX_MSGMAP*>)&DynamicTabCtrl_GetMessageMap,
    });

    internal static void Main()
    {
        Run(Console.In);
    }

    /// <summary>Constructs the app, runs its InitInstance, then the message loop on the typed lines.</summary>
    internal static void Run(TextReader reader)
    {
        // Construction stores the class table whose GetMessageMap slot leads to the app's map, so
        // it precedes InitInstance and the line loop.
        CSensorInterfaceApp* app = SensorInterfaceApp_Construct((CSensorInterfaceApp*)OperatorNew(AppSize));
        SensorInterfaceApp_InitInstance(app);
        WinApp_Run((CWinApp*)app, reader);
    }

    internal static CSensorInterfaceApp* SensorInterfaceApp_Construct(CSensorInterfaceApp* p)
    {
        *(ClassTable**)p = SensorInterfaceAppTable;
        return p;
    }

    internal static int SensorInterfaceApp_InitInstance(CSensorInterfaceApp* p)
    {
        // Registers the two runtime classes that carry creator functions as one document template.
        WinApp_AddDocTemplate((CWinApp*)p, SensorInterfaceDoc_GetThisClass(), MainFrame_GetThisClass());
        // Dispatches 0xE100 to the app itself; InitInstance returns 1 whatever that dispatch does.
        CmdTarget_OnCmdMsg(p, 0xE100u);
        return 1;
    }

    internal static AFX_MSGMAP* SensorInterfaceApp_GetThisMessageMap()
    {
        return SensorInterfaceAppMap;
    }

    internal static void SensorInterfaceApp_OnAppAbout(CSensorInterfaceApp* p)
    {
        CAboutDlg* about = AboutDlg_Construct((CAboutDlg*)OperatorNew(AboutDlgSize));
        Dialog_DoModal((CDialog*)about, 100u);
        OperatorDelete(about);
    }

    internal static CAboutDlg* AboutDlg_Construct(CAboutDlg* p)
    {
        *(ClassTable**)p = AboutDlgTable;
        CString_Set((ATL.CStringW*)((byte*)p + 148), "SensorInterface, Version 1.0");
        CString_Set((ATL.CStringW*)((byte*)p + 152), "Copyright (C) 2026");
        return p;
    }

    internal static AFX_MSGMAP* AboutDlg_GetMessageMap(CAboutDlg* p)
    {
        return Dialog_GetThisMessageMap();
    }

    internal static CSensorInterfaceDoc* SensorInterfaceDoc_Construct(CSensorInterfaceDoc* p)
    {
        *(ClassTable**)p = SensorInterfaceDocTable;
        // Defaults are port 1 at 9600 baud, so the first Connect dialog shows COM1.
        SensorInterfaceDoc_SetPortSettings(p, 1, 9600u);
        *ByteAt(p, ConnectedOffset) = 0;
        *IntAt(p, PacketIndexOffset) = 0;
        return p;
    }

    internal static CRuntimeClass* SensorInterfaceDoc_GetThisClass()
    {
        return SensorInterfaceDocClass;
    }

    /// <summary>Calls one notice of each listed dialog's class table; a null slot is the empty base notice.</summary>
    private static void SensorInterfaceDoc_NotifyDialogs(CSensorInterfaceDoc* p, int nSlot)
    {
        for (int index = 0; index < *IntAt(p, DialogCountOffset); index++)
        {
            CDocDialog* dialog = *(CDocDialog**)((byte*)p + DialogsOffset + index * 8);
            // Reads the class table as an array of pointers indexed by slot (e.g. slot 9 is
            // OnRefresh); dialogs whose table leaves that slot null are skipped.
            void* notice = ((void**)*(ClassTable**)dialog)[nSlot];
            if (notice != null)
            {
                ((delegate*<CDocDialog*, void>)notice)(dialog);
            }
        }
    }

    internal static void SensorInterfaceDoc_Connect(CSensorInterfaceDoc* p, bool bConnect)
    {
        nint* port = (nint*)((byte*)p + PortHandleOffset);
        // The device name is COM plus the stored number (port 3 opens COM3), with read and write
        // access and share mode 0.
        if (bConnect)
        {
            *port = CreateFileW("COM" + *IntAt(p, PortNumberOffset), GENERIC_READ | GENERIC_WRITE, 0u, null, OPEN_EXISTING, 0u, 0);
            // On failure only a message box appears; the connection byte keeps its old value, and
            // the notices below follow that value.
            if (*port == INVALID_HANDLE_VALUE)
            {
                AfxMessageBox("Cannot open COM" + *IntAt(p, PortNumberOffset) + ".");
            }
            else
            {
                // Only the length and the stored baud are filled. SetCommState's result is not
                // looked at, so the port counts as connected either way.
                _DCB dcb = new _DCB { DCBlength = (uint)sizeof(_DCB), BaudRate = (uint)*IntAt(p, PortBaudOffset) };
                SetCommState(*port, &dcb);
                *ByteAt(p, ConnectedOffset) = 1;
            }
        }
        else
        {
            CloseHandle(*port);
            *ByteAt(p, ConnectedOffset) = 0;
        }
        // Runs for success, failure and disconnect alike. A failed open with the byte at 0 calls
        // slot 8 (OnDisconnect) and then slot 9 (OnRefresh) on every registered dialog.
        SensorInterfaceDoc_NotifyDialogs(p, *ByteAt(p, ConnectedOffset) == 1 ? OnConnectSlot : OnDisconnectSlot);
        SensorInterfaceDoc_NotifyDialogs(p, OnRefreshSlot);
        // wParam carries the byte, 1 for connected and 0 otherwise.
        SendMessageW(WindowHandle(AfxGetMainWnd()), WM_APP + 1u, *ByteAt(p, ConnectedOffset), 0);
    }

    internal static void SensorInterfaceDoc_StopCapture(CSensorInterfaceDoc* p)
    {
        // The flush happens before any OnCaptureStopped notice runs.
        SensorInterfaceDoc_FlushLog(p);
        SensorInterfaceDoc_NotifyDialogs(p, OnCaptureStoppedSlot);
    }

    internal static void SensorInterfaceDoc_WriteToFile(CSensorInterfaceDoc* p, ATL.CStringW* szText, bool bAppend)
    {
        // Joins the folder string at 115940 with the name string at 115944 plus .txt: logs and
        // run1 give logs/run1.txt. With bAppend false, any existing file is replaced.
        string path = Path.Combine(CString_ToString((ATL.CStringW*)((byte*)p + 115940)), CString_ToString((ATL.CStringW*)((byte*)p + 115944)) + ".txt");
        if (bAppend)
        {
            File.AppendAllText(path, CString_ToString(szText));
        }
        else
        {
            File.WriteAllText(path, CString_ToString(szText));
        }
    }

    internal static CMainFrame* MainFrame_Construct(CMainFrame* p)
    {
        *(ClassTable**)p = MainFrameTable;
        *IntAt(p, 8664) = 0;
        return p;
    }

    internal static CRuntimeClass* MainFrame_GetThisClass()
    {
        return MainFrameClass;
    }

    internal static AFX_MSGMAP* MainFrame_GetThisMessageMap()
    {
        return MainFrameMap;
    }

    internal static int MainFrame_OnCreate(CMainFrame* p, tagCREATESTRUCTW* lpCreateStruct)
    {
        // The document must be passed as the frame's create parameter; every tab is bound to that
        // one document.
        CSensorInterfaceDoc* document = (CSensorInterfaceDoc*)lpCreateStruct->lpCreateParams;
        CDynamicTabCtrl* tabs = DynamicTabCtrl_Construct((CDynamicTabCtrl*)OperatorNew(DynamicTabCtrlSize));
        Wnd_Create((CWnd*)tabs, "tab", (CWnd*)p, 1001u);
        // Tab indices 0, 1 and 2 are port settings (template 101), data capture (102) and terminal
        // (103).
        MainFrame_AddTab(tabs, (CDocDialog*)PortSettings_Construct((CPortSettings*)OperatorNew(PortSettingsSize)), 101u, document);
        MainFrame_AddTab(tabs, (CDocDialog*)DataCapture_Construct((CDataCapture*)OperatorNew(DataCaptureSize)), 102u, document);
        MainFrame_AddTab(tabs, (CDocDialog*)ALSTerminal_Construct((CALSTerminal*)OperatorNew(ALSTerminalSize)), 103u, document);
        DynamicTabCtrl_SelectFirstTab(tabs);
        return 0;
    }

    private static void MainFrame_AddTab(CDynamicTabCtrl* tabs, CDocDialog* tab, uint nIDTemplate, CSensorInterfaceDoc* document)
    {
        // The document pointer is stored before Dialog_Create makes the window, and the window
        // exists before DynamicTabCtrl_AddTab reads its handle.
        DocDialog_SetDocument(tab, document);
        Dialog_Create((CDialog*)tab, nIDTemplate, (CWnd*)tabs);
        DynamicTabCtrl_AddTab(tabs, (CWnd*)tab);
    }

    internal static CRuntimeClass* DocDialog_GetThisClass()
    {
        return DocDialogClass;
    }

    /// <summary>The dialog joins its document's list of dialogs, which the document's notices reach.</summary>
    internal static int DocDialog_OnInitDialog(CDocDialog* p)
    {
        // Base initialisation runs first. The dialog then goes at index count: the third lands at
        // 248 + 2 * 8 = 264 in the document.
        Dialog_OnInitDialog((CDialog*)p);
        CSensorInterfaceDoc* document = *(CSensorInterfaceDoc**)((byte*)p + DocumentOffset);
        int count = *IntAt(document, DialogCountOffset);
        *(CDocDialog**)((byte*)document + DialogsOffset + count * 8) = p;
        *IntAt(document, DialogCountOffset) = count + 1;
        return 1;
    }

    internal static CPortSettings* PortSettings_Construct(CPortSettings* p)
    {
        *(ClassTable**)p = PortSettingsTable;
        // The lamp is constructed in place, not allocated, so it lives and dies with this dialog.
        DynamicLED_Construct((CDynamicLED*)((byte*)p + LedMemberOffset));
        *IntAt(p, BaudRateOffset) = 9600;
        *IntAt(p, 496) = 3;
        return p;
    }

    internal static CRuntimeClass* PortSettings_GetThisClass()
    {
        return PortSettingsClass;
    }

    internal static AFX_MSGMAP* PortSettings_GetThisMessageMap()
    {
        return PortSettingsMap;
    }

    internal static void PortSettings_UpdateStatus(CPortSettings* p)
    {
        // Connected shows colour code 2002 and disables the settings controls; disconnected shows
        // 2001 and enables them.
        bool connected = 1 == *ByteAt(*(CSensorInterfaceDoc**)((byte*)p + DocumentOffset), ConnectedOffset);
        DynamicLED_SetColour((CDynamicLED*)((byte*)p + LedMemberOffset), connected ? 2002u : 2001u, 1);
        PortSettings_EnableControls(p, !connected);
    }

    internal static void PortSettings_OnConnectButton(CPortSettings* p)
    {
        CSensorInterfaceDoc* document = *(CSensorInterfaceDoc**)((byte*)p + DocumentOffset);
        // While connected the button only disconnects; otherwise it asks for port and baud first.
        if (1 == *ByteAt(document, ConnectedOffset))
        {
            SensorInterfaceDoc_Disconnect(document);
            return;
        }
        // The Connect dialog is seeded with COMn in its string at 184 and this dialog's baud in
        // its int at 188; both are read back from there after OK.
        CConnectDlg* dialog = ConnectDlg_Construct((CConnectDlg*)OperatorNew(ConnectDlgSize));
        ATL.CStringW* port = (ATL.CStringW*)((byte*)dialog + 184);
        CString_Set(port, "COM" + *IntAt(document, PortNumberOffset));
        *IntAt(dialog, 188) = *IntAt(p, BaudRateOffset);
        // 1 is the OK result (button 1 in template 104). On Cancel nothing is stored and no
        // connect is tried, but the dialog is still freed.
        if (1 == Dialog_DoModal((CDialog*)dialog, 104u))
        {
            string name = CString_ToString(port);
            // Takes what follows the first three characters: COM7 gives 7, while COMX or COM gives
            // 0. Math.Min keeps Substring in range for names shorter than three.
            int.TryParse(name.Substring(Math.Min(3, name.Length)), out int number);
            // Stored before Connect, which reads port number and baud from the document.
            SensorInterfaceDoc_SetPortSettings(document, number, (uint)*IntAt(dialog, 188));
            SensorInterfaceDoc_Connect(document, true);
        }
        OperatorDelete(dialog);
    }

    internal static CDataCapture* DataCapture_Construct(CDataCapture* p)
    {
        *(ClassTable**)p = DataCaptureTable;
        return p;
    }

    internal static CRuntimeClass* DataCapture_GetThisClass()
    {
        return DataCaptureClass;
    }

    internal static AFX_MSGMAP* DataCapture_GetThisMessageMap()
    {
        return DataCaptureMap;
    }

    internal static CALSTerminal* ALSTerminal_Construct(CALSTerminal* p)
    {
        *(ClassTable**)p = ALSTerminalTable;
        return p;
    }

    internal static CRuntimeClass* ALSTerminal_GetThisClass()
    {
        return ALSTerminalClass;
    }

    /// <summary>The ALS Terminal and the Connect dialog have no entries of their own.</summary>
    internal static AFX_MSGMAP* ALSTerminal_GetThisMessageMap()
    {
        return Dialog_GetThisMessageMap();
    }

    internal static CConnectDlg* ConnectDlg_Construct(CConnectDlg* p)
    {
        *(ClassTable**)p = ConnectDlgTable;
        return p;
    }

    internal static CRuntimeClass* ConnectDlg_GetThisClass()
    {
        return ConnectDlgClass;
    }

    internal static AFX_MSGMAP* ConnectDlg_GetThisMessageMap()
    {
        return Dialog_GetThisMessageMap();
    }

    /// <summary>
    /// Stores the parent at 184 and, at 188, 105, the key of the progress template in
    /// DialogTemplates.
    /// </summary>
    internal static CDiagDialog* DiagDialog_Construct(CDiagDialog* p, CWnd* pParent)
    {
        *(ClassTable**)p = DiagDialogTable;
        *(CWnd**)((byte*)p + 184) = pParent;
        *IntAt(p, 188) = 105;
        return p;
    }

    internal static CRuntimeClass* DiagDialog_GetThisClass()
    {
        return DiagDialogClass;
    }

    internal static CDynamicLED* DynamicLED_Construct(CDynamicLED* p)
    {
        *(ClassTable**)p = DynamicLEDTable;
        return p;
    }

    internal static AFX_MSGMAP* DynamicLED_GetThisMessageMap()
    {
        return DynamicLEDMap;
    }

    internal static void DynamicLED_Redraw(CDynamicLED* p, bool bOff)
    {
        // Any colour code other than 2001 to 2003 gives 0x00FFFF.
        uint colour = *IntAt(p, LedColourOffset) switch
        {
            2001 => 0x0000FFu,
            2002 => 0x00FF00u,
            2003 => 0xFF0000u,
            _ => 0x00FFFFu,
        };
        // An off lamp, or the off phase of a flash, is drawn at half brightness. The shift halves
        // each byte and the mask clears the bit each byte receives from its neighbour: 0x00FF00 >>
        // 1 = 0x007F80, masked to 0x007F00.
        if (bOff || *IntAt(p, LedOnOffset) == 0)
        {
            colour = (colour >> 1) & 0x7F7F7Fu;
        }
        CPen pen;
        Pen_CreatePen(&pen, 0, 1, 0u);
        nint brush = CreateSolidBrush(colour);
        int dc = GetDC(WindowHandle(p));
        SelectObject(dc, (nint)pen.m_hObject);
        SelectObject(dc, brush);
        // Shape code 3001 draws a 16 by 16 ellipse; any other code draws a 16 by 16 rectangle.
        if (*IntAt(p, LedShapeOffset) == 3001)
        {
            Ellipse(dc, 0, 0, 16, 16);
        }
        else
        {
            Rectangle(dc, 0, 0, 16, 16);
        }
        // Each redraw frees the DC and its own pen and brush.
        ReleaseDC(WindowHandle(p), dc);
        DeleteObject(brush);
        DeleteObject((nint)pen.m_hObject);
        // A flashing lamp flips its on flag after each draw, so successive redraws alternate
        // between full and half brightness.
        if (*IntAt(p, LedFlashOffset) != 0)
        {
            *IntAt(p, LedOnOffset) = *IntAt(p, LedOnOffset) == 0 ? 1 : 0;
        }
    }

    internal static CDynamicTabCtrl* DynamicTabCtrl_Construct(CDynamicTabCtrl* p)
    {
        *(ClassTable**)p = DynamicTabCtrlTable;
        return p;
    }

    internal static AFX_MSGMAP* DynamicTabCtrl_GetThisMessageMap()
    {
        return DynamicTabCtrlMap;
    }

    internal static AFX_MSGMAP* DynamicTabCtrl_GetMessageMap(CDynamicTabCtrl* p)
    {
        return DynamicTabCtrl_GetThisMessageMap();
    }

    internal static void DynamicTabCtrl_AddTab(CDynamicTabCtrl* p, CWnd* pTab)
    {
        // The item index and handle index are both the old count: the second tab becomes item 1
        // with its handle at 120 + 1 * 4 = 124.
        int count = *IntAt(p, TabCountOffset);
        SendMessageW(WindowHandle(p), TCM_INSERTITEMW, (uint)count, 0);
        *IntAt(p, TabWindowsOffset + count * 4) = WindowHandle(pTab);
        *IntAt(p, TabCountOffset) = count + 1;
    }

    internal static void DynamicTabCtrl_SetActiveTab(CDynamicTabCtrl* p, int nTab)
    {
        // -1 means use the current selection; if that query also gives -1, no page matches below
        // and all are hidden.
        if (nTab == -1)
        {
            nTab = SendMessageW(WindowHandle(p), TCM_GETCURSEL, 0u, 0);
        }
        for (int index = 0; index < *IntAt(p, TabCountOffset); index++)
        {
            // 5 is SW_SHOW and 0 is SW_HIDE, so exactly the matching page is visible.
            ShowWindow(*IntAt(p, TabWindowsOffset + index * 4), index == nTab ? 5 : 0);
        }
        // DynamicTabCtrlTable leaves OnTabSelected null, so for this class
        // DynamicTabCtrl_OnTabSelected runs.
        void* onTabSelected = (*(ClassTable**)p)->OnTabSelected;
        if (onTabSelected != null)
        {
            ((delegate*<CDynamicTabCtrl*, int, void>)onTabSelected)(p, nTab);
        }
        else
        {
            DynamicTabCtrl_OnTabSelected(p, nTab);
        }
    }

    internal static void DynamicTabCtrl_OnSelchange(CDynamicTabCtrl* p, tagNMHDR* pNMHDR, int* pResult)
    {
        DynamicTabCtrl_SetActiveTab(p, -1);
        *pResult = 0;
    }
}
