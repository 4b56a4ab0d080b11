/*
 * Tests call Module1's routines directly on raw memory from OperatorNew and read the results back
 * at fixed byte offsets. Some tests also drive the stub window host with typed command lines
 * through Loop and search the "show" output for each control's line. They cover the lamp, the
 * capture and diagnostic dialogs, the document's log, packet and bit parsing, buffer size and
 * fullness, element serialization, HRESULT mapping, and framework defaults.
 */
using Xunit;
using static Typed;

public unsafe class PartTests
{
    private static CSensorInterfaceDoc* NewDocument()
    {
        return (CSensorInterfaceDoc*)Module1.SensorInterfaceDoc_CreateObject();
    }

    /// <summary>
    /// The string is built in a local and returned as a struct, so the caller owns its own CStringW
    /// value.
    /// </summary>
    private static ATL.CStringW String(string text)
    {
        ATL.CStringW value = default;
        Module1.CString_Set(&value, text);
        return value;
    }

    [Fact]
    public void Lamp_draws_once_when_steady_and_alternates_when_flashing()
    {
        CDynamicLED* lamp = Module1.DynamicLED_Construct((CDynamicLED*)Module1.OperatorNew(192u));
        // The lamp gets a window in the stub host, so its state appears in later "show" output.
        Module1.Wnd_Create((CWnd*)lamp, "static", (CWnd*)Module1.OperatorNew(64u), 1023u);
        Module1.DynamicLED_SetLED(lamp, (CWnd*)lamp, 2001u, 3001u, 0, 0, 1);
        Module1.DynamicLED_SetColour(lamp, 2002u, 1);
        Module1.DynamicLED_OnTimer(lamp, 1001u);
        Module1.DynamicLED_OnTimer(lamp, 1001u);
        // Two timer ticks in a row must leave the int at offset 188 at zero.
        Assert.Equal(0, *(int*)((byte*)lamp + 188));

        Module1.DynamicLED_ResetLED(lamp, 2004u, 3002u, 100, 1, 1);
        string output = Loop("show", "show", "show");
        Assert.Contains("lamp=ellipse #00FF00", output.Split('\n')[0]);
        Assert.Contains("lamp=rectangle #FFFF00", output.Split('\n')[1]);
        Assert.Contains("lamp=rectangle #7F7F00", output.Split('\n')[2]);
        Assert.Equal(0, *(int*)((byte*)lamp + 188));
    }

    [Fact]
    public void Stop_and_capture_complete_save_flush_the_log_and_enable_the_controls()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        CSensorInterfaceDoc* document = NewDocument();
        ATL.CStringW path = String(folder), prefix = String("log");
        Module1.SensorInterfaceDoc_SetCaptureSettings(document, &path, &prefix, false, false, false, false, false, false, false, 0, 0);
        // Seeds pending log text, so the log file's contents show how many times it was flushed.
        Module1.CString_Set((ATL.CStringW*)((byte*)document + 116040), "data;");
        CDataCapture* capture = Module1.DataCapture_Construct((CDataCapture*)Module1.OperatorNew(700u));
        Module1.DocDialog_SetDocument((CDocDialog*)capture, document);
        // Dialog_Create reads 102 as the template id and builds the controls that the typed lines
        // below address by id.
        Module1.Dialog_Create((CDialog*)capture, 102u, null);
        Module1.DataCapture_EnableControls(capture, false);
        // The handle that Attach stored in the dialog object, used to address the "send" line.
        int hwnd = *(int*)((byte*)capture + 32);

