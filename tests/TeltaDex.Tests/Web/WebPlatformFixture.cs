/*
 * Runs the WebPlatform server as a child dotnet process for the "Web" test collection, on a
 * loopback port picked up front, with its data inside a per-fixture temp folder. The constructor
 * blocks until the server prints a line containing "listening", and fails if it exits first or 60
 * seconds pass. Tests then take WebUrlManager instances aimed at that port, numbered scratch
 * folders and raw TCP peers. Dispose kills the process tree and deletes the temp folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using QUAREFEN.Common.Tool.Implementations;
using Xunit;

namespace TeltaDex.Tests.Web;

/// <summary>
/// Starts the stand-in web platform (stubs/WebPlatform, built with the tests) on a free port with
/// a fresh data folder, and stops it after the Web tests.
/// </summary>
public sealed class WebPlatformFixture : IDisposable
{
    private readonly Process _server;
    /// <summary>
    /// The server's data folder and every Dir() folder live under this one folder, so a single
    /// delete in Dispose removes them all.
    /// </summary>
    private readonly string _temp = Directory.CreateTempSubdirectory("teltadex-web").FullName;
    /// <summary>
    /// Incremented atomically, so parallel tests get distinct folders t1, t2 and so on.
    /// </summary>
    private int _dirs;

    public int Port { get; } = FreePort();

    /// <summary>The checkout's top folder, where TeltaDex.sln lies.</summary>
    public static string Root { get; } = FindRoot();

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder, one parent at a time, until a folder holds the
        // solution file.
        while (!File.Exists(Path.Combine(dir.FullName, "TeltaDex.sln")))
            dir = dir.Parent!;
        return dir.FullName;
    }

    public WebPlatformFixture()
    {
        // With BaseDirectory at bin/Debug/net10.0, the parent's name is "Debug", and that
        // configuration is used to find the server build.
        string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in new[] { Path.Combine(Root, "stubs", "WebPlatform", "bin", configuration, "net10.0", "WebPlatform.dll"),
                                       "--port", Port.ToString(), "--data", Path.Combine(_temp, "data") })
            start.ArgumentList.Add(arg);
        var ready = new TaskCompletionSource();
        _server = new Process { StartInfo = start, EnableRaisingEvents = true };
        _server.OutputDataReceived += (s, e) => { if (e.Data?.Contains("listening") == true) ready.TrySetResult(); };
        // Standard error is read only to keep its pipe drained.
        _server.ErrorDataReceived += (s, e) => { };
        // An exit before readiness makes Wait throw. TrySet leaves a later exit without effect.
        _server.Exited += (s, e) => ready.TrySetException(new InvalidOperationException("The stand-in web platform exited."));
        _server.Start();
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();
        try
        {
            if (!ready.Task.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The stand-in web platform did not start.");
        }
        catch
        {
            // No instance exists after a failed constructor, so the process and folder are cleaned
            // up here before rethrowing.
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Tests may pass another port, such as one from FreePort or Peer.
    /// </summary>
    public WebUrlManager Url(int? port = null)
    {
        var url = new WebUrlManager();
        url.Configure("127.0.0.1", port ?? Port);
        return url;
    }

    /// <summary>A new empty folder for one test.</summary>
    public string Dir() => Directory.CreateDirectory(Path.Combine(_temp, "t" + Interlocked.Increment(ref _dirs))).FullName;

    /// <summary>A peer of the test's own on 127.0.0.1 that serves the given number of connections.</summary>
    public static int Peer(int connections, Action<Socket> serve)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The background thread accepts exactly the given number of connections one after another,
        // ignores exceptions from serve, then stops listening.
        new Thread(() =>
        {
            for (int i = 0; i < connections; i++)
                try { using var socket = listener.AcceptSocket(); serve(socket); } catch (Exception) { }
            listener.Stop();
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>A port nobody listens on.</summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        try
        {
            // Kill(true) ends the whole process tree. Ignoring InvalidOperationException lets the
            // folder delete still run.
            _server.Kill(true);
            _server.WaitForExit(5000);
        }
        catch (InvalidOperationException)
        {
        }
        try
        {
            Directory.Delete(_temp, true);
        }
        catch (IOException)
        {
        }
    }
}

/// <summary>
/// Test classes marked with the collection name "Web" share one fixture and so one server.
/// </summary>
[CollectionDefinition("Web")]
public class WebCollection : ICollectionFixture<WebPlatformFixture>
{
}
