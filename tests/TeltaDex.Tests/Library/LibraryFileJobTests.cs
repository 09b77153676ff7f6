/*
 * Checks the library's file jobs: ConfigSet, which writes and reads name:value lines;
 * BuildAssembly, which compiles C# source into an assembly stream; DeleteFolderController, which
 * reports deletion progress; and SevenZipExtractController, which extracts a 7z archive. Each test
 * gets its own temp folder, which Dispose deletes.
 */
using System.Reflection;
using QUAREFEN.Common.Tool;
using QUAREFEN.Common.Tool.Implementations;
using Xunit;

namespace TeltaDex.Tests.Library;

public class LibraryFileJobTests : IDisposable
{
    /// <summary>
    /// xUnit makes an instance for each test, so each test gets a folder of its own.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("tdx-lib-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ConfigSet_WritesNewAndAppendedFileAndReadsItBack()
    {
        string path = Path.Combine(_dir, "app.cfg");
        var cfg = new ConfigSet(path);
        cfg.SetConfigValue("Port", "8080");
        cfg.SetConfigValue("Host", "localhost");
        // Names are written in lower case: newFile writes the file from scratch, and appendFile
        // adds its lines after the ones already there.
        Assert.True(cfg.WriteConfigToFile(ConfigFile.newFile));
        var more = new ConfigSet(path);
        more.SetConfigValue("dir", @"c:\tools");
        Assert.True(more.WriteConfigToFile(ConfigFile.appendFile));

        // Passing true loads the file first, so PORT replaces port in its place and the other
        // lines keep their order.
        var read = new ConfigSet(path, true);
        read.SetConfigValue("PORT", "9090");
        read.WriteConfigToFile(ConfigFile.newFile);

        Assert.Equal(new[] { "port:9090", "host:localhost", @"dir:c:\tools" }, File.ReadAllLines(path));
    }

    [Fact]
    public void ConfigSet_StoresANameOnceAndReadsOnlyWhenAskedAndLinesWithAColon()
    {
        string path = Path.Combine(_dir, "app.cfg");
        // Lines without a colon, such as the empty line and name=old, are never loaded as values.
        File.WriteAllLines(path, new[] { "no separator", "", "name=old", "kept:yes" });
        // Passing false leaves the file unread, so appending adds only this object's values.
        var unread = new ConfigSet(path, false);
        unread.SetConfigValue("Mode", "a");
        // Mode and MODE are the same lower-case name, so the later value replaces the earlier one
        // and a single line is written.
        unread.SetConfigValue("MODE", "b");
        unread.WriteConfigToFile(ConfigFile.appendFile);
        Assert.Equal("mode:b", File.ReadAllLines(path).Last());

        var read = new ConfigSet(path, true);
        read.WriteConfigToFile(ConfigFile.newFile);
        // The rewrite keeps only the lines that were loaded, that is the ones with a colon.
        Assert.Equal(new[] { "kept:yes", "mode:b" }, File.ReadAllLines(path));
    }

    [Fact]
    public void AuthCsharp_CompilesSourceThatLoadsAndRunsAndUsesTheLibrary()
    {
        const string code = @"public static class Calc {
            public static int Twice(int x) => x * 2;
            public static int Code() => new QUAREFEN.Common.Tool.Pipeline.PipelineMessage { FunCode = 7 }.FunCode; }";
        using MemoryStream ms = code.BuildAssembly();
        Type calc = Assembly.Load(ms.ToArray()).GetType("Calc")!;
        Assert.Equal(42, calc.GetMethod("Twice")!.Invoke(null, new object[] { 21 }));
        Assert.Equal(7, calc.GetMethod("Code")!.Invoke(null, null));

