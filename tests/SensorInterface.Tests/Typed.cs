using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the program by typed lines and returns what it printed.</summary>
internal static unsafe class Typed
{
    /// <summary>Starts the program on the lines.</summary>
    public static string Run(params string[] lines)
    {
        return Capture(() => Module1.Run(new StringReader(string.Join("\n", lines))));
    }

    /// <summary>Runs the message loop alone, over windows the test made itself.</summary>
    public static string Loop(params string[] lines)
    {
        return Capture(() => Module1.WinApp_Run(null, new StringReader(string.Join("\n", lines))));
    }

    private static string Capture(Action run)
    {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        run();
        return output.ToString();
    }

    /// <summary>The last line that show printed for the window with this id.</summary>
    public static string Shown(string output, int id)
    {
        return output.Split('\n').Last(line => line.Contains($" {id} \""));
    }

    public static string[] Messages(string output)
    {
        return output.Split('\n').Where(line => line.StartsWith("message: ")).ToArray();
    }
}
