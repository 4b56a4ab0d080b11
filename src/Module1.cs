internal unsafe partial class Module1
{
    /// <summary>
    /// Byte offset of the 32-bit window handle inside any window object; WindowHandle reads it and
    /// DynamicLED_SetLED copies it from the host control into the LED object.
    /// </summary>
    private const int HwndOffset = 32;
    /// <summary>
    /// Byte offset of the document pointer inside a document dialog, written by
    /// DocDialog_SetDocument and read by the capture dialog when it stops a capture.
    /// </summary>
    private const int DocumentOffset = 148;

    /// <summary>
    /// Each edit field below is a short, and its spin control object starts 4 bytes after it
    /// (312/316, 432/436, 564/568), so the handlers can reach a field and its spin from one base
    /// offset.
    /// </summary>
    private const int HourOffset = 312;
    private const int HourSpinOffset = 316;
    private const int MinuteOffset = 432;
    private const int MinuteSpinOffset = 436;
    private const int IntervalOffset = 564;
    private const int IntervalSpinOffset = 568;
    /// <summary>
    /// Int set by the radio group starting at control 1068; value 1 disables controls 1076 and
    /// 1077, and 0 lets them be enabled.
    /// </summary>
    private const int CaptureModeOffset = 304;

    /// <summary>
    /// These match the iPos and iDelta fields that follow the 12-byte NMHDR header in a 32-bit
    /// up-down notification; the deltapos handlers add them to get the new value.
    /// </summary>
    private const int NotifyPosOffset = 12;
    private const int NotifyDeltaOffset = 16;

    /// <summary>
    /// The progress control object is embedded at 196 and a plain step counter is kept next to it
    /// at 192.
    /// </summary>
    private const int ProgressOffset = 196;
    private const int ProgressCountOffset = 192;

    /// <summary>
    /// LED state ints: colour, shape, on flag, flash flag, a started flag set after the first timer
    /// tick, the current interval, the interval first given to SetLED, and the running timer id (0
    /// when no timer is running).
    /// </summary>
    private const int LedColourOffset = 156;
    private const int LedShapeOffset = 160;
    private const int LedOnOffset = 164;
    private const int LedFlashOffset = 168;
    private const int LedStartedOffset = 172;
    private const int LedIntervalOffset = 180;
    private const int LedInitialIntervalOffset = 184;
    private const int LedTimerOffset = 188;
    /// <summary>
    /// Id passed to SetTimer; OnTimer redraws only for this id and hands any other id to the
    /// default handler.
    /// </summary>
    private const uint LedTimerId = 1001u;

    private const int BaudRateOffset = 488;

    /// <summary>
    /// The document holds a ring of 25 packet slots of 4100 bytes starting at 13384; 13384 + 25 *
    /// 4100 = 115884, so the current slot index sits just after the last slot.
    /// </summary>
    private const int PacketIndexOffset = 115884;
    private const int PacketsOffset = 13384;
    private const int PacketSize = 4100;
    private const int PacketCount = 25;

    /// <summary>
    /// Standard Win32 values: UDM_SETRANGE is WM_USER+101, the PBM_ messages are WM_USER+1, +2, +4
    /// and +5, and TCM_SETCURSEL is TCM_FIRST+12.
    /// </summary>
    private const uint UDM_SETRANGE = 1125u;
    private const uint PBM_SETRANGE = 1025u;
    private const uint PBM_SETPOS = 1026u;
    private const uint PBM_SETSTEP = 1028u;
    private const uint PBM_STEPIT = 1029u;
    private const uint TCM_SETCURSEL = 4876u;
    /// <summary>
    /// HRESULT 0x8007000E, the out-of-memory code, which ThrowHResult turns into a memory
    /// exception.
    /// </summary>
    private const int E_OUTOFMEMORY = -2147024882;
    /// <summary>
    /// Largest element count whose byte size still fits in 32 bits: 536870911 * 4 = 2147483644, so
    /// chunk * 4 in SerializeElements cannot overflow.
    /// </summary>
    private const uint MaxArchiveChunk = 536870911u;

    /// <summary>
    /// The offset is counted in bytes, not in ints, because the pointer is stepped as a byte
    /// pointer before the cast.
    /// </summary>
    private static int* IntAt(void* p, int offset)
    {
        return (int*)((byte*)p + offset);
    }

    private static short* ShortAt(void* p, int offset)
    {
        return (short*)((byte*)p + offset);
    }

    private static byte* ByteAt(void* p, int offset)
    {
        return (byte*)p + offset;
    }

    /// <summary>
    /// Works on any address that starts a window object, including child controls embedded inside a
    /// dialog, because the handle sits at the same offset in each.
    /// </summary>
    private static int WindowHandle(void* wnd)
    {
        return *IntAt(wnd, HwndOffset);
    }

    /// <summary>
    /// The base document dialog's notification hooks below all have empty bodies, so calling them
    /// on the base does nothing.
    /// </summary>
    internal static void DocDialog_OnDataReceived(CDocDialog* p, ATL.CStringW* szData)
    {
    }

    internal static void DocDialog_OnConnect(CDocDialog* p)
    {
    }

    internal static void DocDialog_OnDisconnect(CDocDialog* p)
    {
    }

    internal static void DocDialog_OnRefresh(CDocDialog* p)
    {
    }

    internal static void DocDialog_OnDataMessage(CDocDialog* p, uint wParam, int lParam)
    {
    }

    internal static void DocDialog_OnStatusMessage(CDocDialog* p, uint wParam, int lParam)
    {
    }

    internal static void DocDialog_OnCaptureStopped(CDocDialog* p)
    {
    }

    internal static CRuntimeClass* ALSTerminal_GetBaseClass()
    {
        return DocDialog_GetThisClass();
    }

    /// <summary>
    /// The base exchange runs first, then the string at 296 is tied to control 1024.
    /// </summary>
    internal static void ALSTerminal_DoDataExchange(CALSTerminal* p, CDataExchange* pDX)
    {
        DocDialog_DoDataExchange((CDocDialog*)p, pDX);
        DDX_Text(pDX, 1024, (ATL.CStringW*)((byte*)p + 296));
    }

    internal static AFX_MSGMAP* ALSTerminal_GetMessageMap(CALSTerminal* p)
    {
        return ALSTerminal_GetThisMessageMap();
    }

    /// <summary>
    /// Returning 1 tells the dialog framework to give focus to the first control itself.
    /// </summary>
    internal static int ALSTerminal_OnInitDialog(CALSTerminal* p)
    {
        DocDialog_OnInitDialog((CDocDialog*)p);
        return 1;
    }

    internal static int Dialog_Create(CDialog* p, uint nIDTemplate, CWnd* pParentWnd)
    {
        // A template id is passed as a pointer whose value is the id; the ushort cast keeps only
        // the low 16 bits, so 70000 would become 4464.
        return Dialog_Create(p, (char*)(ushort)nIDTemplate, pParentWnd);
    }

    internal static void Wnd_Enable(CWnd* p)
    {
        // The last argument is the enable flag: 1 enables here and 0 disables in Wnd_Disable.
        EnableWindow(WindowHandle(p), 1);
    }

    internal static void Wnd_Disable(CWnd* p)
    {
        EnableWindow(WindowHandle(p), 0);
    }

    /// <summary>
    /// These object hooks have empty bodies, so dumping, validity checks and serializing do nothing
    /// for this type.
    /// </summary>
    internal static void Object_Dump(CObject* p, CDumpContext* dc)
    {
    }

    internal static void Object_AssertValid(CObject* p)
    {
    }

    internal static void Object_Serialize(CObject* p, CArchive* ar)
    {
    }

    internal static void CircularBuffer_GetBufferSize(CCircularBuffer* p, uint* pdwBuffSize)
    {
        int locked = 0;
        // Locking is used only when the byte at 48 is 1; TryEnter does not block, so when another
        // thread holds the section the size at 44 is read without the lock.
        if (1 == *ByteAt(p, 48))
        {
            locked = TryEnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)p + 4));
        }
        *pdwBuffSize = (uint)*IntAt(p, 44);
        // The section is left only when this call entered it, so a failed TryEnter is never paired
        // with a Leave.
        if (1 == *ByteAt(p, 48) && 1 == locked)
        {
            LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)p + 4));
        }
    }

    internal static CRuntimeClass* ConnectDlg_GetBaseClass()
    {
        return Dialog_GetThisClass();
    }

    internal static void ConnectDlg_DoDataExchange(CConnectDlg* p, CDataExchange* pDX)
    {
        // The string at 184 goes with control 1116 and the int at 188 with control 1115; the int
        // overload converts the text to and from a number.
        DDX_Text(pDX, 1116, (ATL.CStringW*)((byte*)p + 184));
        DDX_Text(pDX, 1115, IntAt(p, 188));
    }

    internal static AFX_MSGMAP* ConnectDlg_GetMessageMap(CConnectDlg* p)
    {
        return ConnectDlg_GetThisMessageMap();
    }

    internal static void Wnd_DoDataExchange(CWnd* p, CDataExchange* pDX)
    {
    }

    internal static CRuntimeClass* DataCapture_GetBaseClass()
    {
        return DocDialog_GetThisClass();
    }

    internal static void DataCapture_DoDataExchange(CDataCapture* p, CDataExchange* pDX)
    {
        // DDX_Radio stores the zero-based index of the checked button in the group that starts at
        // the given control id.
        DocDialog_DoDataExchange((CDocDialog*)p, pDX);
        DDX_Radio(pDX, 1064, IntAt(p, 296));
        DDX_Radio(pDX, 1066, IntAt(p, 300));
        DDX_Radio(pDX, 1068, IntAt(p, CaptureModeOffset));
        DDX_Text(pDX, 1070, (ATL.CStringW*)((byte*)p + 308));
        short* hour = ShortAt(p, HourOffset);
        DDX_Text(pDX, 1071, hour);
        // On a save pass DDV_MinMaxShort fails the exchange when the hour is outside 0..23; the
        // minute and interval checks below use 0..59 and 0..600.
        DDV_MinMaxShort(pDX, *hour, 0, 23);
        DDX_Control(pDX, 1074, (CWnd*)((byte*)p + HourSpinOffset));
        short* minute = ShortAt(p, MinuteOffset);
        DDX_Text(pDX, 1072, minute);
        DDX_Control(pDX, 1075, (CWnd*)((byte*)p + MinuteSpinOffset));
        DDV_MinMaxShort(pDX, *minute, 0, 59);
        // Check boxes 1076 and 1077 map to the ints at 552 and 556; the manual/automatic handlers
        // and EnableControls turn these two on and off.
        DDX_Check(pDX, 1076, IntAt(p, 552));
        DDX_Check(pDX, 1077, IntAt(p, 556));
        DDX_Text(pDX, 1078, (ATL.CStringW*)((byte*)p + 560));
        short* interval = ShortAt(p, IntervalOffset);
        DDX_Text(pDX, 1079, interval);
        DDV_MinMaxShort(pDX, *interval, 0, 600);
        DDX_Control(pDX, 1080, (CWnd*)((byte*)p + IntervalSpinOffset));
        DDX_Radio(pDX, 1073, IntAt(p, 692));
        DDX_Radio(pDX, 1088, IntAt(p, 696));
    }

    internal static AFX_MSGMAP* DataCapture_GetMessageMap(CDataCapture* p)
    {
        return DataCapture_GetThisMessageMap();
    }

    internal static void DataCapture_OnStop(CDataCapture* p)
    {
        // Control values are pulled into the members before the document stops, so the settings on
        // screen are the ones kept.
        Wnd_UpdateData((CWnd*)p, 1);
        SensorInterfaceDoc_StopCapture(*(CSensorInterfaceDoc**)((byte*)p + DocumentOffset));
        // Re-enables the settings controls, which still follows the capture-mode rule for 1076 and
        // 1077.
        DataCapture_EnableControls(p, true);
    }

    internal static void DataCapture_OnDeltaposHourSpin(CDataCapture* p, tagNMHDR* pNMHDR, int* pResult)
    {
        *ShortAt(p, HourOffset) = (short)(*IntAt(pNMHDR, NotifyDeltaOffset) + *IntAt(pNMHDR, NotifyPosOffset));
        // A save pass reads every control into its member and runs the range checks for all three
        // numeric fields.
        Wnd_UpdateData((CWnd*)p, 1);
        // Clamps the field to 0..23, so -1 becomes 0 and 30 becomes 23, before UpdateData(0)
        // writes the result back into the edit box.
        if (*ShortAt(p, HourOffset) < 0)
        {
            *ShortAt(p, HourOffset) = 0;
        }
        if (*ShortAt(p, HourOffset) >= 23)
        {
            *ShortAt(p, HourOffset) = 23;
        }
        Wnd_UpdateData((CWnd*)p, 0);
        *pResult = 0;
    }

    internal static void DataCapture_OnDeltaposMinuteSpin(CDataCapture* p, tagNMHDR* pNMHDR, int* pResult)
    {
        *ShortAt(p, MinuteOffset) = (short)(*IntAt(pNMHDR, NotifyDeltaOffset) + *IntAt(pNMHDR, NotifyPosOffset));
        Wnd_UpdateData((CWnd*)p, 1);
        // Same clamping as the hour handler but to 0..59, for example 75 becomes 59.
        if (*ShortAt(p, MinuteOffset) < 0)
        {
            *ShortAt(p, MinuteOffset) = 0;
        }
        if (*ShortAt(p, MinuteOffset) >= 59)
        {
            *ShortAt(p, MinuteOffset) = 59;
        }
        Wnd_UpdateData((CWnd*)p, 0);
        *pResult = 0;
    }

    internal static void DataCapture_OnDeltaposIntervalSpin(CDataCapture* p, tagNMHDR* pNMHDR, int* pResult)
    {
        *ShortAt(p, IntervalOffset) = (short)(*IntAt(pNMHDR, NotifyDeltaOffset) + *IntAt(pNMHDR, NotifyPosOffset));
        Wnd_UpdateData((CWnd*)p, 1);
        // Same clamping to 0..600, for example -5 becomes 0 and 700 becomes 600.
        if (*ShortAt(p, IntervalOffset) < 0)
        {
            *ShortAt(p, IntervalOffset) = 0;
        }
        if (*ShortAt(p, IntervalOffset) >= 600)
        {
            *ShortAt(p, IntervalOffset) = 600;
        }
        Wnd_UpdateData((CWnd*)p, 0);
        *pResult = 0;
    }

    internal static int DataCapture_OnInitDialog(CDataCapture* p)
    {
        DocDialog_OnInitDialog((CDocDialog*)p);
        // UDM_SETRANGE takes the upper limit in the low word and the lower limit in the high word
        // of lParam, so 23 gives a range of 0..23.
        SendMessageW(WindowHandle((byte*)p + HourSpinOffset), UDM_SETRANGE, 0u, 23);
        SendMessageW(WindowHandle((byte*)p + MinuteSpinOffset), UDM_SETRANGE, 0u, 59);
        SendMessageW(WindowHandle((byte*)p + IntervalSpinOffset), UDM_SETRANGE, 0u, 600);
        // With capture mode 1 the two check boxes start disabled, matching what OnAutomaticCapture
        // does when that radio is chosen.
        if (1 == *IntAt(p, CaptureModeOffset))
        {
            Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1076), 0);
            Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1077), 0);
        }
        return 1;
    }

    internal static void DataCapture_OnManualCapture(CDataCapture* p)
    {
        // Saves first so the capture-mode member reflects the radio just clicked before the check
        // boxes are toggled.
        Wnd_UpdateData((CWnd*)p, 1);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1076), 1);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1077), 1);
    }

    internal static void DataCapture_OnAutomaticCapture(CDataCapture* p)
    {
        Wnd_UpdateData((CWnd*)p, 1);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1076), 0);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1077), 0);
    }

    /// <summary>
    /// Sets every settings control to the same state, except 1076 and 1077, which are handled after
    /// the list.
    /// </summary>
    internal static void DataCapture_EnableControls(CDataCapture* p, bool bEnable)
    {
        int enable = bEnable ? 1 : 0;
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1064), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1065), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1066), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1067), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1068), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1069), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1070), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1071), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1074), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1072), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1075), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1078), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1080), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1079), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1081), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1062), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1082), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1083), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1084), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1085), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1086), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1073), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1087), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1088), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1089), enable);
        // When enabling, 1076 and 1077 come back only in capture mode 0; when disabling they are
        // always turned off, so a re-enable never overrides the mode.
        if (bEnable)
        {
            if (0 == *IntAt(p, CaptureModeOffset))
            {
                Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1076), 1);
                Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1077), 1);
            }
        }
        else
        {
            Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1076), enable);
            Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1077), enable);
        }
    }

    internal static void DataCapture_OnCaptureComplete(CDataCapture* p, uint wParam, int lParam)
    {
        // Does the same as OnStop; wParam and lParam are not used.
        Wnd_UpdateData((CWnd*)p, 1);
        SensorInterfaceDoc_StopCapture(*(CSensorInterfaceDoc**)((byte*)p + DocumentOffset));
        DataCapture_EnableControls(p, true);
    }

    internal static void ThrowHResult(int hr)
    {
        // Both throw helpers leave by exception, so the OLE exception is reached only for codes
        // other than out-of-memory.
        if (hr == E_OUTOFMEMORY)
        {
            AfxThrowMemoryException();
        }
        AfxThrowOleException(hr);
    }

    internal static CRuntimeClass* DiagDialog_GetBaseClass()
    {
        return Dialog_GetThisClass();
    }

    internal static void DiagDialog_DoDataExchange(CDiagDialog* p, CDataExchange* pDX)
    {
        // The progress control at 196 is tied to control 1017 and the message string at 312 to
        // control 1109.
        DDX_Control(pDX, 1017, (CWnd*)((byte*)p + ProgressOffset));
        DDX_Text(pDX, 1109, (ATL.CStringW*)((byte*)p + 312));
    }

    internal static int DiagDialog_Create(CDiagDialog* p)
    {
        // The parent window pointer is read from 184 and the template id from 188 of the object,
        // so both must be set before Create is called.
        CWnd* parent = *(CWnd**)((byte*)p + 184);
        uint templateId = (uint)*IntAt(p, 188);
        return Dialog_Create((CDialog*)p, templateId, parent);
    }

    internal static int DiagDialog_OnInitDialog(CDiagDialog* p)
    {
        Dialog_OnInitDialog((CDialog*)p);
        // PBM_SETRANGE takes the minimum in the low word and the maximum in the high word, so 1650
        // << 16 gives 0..1650; the step is then set to 1.
        SendMessageW(WindowHandle((byte*)p + ProgressOffset), PBM_SETRANGE, 0u, 1650 << 16);
        SendMessageW(WindowHandle((byte*)p + ProgressOffset), PBM_SETPOS, 0u, 0);
        SendMessageW(WindowHandle((byte*)p + ProgressOffset), PBM_SETSTEP, 1u, 0);
        return 1;
    }

    internal static void DiagDialog_StepProgress(CDiagDialog* p)
    {
        // Moves the bar by the step size of 1 and keeps the count at 192 in step with it, so the
        // count equals the number of steps since the last reset.
        SendMessageW(WindowHandle((byte*)p + ProgressOffset), PBM_STEPIT, 0u, 0);
        *IntAt(p, ProgressCountOffset) = *IntAt(p, ProgressCountOffset) + 1;
    }

    internal static void DiagDialog_ResetProgress(CDiagDialog* p, int nLimit)
    {
        // The limit is cut to 16 bits because PBM_SETRANGE holds it in one word; a limit of 70000
        // would become 4464.
        SendMessageW(WindowHandle((byte*)p + ProgressOffset), PBM_SETRANGE, 0u, (ushort)nLimit << 16);
        SendMessageW(WindowHandle((byte*)p + ProgressOffset), PBM_SETPOS, 0u, 0);
        SendMessageW(WindowHandle((byte*)p + ProgressOffset), PBM_SETSTEP, 1u, 0);
        *IntAt(p, ProgressCountOffset) = 0;
        // Pushes the members back to the controls, which also redisplays the current message text.
        Wnd_UpdateData((CWnd*)p, 0);
    }

    internal static void DiagDialog_SetMessage(CDiagDialog* p, ATL.CStringW* szMsg)
    {
        // Copies the text into the member at 312 and shows it right away with a load pass.
        CString_Assign((ATL.CStringW*)((byte*)p + 312), szMsg);
        Wnd_UpdateData((CWnd*)p, 0);
    }

    internal static CRuntimeClass* DocDialog_GetBaseClass()
    {
        return DialogEx_GetThisClass();
    }

    internal static void DocDialog_DoDataExchange(CDocDialog* p, CDataExchange* pDX)
    {
    }

    internal static void DocDialog_SetDocument(CDocDialog* p, CSensorInterfaceDoc* pDoc)
    {
        *(CSensorInterfaceDoc**)((byte*)p + DocumentOffset) = pDoc;
    }

    internal static void DocDialog_OnOK(CDocDialog* p)
    {
        // Only saves the control values; nothing here ends the dialog, so it stays open.
        Wnd_UpdateData((CWnd*)p, 1);
    }

    internal static void DocDialog_OnCancel(CDocDialog* p)
    {
        Wnd_UpdateData((CWnd*)p, 1);
    }

    internal static AFX_MSGMAP* DynamicLED_GetMessageMap(CDynamicLED* p)
    {
        return DynamicLED_GetThisMessageMap();
    }

    /// <summary>
    /// The LED takes the host control's window handle, so its timer messages go to that window.
    /// </summary>
    internal static void DynamicLED_SetLED(CDynamicLED* p, CWnd* pWnd, uint nIDColor, uint nIDShape, int nTimerInterval, int bFlash, int bInitiallyOn)
    {
        *IntAt(p, HwndOffset) = *IntAt(pWnd, HwndOffset);
        *IntAt(p, LedColourOffset) = (int)nIDColor;
        *IntAt(p, LedShapeOffset) = (int)nIDShape;
        *IntAt(p, LedFlashOffset) = bFlash;
        *IntAt(p, LedOnOffset) = bInitiallyOn;
        *IntAt(p, LedIntervalOffset) = nTimerInterval;
        *IntAt(p, LedInitialIntervalOffset) = nTimerInterval;
        // Any running timer is killed before deciding whether to start a new one, and its id is
        // cleared to 0.
        uint timer = (uint)*IntAt(p, LedTimerOffset);
        if (timer != 0u)
        {
            KillTimer(*IntAt(p, HwndOffset), timer);
            *IntAt(p, LedTimerOffset) = 0;
        }
        // A timer starts when flashing or when the LED has not yet drawn; with interval 0 and no
        // flash, as in PortSettings_OnInitDialog, the first tick draws and sets started and the
        // next tick kills the timer, giving one draw.
        if (bFlash != 0 || *IntAt(p, LedStartedOffset) == 0)
        {
            uint interval = (uint)*IntAt(p, LedIntervalOffset);
            *IntAt(p, LedTimerOffset) = (int)SetTimer(*IntAt(p, HwndOffset), LedTimerId, interval, 0);
        }
    }

    /// <summary>
    /// Unlike SetLED, this keeps the window handle and the initial interval, clears the started
    /// flag and always starts a timer.
    /// </summary>
    internal static void DynamicLED_ResetLED(CDynamicLED* p, uint nIDColor, uint nIDShape, int nTimerInterval, int bFlash, int bInitiallyOn)
    {
        *IntAt(p, LedColourOffset) = (int)nIDColor;
        *IntAt(p, LedShapeOffset) = (int)nIDShape;
        *IntAt(p, LedIntervalOffset) = nTimerInterval;
        *IntAt(p, LedFlashOffset) = bFlash;
        *IntAt(p, LedOnOffset) = bInitiallyOn;
        uint timer = (uint)*IntAt(p, LedTimerOffset);
        if (timer != 0u)
        {
            KillTimer(*IntAt(p, HwndOffset), timer);
            *IntAt(p, LedTimerOffset) = 0;
        }
        *IntAt(p, LedStartedOffset) = 0;
        uint interval = (uint)*IntAt(p, LedIntervalOffset);
        *IntAt(p, LedTimerOffset) = (int)SetTimer(*IntAt(p, HwndOffset), LedTimerId, interval, 0);
    }

    internal static void DynamicLED_OnTimer(CDynamicLED* p, uint nIDEvent)
    {
        // A zero interval with the LED already drawn means a one-shot display, so the timer is
        // stopped instead of redrawing.
        if (*IntAt(p, LedIntervalOffset) == 0 && *IntAt(p, LedStartedOffset) != 0)
        {
            uint timer = (uint)*IntAt(p, LedTimerOffset);
            if (timer != 0u)
            {
                KillTimer(*IntAt(p, HwndOffset), timer);
                *IntAt(p, LedTimerOffset) = 0;
            }
        }
        else if (LedTimerId == nIDEvent)
        {
            // Redraws on each tick of the LED's own timer and marks the LED as started after the
            // first one.
            DynamicLED_Redraw(p, false);
            if (*IntAt(p, LedStartedOffset) == 0)
            {
                *IntAt(p, LedStartedOffset) = 1;
            }
        }
        else
        {
            // Ticks from other timers are passed to the default window procedure.
            Wnd_Default((CWnd*)p);
        }
    }

    internal static void DynamicLED_SetColour(CDynamicLED* p, uint unColour, int bOn)
    {
        *IntAt(p, LedColourOffset) = (int)unColour;
        // Keeps the current shape, interval and flash flag and restarts the LED with the new
        // colour and on state; it uses the current interval, not the one first given to SetLED.
        DynamicLED_ResetLED(p, unColour, (uint)*IntAt(p, LedShapeOffset), *IntAt(p, LedIntervalOffset), *IntAt(p, LedFlashOffset), bOn);
    }

    internal static void DynamicLED_OnDestroy(CDynamicLED* p)
    {
        // The base destroy runs first, then any LED timer is killed and its id cleared.
        Wnd_OnDestroy((CWnd*)p);
        uint timer = (uint)*IntAt(p, LedTimerOffset);
        if (timer != 0u)
        {
            KillTimer(*IntAt(p, HwndOffset), timer);
            *IntAt(p, LedTimerOffset) = 0;
        }
    }

    internal static int Pen_CreatePen(CPen* p, int nPenStyle, int nWidth, uint crColor)
    {
        // Creates a GDI pen and hands it to the pen object; the result is the attach result.
        return GdiObject_Attach((CGdiObject*)p, (void*)CreatePen(nPenStyle, nWidth, crColor));
    }

    internal static void DynamicTabCtrl_OnTabSelected(CDynamicTabCtrl* p, int nSel)
    {
    }

    internal static void DynamicTabCtrl_SelectFirstTab(CDynamicTabCtrl* p)
    {
        // Selects tab 0 through the control itself and then passes -1 to SetActiveTab.
        SendMessageW(WindowHandle(p), TCM_SETCURSEL, 0u, 0);
        DynamicTabCtrl_SetActiveTab(p, -1);
    }

    internal static void DeleteObject(void* p)
    {
        // Frees raw memory only; the create functions use it to release a block whose constructor
        // threw.
        OperatorDelete(p);
    }

    internal static CObject* MainFrame_CreateObject()
    {
        // Allocates 8672 raw bytes and constructs the frame in place; an allocation failure gives
        // null.
        CMainFrame* frame = (CMainFrame*)OperatorNew(8672u);
        if (frame == null)
        {
            return null;
        }
        try
        {
            return (CObject*)MainFrame_Construct(frame);
        }
        catch
        {
            DeleteObject(frame);
            throw;
        }
    }

    internal static CRuntimeClass* MainFrame_GetBaseClass()
    {
        return FrameWndEx_GetThisClass();
    }

    internal static AFX_MSGMAP* MainFrame_GetMessageMap(CMainFrame* p)
    {
        return MainFrame_GetThisMessageMap();
    }

    internal static int MainFrame_PreCreateWindow(CMainFrame* p, tagCREATESTRUCTW* cs)
    {
        return FrameWndEx_PreCreateWindow((CFrameWndEx*)p, cs) != 0 ? 1 : 0;
    }

    /// <summary>
    /// Stores wParam in the int at 8664; lParam is ignored and 0 is returned.
    /// </summary>
    internal static int MainFrame_OnSetStatus(CMainFrame* p, uint wParam, int lParam)
    {
        *IntAt(p, 8664) = (int)wParam;
        return 0;
    }

    /// <summary>
    /// These frame overrides return fixed values and do no other work.
    /// </summary>
    internal static int FrameWndEx_OnCloseDockingPane(CFrameWndEx* p, CDockablePane* pWnd)
    {
        return 1;
    }

    internal static int FrameWndEx_OnCloseMiniFrame(CFrameWndEx* p, CPaneFrameWnd* pWnd)
    {
        return 1;
    }

    internal static int FrameWndEx_OnTearOffMenu(CFrameWndEx* p, CMFCPopupMenu* pMenuPopup, CPane* pBar)
    {
        return 1;
    }

    internal static void FrameWndEx_OnDrawMenuLogo(CFrameWndEx* p, CDC* pDC, CMFCPopupMenu* pMenu, CRect* rectLogo)
    {
    }

    internal static int FrameWndEx_GetToolbarButtonToolTipText(CFrameWndEx* p, CMFCToolBarButton* pButton, ATL.CStringW* strTTText)
    {
        return 0;
    }

    internal static int FrameWndEx_OnMenuButtonToolHitTest(CFrameWndEx* p, CMFCToolBarButton* pButton, tagTOOLINFOW* pTI)
    {
        return 0;
    }

    internal static int FrameWndEx_OnShowCustomizePane(CFrameWndEx* p, CMFCPopupMenu* pMenuPane, uint uiToolbarID)
    {
        // Adds the default buttons through the frame helper embedded at 292 and reports that the
        // pane was handled.
        FrameImpl_AddDefaultButtonsToCustomizePane((CFrameImpl*)((byte*)p + 292), pMenuPane, uiToolbarID);
        return 1;
    }

    internal static void SerializeElements(CArchive* ar, uint* pElements, int nCount)
    {
        // A null array is allowed only when the count is 0.
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }
        uint remaining = (uint)nCount;
        uint* element = pElements;
        // Bit 0 of the int at 24 selects the direction: clear writes the elements to the archive,
        // set reads them.
        if ((*IntAt(ar, 24) & 1) == 0)
        {
            while (remaining > 0u)
            {
                // Works in chunks of at most MaxArchiveChunk elements so the byte count fits 32
                // bits; 600000000 elements go as 536870911 and then 63129089.
                uint chunk = remaining < MaxArchiveChunk ? remaining : MaxArchiveChunk;
                Archive_Write(ar, element, chunk * 4u);
                remaining = remaining - chunk;
                element = element + chunk;
            }
        }
        else
        {
            while (remaining > 0u)
            {
                uint chunk = remaining < MaxArchiveChunk ? remaining : MaxArchiveChunk;
                uint byteCount = chunk * 4u;
                // A short read throws an archive exception with code 3, the end-of-file cause, so
                // the return after it is never reached.
                if (Archive_Read(ar, element, byteCount) != byteCount)
                {
                    AfxThrowArchiveException(3, null);
                    return;
                }
                remaining = remaining - chunk;
                element = element + chunk;
            }
        }
    }

    internal static void PacketBuffer_GetBufferSize(CPacketBuffer* p, uint* pdwBuffSize)
    {
        int locked = 0;
        // Same locking pattern as CircularBuffer_GetBufferSize: try the section at 4 only when the
        // byte at 48 is 1, and read the size at 44.
        if (1 == *ByteAt(p, 48))
        {
            locked = TryEnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)p + 4));
        }
        *pdwBuffSize = (uint)*IntAt(p, 44);
        if (1 == *ByteAt(p, 48) && 1 == locked)
        {
            LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)p + 4));
        }
    }

    internal static bool PacketBuffer_IsFull(CPacketBuffer* p)
    {
        int locked = 0;
        // A zero int at 28 is reported as full at once, without touching the lock.
        if (0 == *IntAt(p, 28))
        {
            return true;
        }
        if (1 == *ByteAt(p, 48))
        {
            locked = TryEnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)p + 4));
        }
        // Full when the size at 44 is at least the capacity at 32, compared unsigned; 100 of 100
        // is full, 99 of 100 is not.
        bool full = (uint)*IntAt(p, 44) >= (uint)*IntAt(p, 32);
        if (1 == *ByteAt(p, 48) && 1 == locked)
        {
            LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)p + 4));
        }
        return full;
    }

    internal static CRuntimeClass* PortSettings_GetBaseClass()
    {
        return DocDialog_GetThisClass();
    }

    internal static void PortSettings_DoDataExchange(CPortSettings* p, CDataExchange* pDX)
    {
        DocDialog_DoDataExchange((CDocDialog*)p, pDX);
        // The LED object embedded in the dialog is tied to control 1023, the baud radio group
        // starting at 1003 to the int at 496, and control 1127 to the object at 900.
        DDX_Control(pDX, 1023, (CWnd*)((byte*)p + LedMemberOffset));
        DDX_Radio(pDX, 1003, IntAt(p, 496));
        DDX_Control(pDX, 1127, (CWnd*)((byte*)p + 900));
    }

    internal static AFX_MSGMAP* PortSettings_GetMessageMap(CPortSettings* p)
    {
        return PortSettings_GetThisMessageMap();
    }

    internal static int PortSettings_OnInitDialog(CPortSettings* p)
    {
        DocDialog_OnInitDialog((CDocDialog*)p);
        // Sets up the LED on control 1023 with interval 0, no flash and on, so it draws once and
        // then stops its timer.
        DynamicLED_SetLED((CDynamicLED*)((byte*)p + LedMemberOffset), Wnd_GetDlgItem((CWnd*)p, 1023), 2001u, 3001u, 0, 0, 1);
        PortSettings_UpdateStatus(p);
        // Status is refreshed before the load pass so the controls show it.
        Wnd_UpdateData((CWnd*)p, 0);
        return 1;
    }

    internal static void PortSettings_OnBaud1200(CPortSettings* p)
    {
        // Each baud handler saves the controls, stores its rate in the int at 488 and reloads the
        // controls.
        Wnd_UpdateData((CWnd*)p, 1);
        *IntAt(p, BaudRateOffset) = 1200;
        Wnd_UpdateData((CWnd*)p, 0);
    }

    internal static void PortSettings_OnBaud2400(CPortSettings* p)
    {
        Wnd_UpdateData((CWnd*)p, 1);
        *IntAt(p, BaudRateOffset) = 2400;
        Wnd_UpdateData((CWnd*)p, 0);
    }

    internal static void PortSettings_OnBaud4800(CPortSettings* p)
    {
        Wnd_UpdateData((CWnd*)p, 1);
        *IntAt(p, BaudRateOffset) = 4800;
        Wnd_UpdateData((CWnd*)p, 0);
    }

    internal static void PortSettings_OnBaud9600(CPortSettings* p)
    {
        Wnd_UpdateData((CWnd*)p, 1);
        *IntAt(p, BaudRateOffset) = 9600;
        Wnd_UpdateData((CWnd*)p, 0);
    }

    internal static void PortSettings_OnBaud19200(CPortSettings* p)
    {
        Wnd_UpdateData((CWnd*)p, 1);
        *IntAt(p, BaudRateOffset) = 19200;
        Wnd_UpdateData((CWnd*)p, 0);
    }

    internal static void PortSettings_OnBaud38400(CPortSettings* p)
    {
        Wnd_UpdateData((CWnd*)p, 1);
        *IntAt(p, BaudRateOffset) = 38400;
        Wnd_UpdateData((CWnd*)p, 0);
    }

    internal static void PortSettings_OnBaud57600(CPortSettings* p)
    {
        Wnd_UpdateData((CWnd*)p, 1);
        *IntAt(p, BaudRateOffset) = 57600;
        Wnd_UpdateData((CWnd*)p, 0);
    }

    internal static void PortSettings_EnableControls(CPortSettings* p, bool bEnable)
    {
        int enable = bEnable ? 1 : 0;
        // Turns the baud radio buttons and the other port controls on or off together.
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1003), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1004), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1005), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1006), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1007), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1008), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1010), enable);
        Wnd_EnableWindow(Wnd_GetDlgItem((CWnd*)p, 1127), enable);
    }

    internal static void PortSettings_OnRefresh(CPortSettings* p)
    {
        PortSettings_UpdateStatus(p);
    }

    internal static AFX_MSGMAP* SensorInterfaceApp_GetMessageMap(CSensorInterfaceApp* p)
    {
        return SensorInterfaceApp_GetThisMessageMap();
    }

    internal static void SensorInterfaceApp_OnFileNew(CSensorInterfaceApp* p)
    {
        WinApp_OnFileNew((CWinAppEx*)p);
    }

    internal static void AboutDlg_DoDataExchange(CAboutDlg* p, CDataExchange* pDX)
    {
        DDX_Text(pDX, 1110, (ATL.CStringW*)((byte*)p + 148));
        DDX_Text(pDX, 1111, (ATL.CStringW*)((byte*)p + 152));
    }

    internal static void SensorInterfaceApp_LoadCustomState(CSensorInterfaceApp* p)
    {
    }

    internal static void SensorInterfaceApp_SaveCustomState(CSensorInterfaceApp* p)
    {
    }

    internal static void WinAppEx_PreLoadState(CWinAppEx* p)
    {
    }

    internal static int WinAppEx_OnWorkspaceIdle(CWinAppEx* p, CWnd* pWnd)
    {
        return 0;
    }

    /// <summary>
    /// Recovery ping interval in milliseconds.
    /// </summary>
    internal static uint WinApp_GetApplicationRecoveryPingInterval(CWinApp* p)
    {
        return 5000u;
    }

    internal static void* WinApp_GetApplicationRecoveryParameter(CWinApp* p)
    {
        return null;
    }

    internal static uint WinApp_GetApplicationRestartFlags(CWinApp* p)
    {
        return 0u;
    }

    internal static int WinApp_RestoreAutosavedFilesAtRestart(CWinApp* p)
    {
        // Each flag test returns the masked bit, not 1, so a set flag here gives 32; callers must
        // test for nonzero.
        return *IntAt(p, 172) & 32;
    }

    internal static int WinApp_ReopenPreviousFilesAtRestart(CWinApp* p)
    {
        return *IntAt(p, 172) & 16;
    }

    internal static int WinApp_SupportsAutosaveAtInterval(CWinApp* p)
    {
        return *IntAt(p, 172) & 8;
    }

    internal static int WinApp_SupportsAutosaveAtRestart(CWinApp* p)
    {
        return *IntAt(p, 172) & 4;
    }

    internal static int WinApp_SupportsApplicationRecovery(CWinApp* p)
    {
        return *IntAt(p, 172) & 2;
    }

    internal static int WinApp_SupportsRestartManager(CWinApp* p)
    {
        return *IntAt(p, 172) & 1;
    }

    internal static CObject* SensorInterfaceDoc_CreateObject()
    {
        // Allocates 116104 raw bytes for the document, which covers the packet ring and the
        // settings fields read below.
        CSensorInterfaceDoc* document = (CSensorInterfaceDoc*)OperatorNew(116104u);
        if (document == null)
        {
            return null;
        }
        try
        {
            return (CObject*)SensorInterfaceDoc_Construct(document);
        }
        catch
        {
            DeleteObject(document);
            throw;
        }
    }

    internal static CRuntimeClass* SensorInterfaceDoc_GetBaseClass()
    {
        return Document_GetThisClass();
    }

    internal static void SensorInterfaceDoc_Serialize(CSensorInterfaceDoc* p, CArchive* ar)
    {
    }

    internal static void SensorInterfaceDoc_SetPortSettings(CSensorInterfaceDoc* p, int nPort, uint dwBaud)
    {
        *IntAt(p, PortNumberOffset) = nPort;
        *IntAt(p, PortBaudOffset) = (int)dwBaud;
    }

    internal static void SensorInterfaceDoc_GetPacket(CSensorInterfaceDoc* p, ATL.CStringW* szData, uint dwNumBytes)
    {
        // Asks for a buffer of dwNumBytes characters; with 2 or fewer nothing is copied, the
        // buffer is not released and the slot index does not move.
        char* buffer = CString_GetBuffer((ATL.CSimpleStringW*)szData, (int)dwNumBytes);
        if (2u < dwNumBytes)
        {
            uint index = 0u;
            // The last two bytes of the request are not copied; asking for 10 copies 8 bytes and
            // puts the terminator at index 8.
            uint length = dwNumBytes - 2u;
            int* packetIndex = IntAt(p, PacketIndexOffset);
            while (index < length)
            {
                // Each byte of the current slot is widened to one character; slot 2 starts at
                // 13384 + 2 * 4100 = 21584 in the document.
                buffer[index] = (char)*((byte*)p + (*packetIndex * PacketSize + index) + PacketsOffset);
                index = index + 1u;
            }
            buffer[index] = '\0';
            // A length of -1 makes the string measure itself up to the first zero, so a zero byte
            // in the packet shortens it.
            CString_ReleaseBuffer((ATL.CSimpleStringW*)szData, -1);
            *ByteAt(p, 115923) = 0;
            *packetIndex = *packetIndex + 1;
            // The index wraps after slot 24 back to 0, so the ring is read in order.
            if (PacketCount <= *packetIndex)
            {
                *packetIndex = 0;
            }
        }
    }

    internal static void SensorInterfaceDoc_SetCaptureSettings(CSensorInterfaceDoc* p, ATL.CStringW* szPathName, ATL.CStringW* szPrefix, bool bAutoR, bool bTimestamp, bool bAutoM, bool bAutoXW, bool bDailyCapture, bool bResetA, bool bCaptureA, short nHour, short nMinute)
    {
        // Stores the path and prefix strings, then the flags; bTimestamp is stored after bAutoXW,
        // and bCaptureA sits before bResetA in memory.
        CString_Assign((ATL.CStringW*)((byte*)p + 115940), szPathName);
        CString_Assign((ATL.CStringW*)((byte*)p + 115944), szPrefix);
        *(bool*)((byte*)p + 115926) = bAutoR;
        *(bool*)((byte*)p + 115927) = bAutoM;
        *(bool*)((byte*)p + 115928) = bAutoXW;
        *(bool*)((byte*)p + 115929) = bTimestamp;
        *(bool*)((byte*)p + 115930) = bDailyCapture;
        *(bool*)((byte*)p + 115932) = bResetA;
        *(bool*)((byte*)p + 115931) = bCaptureA;
        *ShortAt(p, 115934) = nHour;
        *ShortAt(p, 115936) = nMinute;
        *ByteAt(p, 116032) = 0;
        // The bytes at 116054 and 116055 hold the inverse of bCaptureA and bResetA.
        if (bCaptureA)
        {
            *ByteAt(p, 116054) = 0;
        }
        else
        {
            *ByteAt(p, 116054) = 1;
        }
        if (bResetA)
        {
            *ByteAt(p, 116055) = 0;
        }
        else
        {
            *ByteAt(p, 116055) = 1;
        }
    }

    internal static void SensorInterfaceDoc_Disconnect(CSensorInterfaceDoc* p)
    {
        // Only a connected flag of exactly 1 leads to a disconnect, done through Connect(false).
        if (1 == *ByteAt(p, ConnectedOffset))
        {
            SensorInterfaceDoc_Connect(p, false);
        }
    }

    internal static void SensorInterfaceDoc_FlushLog(CSensorInterfaceDoc* p)
    {
        ATL.CStringW* log = (ATL.CStringW*)((byte*)p + 116040);
        // An empty log is skipped; otherwise it is written with the flag true and the byte at
        // 116044 cleared, while the string itself is not emptied here.
        if (0 < CString_GetLength((ATL.CSimpleStringW*)log))
        {
            SensorInterfaceDoc_WriteToFile(p, log, true);
            *ByteAt(p, 116044) = 0;
        }
    }

    internal static bool SensorInterfaceDoc_ParseBinaryString(CSensorInterfaceDoc* p, ATL.CStringW* szData, ushort* punValue)
    {
        *punValue = 0;
        // The first non-comma character maps to bit 15 and each later one to the next lower bit.
        ushort bit = 32768;
        int length = CString_GetLength((ATL.CSimpleStringW*)szData);
        // The input must be exactly 17 characters, such as 16 digits with one comma; any other
        // length returns false with the value left at 0.
        if (17 != length)
        {
            return false;
        }
        char* buffer = CString_GetBuffer((ATL.CSimpleStringW*)szData, 80);
        for (int index = 0; index < 17; index++)
        {
            char character = buffer[index];
            // Commas are skipped wherever they are, and any character other than '1' counts as 0;
            // "10000000,00000001" gives 32768 + 1 = 32769.
            if (',' != character)
            {
                if ('1' == character)
                {
                    *punValue = (ushort)(*punValue + bit);
                }
                // After 16 digits the bit reaches 0, so a 17th digit in a string with no comma
                // adds nothing.
                bit = (ushort)(bit >> 1);
            }
        }
        // Releasing with -1 restores the length from the terminator after the buffer was requested
        // with room for 80 characters.
        CString_ReleaseBuffer((ATL.CSimpleStringW*)szData, -1);
        return true;
    }
}