        // The undefined name y is a compile error, and BuildAssembly throws with the compiler's
        // error code in its message.
        Assert.Contains("CS0103", Assert.Throws<Exception>(() => "public static class Bad { public static int F() => y; }".BuildAssembly()).Message);
    }

    [Fact]
    public void DeleteFolderController_DeletesTreeAndEndsAt100Completed()
    {
        string root = Path.Combine(_dir, "app");
        Directory.CreateDirectory(Path.Combine(root, "sub", "deep"));
        File.WriteAllText(Path.Combine(root, "a.txt"), "a");
        File.WriteAllText(Path.Combine(root, "tool.exe"), "x");
        File.WriteAllText(Path.Combine(root, "sub", "deep", "c.txt"), "c");
        var reports = new List<(double, bool)>();
        var deleter = new DeleteFolderController();
        // Progress is rounded to two places so that 66.67 compares exactly.
        deleter.DeleteProgressChanged += (s, e) => reports.Add((Math.Round(e.Progress, 2), e.IsCompleted));

        deleter.DeleteDirectory(root);

        Assert.False(Directory.Exists(root));
        // tool.exe goes first and counts as done, then a.txt (2 of 3), then sub (3 of 3).
        Assert.Equal(new[] { (66.67, false), (100d, false), (100d, true) }, reports);
    }

    [Fact]
    public void DeleteFolderController_MissingFolderReportsNothing()
    {
        var deleter = new DeleteFolderController();
        int reports = 0;
        deleter.DeleteProgressChanged += (s, e) => reports++;
        // A folder that doesn't exist raises no progress events.
        deleter.DeleteDirectory(Path.Combine(_dir, "none"));
        Assert.Equal(0, reports);
    }

    private string CopyArchive()
    {
        // The controller wants the native library file in place; the stand-in loads none.
        string lib = Path.Combine(AppContext.BaseDirectory, "lib", "7z.dll");
        Directory.CreateDirectory(Path.GetDirectoryName(lib)!);
        // An existing file is left as it is; only a missing one is made.
        if (!File.Exists(lib)) File.WriteAllText(lib, "");
        string zip = Path.Combine(_dir, "sample.7z");
        // The archive is copied into the test folder, so the default deletion never touches the
        // copy in the build output.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "sample.7z"), zip);
        return zip;
    }

    [Fact]
    public void SevenZipExtractController_ExtractsWithProgressAndDeletesArchive()
    {
        string zip = CopyArchive();
        string outDir = Path.Combine(_dir, "out");
        var reports = new List<(double, bool)>();
        var extractor = new SevenZipExtractController();
        extractor.ExtractProgressChanged += (s, e) => reports.Add((e.Progress, e.IsCompleted));

        // By default the archive is deleted after extraction, and the last report is 100 with
        // IsCompleted set.
        extractor.Extract7zFileWithProgress(zip, outDir);

        Assert.Equal("hello 7z\n", File.ReadAllText(Path.Combine(outDir, "app", "a.txt")));
        Assert.Equal("nested file\n", File.ReadAllText(Path.Combine(outDir, "app", "sub", "b.txt")));
        Assert.Equal((100d, true), reports.Last());
        Assert.False(File.Exists(zip));
    }

    [Fact]
    public void SevenZipExtractController_KeepsArchiveWhenAskedAndRejectsWrongNameOrMissingFile()
    {
        string zip = CopyArchive();
        var extractor = new SevenZipExtractController();
        // With deleteZip set to false, the archive is kept.
        extractor.Extract7zFileWithProgress(zip, Path.Combine(_dir, "out"), deleteZip: false);
        Assert.True(File.Exists(zip));

        string zipNamed = Path.ChangeExtension(zip, ".zip");
        File.Copy(zip, zipNamed);
        // The same archive under a .zip name is rejected on its name alone, and a missing file is
        // rejected too; each exception message is compared exactly.
        Assert.Equal("文件名不合法", Assert.Throws<Exception>(() => extractor.Extract7zFileWithProgress(zipNamed, _dir)).Message);
        Assert.Equal("解压文件不存在", Assert.Throws<Exception>(() => extractor.Extract7zFileWithProgress(Path.Combine(_dir, "none.7z"), _dir)).Message);
    }
}
