/*
 * Drives the whole program through typed command lines with Run from Typed, then reads back what
 * it printed. Shown picks out the last "show" line for a window id, and Messages picks out the
 * "message: " lines. Some tests also read an int straight from the main window object at byte
 * offset 8664.
 */
using Xunit;
using static Typed;

public unsafe class ProgramTests
{
    [Fact]
    public void Start_builds_the_tabs_and_draws_the_lamp_red()
    {
        // Shown takes the last matching line, so only the second "show" is checked.
        string output = Run("show", "show");
        Assert.Contains("lamp=ellipse #FF0000", Shown(output, 1023));
        // At start, only pane 101 of the three tab panes is visible.
        Assert.Contains("visible=1", Shown(output, 101));
        Assert.Contains("visible=0", Shown(output, 102));
        Assert.Contains("visible=0", Shown(output, 103));
    }

    [Fact]
    public void Each_baud_radio_sets_the_rate_and_its_index()
    {
        // The two arrays pair by index: clicking ids[3] (1006) must make field 1115 of dialog 1011
        // show "9600"; "click 2" closes the dialog afterwards.
        int[] ids = { 1003, 1004, 1005, 1006, 1007, 1008, 1010 };
        int[] bauds = { 1200, 2400, 4800, 9600, 19200, 38400, 57600 };
        for (int index = 0; index < ids.Length; index++)
        {
            string output = Run($"click {ids[index]}", "click 1011", "show", "click 2");
            Assert.Contains($"\"{bauds[index]}\"", Shown(output, 1115));
            // Only the clicked radio may be checked; every other id must print check=0.
            Assert.All(ids, id => Assert.Contains(id == ids[index] ? "check=1" : "check=0", Shown(output, id)));
        }
    }

    [Fact]
    public void Connect_and_disconnect_through_the_connect_dialog()
    {
        // The port list comes from the folder named in SENSORINTERFACE_PORTS, so only COM3 exists
        // here, and opening COM4 fails further down.
        string ports = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(ports, "COM3"), "");
        Environment.SetEnvironmentVariable("SENSORINTERFACE_PORTS", ports);

        // A baud of "abc" gives one message, and window 104 stays visible.
        string output = Run("click 1011", "type 1116 COM3", "type 1115 abc", "click 1", "show");
        Assert.Equal(new[] { "message: Please enter an integer." }, Messages(output));
        Assert.Contains("visible=1", Shown(output, 104));

        output = Run("click 1011", "type 1116 COM3", "type 1115 19200", "click 1", "show");
        Assert.Contains("#00FF00", Shown(output, 1023));
        Assert.Contains("enabled=0", Shown(output, 1003));
        Assert.Contains("enabled=0", Shown(output, 1127));
        // The int at offset 8664 is 1 after this connect; after the next run it is 0.
        Assert.Equal(1, *(int*)((byte*)Module1.AfxGetMainWnd() + 8664));

        output = Run("click 1011", "type 1116 COM3", "click 1", "click 1011", "show");
        Assert.Contains("#FF0000", Shown(output, 1023));
        Assert.Contains("enabled=1", Shown(output, 1010));
        Assert.Equal(0, *(int*)((byte*)Module1.AfxGetMainWnd() + 8664));

        output = Run("click 1011", "type 1116 COM4", "click 1", "show");
        Assert.Equal(new[] { "message: Cannot open COM4." }, Messages(output));
        Assert.Contains("#FF0000", Shown(output, 1023));
    }

    [Fact]
    public void Data_capture_checks_each_field()
    {
        // Each field is first typed one past its limit and checked with 1063, then set back in
        // range. That gives one message per field: 24 for 0–23, 60 for 0–59, 601 for 0–600, then
        // "x". The final 600 passes silently.
        string output = Run("tab 1", "type 1071 24", "click 1063", "type 1071 23", "type 1072 60", "click 1063", "type 1072 59",
            "type 1079 601", "click 1063", "type 1079 x", "click 1063", "type 1079 600", "click 1063");
        Assert.Equal(new[]
        {
            "message: Enter an integer between 0 and 23.",
            "message: Enter an integer between 0 and 59.",
            "message: Enter an integer between 0 and 600.",
            "message: Please enter an integer.",
        }, Messages(output));
    }

    [Fact]
    public void Spins_stay_within_their_ranges()
    {
        string output = Run("tab 1", "type 1071 7", "spin 1074 1", "show", "type 1071 23", "spin 1074 1",
            "spin 1075 -1", "type 1079 600", "spin 1080 1", "show");
        // Splitting on "CPortSettings" keeps only the first "show": 7 spun up once gives 8.
        Assert.Contains("\"8\"", Shown(output.Split("CPortSettings")[1], 1071));
        // From the second "show", spinning past a limit leaves the value at 23, 0 and 600.
        Assert.Contains("\"23\"", Shown(output, 1071));
        Assert.Contains("\"0\"", Shown(output, 1072));
        Assert.Contains("\"600\"", Shown(output, 1079));
    }

    [Fact]
    public void Automatic_capture_disables_the_manual_checks()
    {
        string output = Run("tab 1", "click 1069", "show");
        Assert.Contains("enabled=0", Shown(output, 1076));
        Assert.Contains("enabled=0", Shown(output, 1077));
        output = Run("tab 1", "click 1069", "click 1068", "show");
        Assert.Contains("enabled=1", Shown(output, 1076));
        Assert.Contains("enabled=1", Shown(output, 1077));
    }

    [Fact]
    public void Enter_and_escape_keep_a_tab_open()
    {
        // Enter (1) and Escape (2) leave the typed text and pane 103 in place.
        string output = Run("tab 2", "type 1024 hello", "click 1", "click 2", "show");
        Assert.Contains("\"hello\" enabled=1 visible=1", Shown(output, 1024));
        Assert.Contains("visible=1", Shown(output, 103));
    }

    [Fact]
    public void About_box_shows_name_and_copyright()
    {
        string output = Run("click 57664", "show", "click 1", "show");
        Assert.Contains("\"SensorInterface, Version 1.0\"", Shown(output, 1110));
        Assert.Contains("\"Copyright (C) 2026\"", Shown(output, 1111));
        // After the about box closes with OK, no line for id 100 may follow the second
        // "CMainFrame" in the output.
        Assert.DoesNotContain(" 100 \"", output.Split("CMainFrame")[2]);
    }

    [Fact]
    public void Tabs_switch_and_ignore_a_tab_that_is_not_there()
    {
        // Tab 5 is ignored, so tab 1 stays shown.
        string output = Run("tab 1", "tab 5", "show");
        Assert.Contains("visible=0", Shown(output, 101));
        Assert.Contains("visible=1", Shown(output, 102));
        Assert.Contains("visible=0", Shown(output, 103));
    }

    [Fact]
    public void Frame_takes_the_status_message()
    {
        // Sending message 32769 with 5 makes the frame store 5 at the same offset.
        Run("send 1 32769 5 0");
        CMainFrame* frame = (CMainFrame*)Module1.AfxGetMainWnd();
        Assert.Equal(5, *(int*)((byte*)frame + 8664));
        Assert.Equal(1, Module1.MainFrame_PreCreateWindow(frame, null));
    }
}