        // The message is 32770 = WM_APP + 2; the "send" line passes it straight to the dialog's
        // message map.
        string output = Loop("type 1071 5", "click 1063", $"send {hwnd} 32770 0 0", "show");
        Assert.Equal(5, *(short*)((byte*)capture + 312));
        // After the click and the message, the seeded text must appear twice in the file.
        Assert.Equal("data;data;", File.ReadAllText(Path.Combine(folder, "log.txt")));
        Assert.Contains("enabled=1", Shown(output, 1064));
        Assert.Contains("enabled=1", Shown(output, 1076));
    }

    [Fact]
    public void Diag_dialog_steps_resets_and_shows_a_message()
    {
        CDiagDialog* diag = Module1.DiagDialog_Construct((CDiagDialog*)Module1.OperatorNew(316u), null);
        Module1.DiagDialog_Create(diag);
        Module1.DiagDialog_StepProgress(diag);
        Module1.DiagDialog_StepProgress(diag);
        Assert.Equal(2, *(int*)((byte*)diag + 192));
        string output = Loop("show");
        // Both the counter at offset 192 and control 1017's position must show the two steps.
        Assert.Contains("range=0..1650 pos=2", Shown(output, 1017));

        Module1.DiagDialog_Create(diag);
        // 70000 does not fit in 16 bits; the expected maximum below is its low 16 bits: 70000 −
        // 65536 = 4464.
        Module1.DiagDialog_ResetProgress(diag, 70000);
        Assert.Equal(0, *(int*)((byte*)diag + 192));
        ATL.CStringW message = String("Busy");
        Module1.DiagDialog_SetMessage(diag, &message);
        output = Loop("show");
        Assert.Contains("range=0..4464 pos=0", Shown(output, 1017));
        Assert.Contains("\"Busy\"", Shown(output, 1109));
    }

    [Fact]
    public void Capture_settings_and_log_writes()
    {
        string folder = Directory.CreateTempSubdirectory().FullName, file = Path.Combine(folder, "run.txt");
        CSensorInterfaceDoc* document = NewDocument();
        byte* bytes = (byte*)document;
        ATL.CStringW path = String(folder), prefix = String("run"), text = String("old");
        Module1.SensorInterfaceDoc_SetCaptureSettings(document, &path, &prefix, true, false, false, false, true, true, false, 6, 30);
        // The flags and the two shorts passed in (6 and 30) must land at these offsets.
        Assert.Equal((1, 0, 1, 6, 30, 1, 0), (bytes[115926], bytes[115929], bytes[115930], *(short*)(bytes + 115934), *(short*)(bytes + 115936), bytes[116054], bytes[116055]));

        Module1.SensorInterfaceDoc_FlushLog(document);
        // No file is written while the pending flag at offset 116044 is clear.
        Assert.False(File.Exists(file));
        Module1.SensorInterfaceDoc_WriteToFile(document, &text, false);
        Module1.CString_Set((ATL.CStringW*)(bytes + 116040), "+log");
        bytes[116044] = 1;
        Module1.SensorInterfaceDoc_FlushLog(document);
        // FlushLog appends the pending text and clears the flag.
        Assert.Equal(("old+log", 0), (File.ReadAllText(file), bytes[116044]));
        Module1.SensorInterfaceDoc_WriteToFile(document, &text, false);
        // With false as the last argument, the write replaces the file, so only "old" remains.
        Assert.Equal("old", File.ReadAllText(file));
    }

    [Fact]
    public void Packets_come_from_the_ring_and_binary_strings_parse()
    {
        CSensorInterfaceDoc* document = NewDocument();
        byte* bytes = (byte*)document;
        "ABCDEFGH\r\n"u8.CopyTo(new Span<byte>(bytes + 13384 + 24 * 4100, 10));
        *(int*)(bytes + 115884) = 24;
        ATL.CStringW packet = default;
        Module1.SensorInterfaceDoc_GetPacket(document, &packet, 2u);
        // A length of 2 takes nothing and leaves the index at 24.
        Assert.Equal(24, *(int*)(bytes + 115884));
        Module1.SensorInterfaceDoc_GetPacket(document, &packet, 10u);
        Assert.Equal("ABCDEFGH", Module1.CString_ToString(&packet));
        // A length of 10 gives the text without CR and LF and moves the index to 0.
        Assert.Equal(0, *(int*)(bytes + 115884));

        ushort value;
        ATL.CStringW bits = String("1,0,1,0,1,0,1,0,1");
        Assert.True(Module1.SensorInterfaceDoc_ParseBinaryString(document, &bits, &value));
        // Digits fill bits from bit 15 downward, so the nine digits reach bit 7 and the 1s at bits
        // 15, 13, 11, 9 and 7 give 32768 + 8192 + 2048 + 512 + 128 = 43648.
        Assert.Equal(32768 + 8192 + 2048 + 512 + 128, value);
        bits = String("1,0,1");
        Assert.False(Module1.SensorInterfaceDoc_ParseBinaryString(document, &bits, &value));
        // Three digits are rejected, and the output is still set to 0.
        Assert.Equal(0, value);
    }

    [Fact]
    public void Buffers_report_size_and_fullness()
    {
        byte* buffer = (byte*)Module1.OperatorNew(64u);
        buffer[48] = 1;
        *(int*)(buffer + 44) = 7;
        uint size;
        Module1.PacketBuffer_GetBufferSize((CPacketBuffer*)buffer, &size);
        Assert.Equal(7u, size);
        // The section at offset 4 is entered on another thread that ends without leaving it; the
        // size must still read as 7 afterwards.
        Thread holder = new Thread(() => Module1.TryEnterCriticalSection((_RTL_CRITICAL_SECTION*)(buffer + 4)));
        holder.Start();
        holder.Join();
        Module1.CircularBuffer_GetBufferSize((CCircularBuffer*)buffer, &size);
        Assert.Equal(7u, size);

        // With flag 48 set and count 7 the buffer is full; setting offsets 28 and 32 to 1 and 8
        // makes it not full, and a count of −1 makes it full again.
        Assert.True(Module1.PacketBuffer_IsFull((CPacketBuffer*)buffer));
        *(int*)(buffer + 28) = 1;
        *(int*)(buffer + 32) = 8;
        Assert.False(Module1.PacketBuffer_IsFull((CPacketBuffer*)buffer));
        *(int*)(buffer + 44) = -1;
        Assert.True(Module1.PacketBuffer_IsFull((CPacketBuffer*)buffer));
    }

    [Fact]
    public void Elements_serialize_both_ways_and_reject_bad_input()
    {
        MemoryStream stream = new MemoryStream();
        CArchive* store = (CArchive*)Module1.OperatorNew(40u), load = (CArchive*)Module1.OperatorNew(40u);
        Module1.Archive_Construct(store, stream, false);
        Module1.Archive_Construct(load, stream, true);
        uint* elements = (uint*)Module1.OperatorNew(12u);
        elements[0] = 1u;
        elements[2] = 0xFFFFFFFFu;
        Module1.SerializeElements(store, elements, 3);
        stream.Position = 0;
        new Span<uint>(elements, 3).Clear();
        Module1.SerializeElements(load, elements, 3);
        // Three values, including the all-ones maximum, must survive a store and a load.
        Assert.Equal(new[] { 1u, 0u, 0xFFFFFFFFu }, new Span<uint>(elements, 3).ToArray());

        stream.Position = 4;
        // Loading from byte 4 cuts the stored data short, which must raise AfxException with Code
        // 3.
        Assert.Equal(3, Assert.Throws<AfxException>(() => Module1.SerializeElements(load, elements, 3)).Code);
        Module1.SerializeElements(store, null, 0);
        // A null array with count 0 is accepted, but a null array with count 1 throws the
        // invalid-argument exception.
        Assert.Equal("CInvalidArgException", Assert.Throws<AfxException>(() => Module1.SerializeElements(store, null, 1)).Message);
    }

    [Fact]
    public void HResults_become_memory_or_ole_exceptions()
    {
        Assert.Equal("CMemoryException", Assert.Throws<AfxException>(() => Module1.ThrowHResult(-2147024882)).Message);
        AfxException ole = Assert.Throws<AfxException>(() => Module1.ThrowHResult(-2147467259));
        // One HRESULT maps to CMemoryException; the other maps to COleException, which keeps the
        // HRESULT as its Code.
        Assert.Equal(("COleException", -2147467259), (ole.Message, ole.Code));
    }

    [Fact]
    public void Framework_defaults()
    {
        CWinApp* app = (CWinApp*)Module1.OperatorNew(256u);
        *(int*)((byte*)app + 172) = 0x2A;
        Assert.Equal(new[] { 32, 0, 8, 0, 2, 0 }, new[]
        {
            Module1.WinApp_RestoreAutosavedFilesAtRestart(app), Module1.WinApp_ReopenPreviousFilesAtRestart(app),
            Module1.WinApp_SupportsAutosaveAtInterval(app), Module1.WinApp_SupportsAutosaveAtRestart(app),
            Module1.WinApp_SupportsApplicationRecovery(app), Module1.WinApp_SupportsRestartManager(app),
        });
        Assert.Equal((5000u, 0u, 0), (Module1.WinApp_GetApplicationRecoveryPingInterval(app), Module1.WinApp_GetApplicationRestartFlags(app), Module1.WinAppEx_OnWorkspaceIdle(null, null)));
        Assert.Equal((1, 1, 1, 0, 0, 1), (Module1.FrameWndEx_OnCloseDockingPane(null, null), Module1.FrameWndEx_OnCloseMiniFrame(null, null),
            Module1.FrameWndEx_OnTearOffMenu(null, null, null), Module1.FrameWndEx_GetToolbarButtonToolTipText(null, null, null),
            Module1.FrameWndEx_OnMenuButtonToolHitTest(null, null, null), Module1.FrameWndEx_OnShowCustomizePane(null, null, 0u)));
    }
}
