/*
 * Runs the built KaraImage.exe under mono as a separate process and checks its standard output and
 * exit code for help text, GIF info, frame pixel strings and error cases. Every test goes through
 * Run, which passes the given arguments after the executable path.
 */
using System.Diagnostics;
using Xunit;

// anim.gif: 4x3, two frames. Frame 0: two black columns, two white ones.
// Frame 1, rows from top: black white red green / blue gray(120) white black / white.
public class KaraImageTests
{
    /// <summary>
    /// Climbs five folders from the test output folder and reuses the name of the folder above it,
    /// so the matching build of the tool is found.
    /// </summary>
    static readonly string Exe = Path.Combine(AppContext.BaseDirectory, "../../../../../src/KaraImage/bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net48/KaraImage.exe");
    static readonly string Gif = Path.Combine(AppContext.BaseDirectory, "anim.gif");

    static (string Output, int Code) Run(params string[] args)
    {
        var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
        start.ArgumentList.Add(Exe);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        // Output is read to the end before WaitForExit, so a full pipe cannot stall the child.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, process.ExitCode);
    }

    [Fact]
    public void HelpPrintsUsageWithNoActionOrH()
    {
        foreach (var args in new[] { new string[0], new[] { "-h" } })
        {
            var (output, code) = Run(args);
            Assert.Contains("Usage:", output);
            Assert.Equal(0, code);
        }
    }

    [Fact]
    public void GetInfoOfGifPrintsWidthHeightFrameCount()
    {
        Assert.Equal(("4;3;2\n", 0), Run("getInfoOfGif", Gif));
    }

    [Fact]
    public void GetGifFramePrintsFrameRowsFromTop()
    {
        // Each frame-0 row is black, black, white, white, giving "eemm": 'e' marks dark, 'm'
        // light, rows joined without separators.
        Assert.Equal(("eemmeemmeemm", 0), Run("getGifFrame", Gif, "0"));
    }

    [Fact]
    public void GetGifFrameWeighsEachColourChannel()
    {
        // Red, blue and gray(120) come out dark and green light, so channels count unequally.
        Assert.Equal(("ememeememmmm", 0), Run("getGifFrame", Gif, "1"));
    }

    [Fact]
    public void GetGifFramePastTheLastGivesTheLast()
    {
        // Index 5 is past the two frames and yields frame 1's output.
        Assert.Equal(("ememeememmmm", 0), Run("getGifFrame", Gif, "5"));
    }

    [Theory]
    [InlineData(1, "Wrong number of arguments", "getInfoOfGif")]
    [InlineData(16, "Invalid action : X", "X")]
    [InlineData(5, "Unknown file", "getInfoOfGif", "missing.gif")]
    [InlineData(5, "Unknown file", "getGifFrame", "missing.gif", "0")]
    [InlineData(2, "", "getGifFrame", "anim.gif", "x")]
    public void MistakesExitWithTheirCode(int code, string message, params string[] args)
    {
        var result = Run(args);
        // The empty message in the "x" case always matches, so only its exit code 2 is checked.
        Assert.StartsWith(message, result.Output);
        Assert.Equal(code, result.Code);
    }
}
