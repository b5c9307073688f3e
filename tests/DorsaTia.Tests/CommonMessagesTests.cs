using DorsaTia.Common.Messages;
using Xunit;

namespace DorsaTia.Tests;

public class CommonMessagesTests
{
    [Fact]
    public void ElevationProfileIndexMessageScalesIndexToAnotherCount()
    {
        Assert.Equal(20, new ElevationProfileCurrentIndexChangedMessage(200, 50).GetRelativeIndex(80));
        // No maximum known (single-argument form): nothing to scale against.
        Assert.Equal(0, new ElevationProfileCurrentIndexChangedMessage(50).GetRelativeIndex(80));
    }
}
