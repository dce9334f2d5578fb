using GlossaDesktop.Models;
using GlossaDesktop.Services;

namespace GlossaDesktop.Tests;

public class UpdateTests
{
    [Fact]
    public async Task CheckForUpdates_ReturnsStandInVersionAsOptionalUpdate()
    {
        TestEnvironment.StartApiStandIn();
        var service = new UpdateService();

        var info = await service.CheckForUpdatesAsync();

        Assert.NotNull(info);
        Assert.Equal("1.1.0", info.Latest);
        Assert.Equal("Arama daha hızlı, senkronizasyon hataları giderildi.", info.ReleaseNotes);
        Assert.True(service.IsUpdateAvailable(info));
        // The minimum served here is not above the running build, so updating stays optional.
        Assert.False(service.IsUpdateRequired(info));
    }

    [Fact]
    public void VersionRule_MinimumAboveRunningIsRequiredAndEqualLatestIsNotAvailable()
    {
        var service = new UpdateService();
        var info = new UpdateInfo { Latest = "1.0.0", Minimum = "1.0.1" };

        Assert.True(service.IsUpdateRequired(info));
        Assert.False(service.IsUpdateAvailable(info));
    }
}
