/*
 * Main makes one temp folder and runs six jobs in a fixed order: config file, in-memory compile,
 * pipe link, wait handle, folder delete and 7z extract. The web jobs run after them, and the
 * finally block removes the folder even when a job throws. ConfigJob, DeleteJob and SevenZipJob
 * write under that folder, while CompileJob, PipeJob and WaitJob work in memory, over a pipe and
 * across threads. Only PipeJob and the web jobs are awaited; the other jobs block the main thread
 * until they finish.
 */
using System.Reflection;
using System.Text;
using QUAREFEN.Common.Tool;
using QUAREFEN.Common.Tool.Enums;
using QUAREFEN.Common.Tool.Implementations;

namespace CommonToolExample;

/// <summary>
/// Runs the library's own jobs on files made in a temp folder and prints what came back.
/// Usage: dotnet run --project examples/CommonToolExample [-- path/to/archive.7z]
/// </summary>
internal static class Program
{
    /// <summary>
    /// Upper bound for each await in PipeJob, so a link that never connects or never delivers ends
    /// the run with a TimeoutException instead of hanging.
    /// </summary>
    private static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);

    private static async Task Main(string[] args)
    {
        string dir = Directory.CreateTempSubdirectory("tdx-example-").FullName;
        try
        {
            ConfigJob(dir);
            CompileJob();
            await PipeJob();
            WaitJob();
            DeleteJob(dir);
            // Only the first argument ending in .7z (in any case) is passed; with none,
            // SevenZipJob prints its skip line and returns.
            SevenZipJob(dir, args.FirstOrDefault(a => a.EndsWith(".7z", StringComparison.OrdinalIgnoreCase)));
            // Web-platform jobs (WebJobs.cs) are called here.
            await WebJobs.RunAsync(args);
        }
        finally
        {
            // The delete is recursive and runs after a failing job too, so the job's exception
            // still propagates once the folder is gone.
            Directory.Delete(dir, true);
        }
    }

    private static void ConfigJob(string dir)
    {
        string path = Path.Combine(dir, "app.cfg");
        var cfg = new ConfigSet(path);
        cfg.SetConfigValue("Port", "8080");
        cfg.SetConfigValue("Host", "localhost");
        cfg.WriteConfigToFile(ConfigFile.newFile);
        var more = new ConfigSet(path);
        more.SetConfigValue("Mode", "test");
        more.WriteConfigToFile(ConfigFile.appendFile);
        // Opened with true after the new-file write and the append above, then rewritten as a new
        // file with key PORT; the printed lines are what that last write left in app.cfg.
        var read = new ConfigSet(path, true);
        read.SetConfigValue("PORT", "9090");
        read.WriteConfigToFile(ConfigFile.newFile);
        Console.WriteLine("ConfigSet, read back with Port changed: " + string.Join(", ", File.ReadAllLines(path)));
    }

    private static void CompileJob()
    {
        using MemoryStream ms = "public static class Greeter { public static string Hello(string n) => \"Hello, \" + n; }".BuildAssembly();
        // The source declares no namespace, so the type is found as plain Greeter; if the type or
        // method is missing, the ! turns the null into a NullReferenceException on the next call.
        MethodInfo hello = Assembly.Load(ms.ToArray()).GetType("Greeter")!.GetMethod("Hello")!;
        // Hello is static, so Invoke takes a null target; the result is "Hello, " + "TeltaDex",
        // printed as "Hello, TeltaDex".
        Console.WriteLine("AuthCsharp: " + hello.Invoke(null, new object[] { "TeltaDex" }));
    }

    private static (PipelineLink Link, Task<string> Id, Task<byte[]> Got) Side(string who, bool isClient)
    {
        // RunContinuationsAsynchronously keeps the awaiting code in PipeJob from running inline on
        // the link's callback thread, and TrySetResult ignores any later success or data after the
        // first.
        var id = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var got = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        var link = new PipelineLink((_, data) => got.TrySetResult(data), (state, sid, _) =>
        {
            Console.WriteLine($"PipelineLink: {who} {state}");
            if (state == EStateType.LINK_SUCCESS) id.TrySetResult(sid);
        }) { IsClient = isClient };
        return (link, id.Task, got.Task);
    }

    private static async Task PipeJob()
    {
        // Each pipe end blocks a pool thread while it waits.
        ThreadPool.SetMinThreads(32, 32);
        // The process id makes the pipe name unique, so two runs at the same time don't meet on
        // one pipe.
        string name = "tdx-example-" + Environment.ProcessId;
        var server = Side("server", false);
        var client = Side("client", true);
        server.Link.ServiceStart(name);
        client.Link.ClientStart(name);
        // Both ends must report LINK_SUCCESS before anything is sent, because the ids they give
        // are needed as targets below; each wait has its own 30-second limit.
        string serverId = await server.Id.WaitAsync(Limit), clientId = await client.Id.WaitAsync(Limit);
        client.Link.SendPipelineMessage(1, new[] { "hello" }, clientId);
        Console.WriteLine("PipelineLink: server got " + Encoding.UTF8.GetString(await server.Got.WaitAsync(Limit)));
        // Got completes on the first data callback only, so the printed length is whatever that
        // first callback carried out of these 3 MiB (3,145,728 bytes).
        server.Link.Send(serverId, new byte[3 * 1024 * 1024]);
        Console.WriteLine($"PipelineLink: client got {(await client.Got.WaitAsync(Limit)).Length} bytes");
        client.Link.Dispose();
        server.Link.Dispose();
    }

    private static void WaitJob()
    {
        var handle = new ManualResetEventHandle<string>("none", 5000);
        // The task polls every 10 ms until the main thread is inside WaitOne, then waits 100 ms
        // more, so Set arrives while the wait is in progress.
        _ = Task.Run(async () =>
        {
            while (!handle.IsWaitOne) await Task.Delay(10);
            await Task.Delay(100);
            handle.Set("done");
        });
        handle.WaitOne();
        Console.WriteLine($"ManualResetEventHandle: released by Set with \"{handle.GetValue()}\", timed out: {handle.IsWaitOutTime}");
        // Nothing calls Set on this handle, so WaitOne below can return only through the handle's
        // own time limit, which the message counts as 300 plus the 200 added.
        var timed = new ManualResetEventHandle<string>("none", 300);
        timed.AddAwaitTimes(200);
        timed.WaitOne();
        Console.WriteLine($"ManualResetEventHandle: released after 300+200 ms with \"{timed.GetValue()}\", timed out: {timed.IsWaitOutTime}");
    }

    private static void DeleteJob(string dir)
    {
        string root = Path.Combine(dir, "app");
        // Builds app/app.exe, app/a.txt and app/sub/b.txt, which are three files and one subfolder
        // for the controller to remove.
        Directory.CreateDirectory(Path.Combine(root, "sub"));
        File.WriteAllText(Path.Combine(root, "app.exe"), "x");
        File.WriteAllText(Path.Combine(root, "a.txt"), "a");
        File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "b");
        var deleter = new DeleteFolderController();
        // The 0.## format prints at most two decimals, so 33.333 shows as 33.33 and 100 as 100.
        deleter.DeleteProgressChanged += (_, e) => Console.WriteLine($"DeleteFolderController: {e.Progress:0.##}% completed: {e.IsCompleted}");
        deleter.DeleteDirectory(root);
        Console.WriteLine($"DeleteFolderController: folder still there: {Directory.Exists(root)}");
    }

    private static void SevenZipJob(string dir, string? archive)
    {
        if (archive == null || !File.Exists(archive))
        {
            Console.WriteLine("SevenZipExtractController: skipped; pass a .7z path, e.g. tests/TeltaDex.Tests/Data/sample.7z");
            return;
        }
        // The controller wants <AppBase>/lib/7z.dll; the SevenZipSharp stand-in loads no native library.
        string lib = Path.Combine(AppContext.BaseDirectory, "lib", "7z.dll");
        // The folder and an empty 7z.dll are created only when missing, so an existing library
        // file is never overwritten.
        Directory.CreateDirectory(Path.GetDirectoryName(lib)!);
        if (!File.Exists(lib)) File.WriteAllText(lib, "");
        // The controller extracts from a copy inside the temp folder, so the archive named on the
        // command line is left alone; the last line reports whether that copy still exists.
        string copy = Path.Combine(dir, Path.GetFileName(archive));
        File.Copy(archive, copy);
        string outDir = Path.Combine(dir, "out");
        var extractor = new SevenZipExtractController();
        extractor.ExtractProgressChanged += (_, e) => Console.WriteLine($"SevenZipExtractController: {e.Progress}% completed: {e.IsCompleted}");
        extractor.Extract7zFileWithProgress(copy, outDir);
        // Lists every extracted file in all subfolders, with its path relative to out and its
        // trimmed text.
        foreach (string f in Directory.GetFiles(outDir, "*", SearchOption.AllDirectories))
            Console.WriteLine($"SevenZipExtractController: {Path.GetRelativePath(outDir, f)} = {File.ReadAllText(f).Trim()}");
        Console.WriteLine($"SevenZipExtractController: archive copy deleted: {!File.Exists(copy)}");
    }
}
