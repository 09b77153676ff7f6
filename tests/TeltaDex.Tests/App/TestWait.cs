using Xunit;

namespace TeltaDex.Tests.App;

public static class TestWait
{
    /// <summary>Polls until done holds, failing the test if it still does not after the given seconds.</summary>
    public static async Task Until(Func<bool> done, int seconds = 20)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !done() && DateTime.UtcNow < end;)
            await Task.Delay(50);
        Assert.True(done(), "timed out");
    }
}
