/*
 * Tests a pipe link between a server-side and a client-side PipelineLink, and the timing rules of
 * ManualResetEventHandle. Side wraps one PipelineLink and turns its data and state callbacks into
 * TaskCompletionSources that the tests await. Connect starts both ends under a fresh name and
 * returns once both report a link. Every await is bounded by Limit, so a hung link fails the test
 * rather than stalling the run.
 */
using System.Diagnostics;
using System.Text;
using QUAREFEN.Common.Tool;
using QUAREFEN.Common.Tool.Enums;
using Xunit;

namespace TeltaDex.Tests.Library;

public class LibraryPipeTests
{
    /// <summary>
    /// Bounds every await in this class, so a link that never answers fails after 30 s instead of
    /// hanging.
    /// </summary>
    private static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);

    private sealed class Side
    {
        /// <summary>
        /// RunContinuationsAsynchronously stops test code from resuming inline on the link's own
        /// callback thread.
        /// </summary>
        public readonly TaskCompletionSource<string> Linked = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public readonly TaskCompletionSource<string> Shut = new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Only the first received message is kept, because later TrySetResult calls are ignored,
        /// so each test reads one message per side.
        /// </summary>
        public readonly TaskCompletionSource<byte[]> Got = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public readonly PipelineLink Link;

        public Side(bool isClient)
        {
            // LINK_SUCCESS completes Linked with the link id and PIPELINE_HAS_SHUT completes Shut.
            // Any other state faults Linked with the state and message, so Connect's await throws
            // them.
            Link = new PipelineLink((id, data) => Got.TrySetResult(data), (state, id, msg) =>
            {
                if (state == EStateType.LINK_SUCCESS) Linked.TrySetResult(id);
                else if (state == EStateType.PIPELINE_HAS_SHUT) Shut.TrySetResult(id);
                else Linked.TrySetException(new Exception(state + " " + msg));
            }) { IsClient = isClient };
        }
    }

    // Runs each task on the thread that starts it, so a task started inside WaitOne ends before WaitOne goes on.
    private sealed class InlineScheduler : TaskScheduler
    {
        /// <summary>
        /// Runs the task at once on the calling thread, so StartNew returns only after WaitOne has
        /// finished.
        /// </summary>
        protected override void QueueTask(Task task) => TryExecuteTask(task);
        protected override bool TryExecuteTaskInline(Task task, bool queued) => TryExecuteTask(task);
        /// <summary>
        /// Null reports that no queue of pending tasks exists.
        /// </summary>
        protected override IEnumerable<Task>? GetScheduledTasks() => null;
    }

    private static async Task<(Side server, Side client)> Connect()
    {
        // Every pipe end blocks a pool thread; enough threads up front keep the link from waiting on pool growth.
        ThreadPool.SetMinThreads(32, 32);
        // The "N" format gives 32 hex digits without hyphens, so concurrent tests never share a
        // pipe name.
        string name = "tdx" + Guid.NewGuid().ToString("N");
        var server = new Side(false);
        var client = new Side(true);
        server.Link.ServiceStart(name);
        client.Link.ClientStart(name);
        // Both ends must reach LINK_SUCCESS. A faulted Linked makes WhenAll rethrow, and WaitAsync
        // throws after Limit.
        await Task.WhenAll(server.Linked.Task, client.Linked.Task).WaitAsync(Limit);
        return (server, client);
    }

    [Fact]
    public async Task PipelineLink_LinksAndCarriesMessagesBothWays()
    {
        var (server, client) = await Connect();

        // The client addresses the message with its own link id; the server must receive it as the
        // JSON text asserted below.
        client.Link.SendPipelineMessage(1, new[] { "a" }, await client.Linked.Task);
        Assert.Equal("{\"FunCode\":1,\"Args\":[\"a\"]}", Encoding.UTF8.GetString(await server.Got.Task.WaitAsync(Limit)));

        // 5 * 1024 * 1024 + 3 = 5,242,883 bytes, filled from seed 1 so every run sends the same
        // payload; Assert.Equal compares the whole array.
        byte[] big = new byte[5 * 1024 * 1024 + 3];
        new Random(1).NextBytes(big);
        server.Link.Send(await server.Linked.Task, big);
        Assert.Equal(big, await client.Got.Task.WaitAsync(Limit));

        server.Link.Dispose();
        client.Link.Dispose();
    }

    [Fact]
    public async Task PipelineLink_PeerDisposeShutsTheLinkAndStopsTheClient()
    {
        var (server, client) = await Connect();
        string serverId = await server.Linked.Task, clientId = await client.Linked.Task;

        // Disposing only the server must make the client report PIPELINE_HAS_SHUT with the
        // client's own id.
        server.Link.Dispose();

        Assert.Equal(clientId, await client.Shut.Task.WaitAsync(Limit));
        // Assert.Throws needs the exact type Exception, so after the shut both ends must refuse to
        // send with that type.
        Assert.Throws<Exception>(() => client.Link.Send(clientId, new byte[1]));
        Assert.Throws<Exception>(() => server.Link.Send(serverId, new byte[1]));
    }

    [Fact]
    public async Task ManualResetEventHandle_SetReleasesWaitWithItsValue()
    {
        var handle = new ManualResetEventHandle<string>("old", 10000);
        var sw = Stopwatch.StartNew();
        // WaitOne blocks a pool thread. The loop polls until the wait has begun, and the extra 100
        // ms makes Set arrive while it is blocked.
        Task wait = Task.Run(handle.WaitOne);
        while (!handle.IsWaitOne) await Task.Delay(10);
        await Task.Delay(100);

        handle.Set("new");

        await wait.WaitAsync(Limit);
        // Ending well under the 10 s wait shows that Set, not the timer, released the wait.
        Assert.True(sw.ElapsedMilliseconds < 5000);
        Assert.Equal("new", handle.GetValue());
        Assert.False(handle.IsWaitOutTime);
    }

    [Fact]
    public async Task ManualResetEventHandle_SetEndsOnlyTheWaitItReleases()
    {
        var handle = new ManualResetEventHandle<string>("old", 300);
        Task first = Task.Run(handle.WaitOne);
        while (!handle.IsWaitOne) await Task.Delay(10);
        await Task.Delay(100);
        handle.Set("a");
        await first.WaitAsync(Limit);

        // The first wait's 300 ms timer must not end the next wait, which has 10 s queued.
        handle.AddAwaitTimes(10000);
        Task second = Task.Run(handle.WaitOne);
        // 1.5 s is far past the first wait's 300 ms timer, so the second wait must still be
        // running.
        await Task.Delay(1500);
        Assert.False(second.IsCompleted);
        handle.Set("b");
        await second.WaitAsync(Limit);
        Assert.False(handle.IsWaitOutTime);
    }

    [Fact]
    public async Task ManualResetEventHandle_WaitEndsAfterAllQueuedTimes()
    {
        // 200 ms, plus 100 ms, plus whatever the parameterless add queues, must together last at
        // least 450 ms, as checked below.
        var handle = new ManualResetEventHandle<int>(7, 200);
        handle.AddAwaitTimes(100);
        handle.AddAwaitTimes();
        var sw = Stopwatch.StartNew();

        handle.WaitOne();

        Assert.True(sw.ElapsedMilliseconds >= 450);
        Assert.True(handle.IsWaitOutTime);
        Assert.False(handle.IsWaitOne);
        // A timed-out wait leaves the value as it was first given, 7.
        Assert.Equal(7, handle.GetValue());

        // A second wait with nothing queued, whose timer ends before the wait blocks, times out at once.
        await Task.Run(() => Task.Factory.StartNew(handle.WaitOne, CancellationToken.None, TaskCreationOptions.None, new InlineScheduler())).WaitAsync(Limit);
        // Task.Run moves the start onto a pool thread, where InlineScheduler runs WaitOne
        // synchronously. The outer await therefore ends only after that wait has timed out.
        Assert.True(handle.IsWaitOutTime);
        Assert.False(handle.IsWaitOne);
    }
}
