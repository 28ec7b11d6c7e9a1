/*
 * Checks how SpatialDensityMetrics.Resolve sets the interactive target floor and the navigation
 * row height from density, pointer posture and platform, and how SpatialDensityPreference
 * normalizes, migrates and resolves stored preference strings.
 */
using Core.Presentation.Spatial;

namespace Core.Presentation.Tests;

public sealed class SpatialDensityTests
{
    /// <summary>
    /// A fine pointer on Other gives 32 for Compact and 44 for Comfortable; a coarse pointer floors
    /// at 44 on Apple and 48 on Android or Other, even at Compact density.
    /// </summary>
    [Theory]
    [InlineData(SpatialDensity.Compact, PointerPosture.Fine, TargetPlatform.Other, 32)]
    [InlineData(SpatialDensity.Comfortable, PointerPosture.Fine, TargetPlatform.Other, 44)]
    [InlineData(SpatialDensity.Standard, PointerPosture.Coarse, TargetPlatform.Apple, 44)]
    [InlineData(SpatialDensity.Comfortable, PointerPosture.Coarse, TargetPlatform.Other, 48)]
    [InlineData(SpatialDensity.Compact, PointerPosture.Coarse, TargetPlatform.Android, 48)]
    public void Resolve_AppliesTheTargetFloorOfPostureDensityAndPlatform(
        SpatialDensity density, PointerPosture posture, TargetPlatform platform, double expected)
    {
        Assert.Equal(expected, SpatialDensityMetrics.Resolve(density, posture, platform).InteractiveTargetFloor);
    }

    [Fact]
    public void Resolve_NeverLetsTheNavigationRowFallBelowTheHitTarget()
    {
        // Called without a platform argument; a coarse compact layout must raise its navigation
        // row to CoarseTargetFloor, while a fine comfortable one keeps SpatialRhythm.Dodec.
        var coarse = SpatialDensityMetrics.Resolve(SpatialDensity.Compact, PointerPosture.Coarse);
        var fine = SpatialDensityMetrics.Resolve(SpatialDensity.Comfortable, PointerPosture.Fine);

        Assert.Equal(SpatialDensityMetrics.CoarseTargetFloor, coarse.NavigationRowEnvelope);
        Assert.Equal(SpatialRhythm.Dodec, fine.NavigationRowEnvelope);
    }

    [Fact]
    public void Preference_NormalizesMigratesAndResolvesStoredValues()
    {
        // Normalize trims and ignores case, and turns unknown values such as "spacious" and null
        // into Auto.
        Assert.Equal(SpatialDensityPreference.Compact, SpatialDensityPreference.Normalize(" Compact "));
        Assert.Equal(SpatialDensityPreference.Auto, SpatialDensityPreference.Normalize("spacious"));
        Assert.Equal(SpatialDensityPreference.Auto, SpatialDensityPreference.Normalize(null));

        // The legacy scale shifts down one step: "comfortable" becomes Standard and "spacious"
        // becomes Comfortable, while "compact" stays Compact.
        Assert.Equal(SpatialDensityPreference.Compact, SpatialDensityPreference.MigrateLegacyFourPreset("compact"));
        Assert.Equal(SpatialDensityPreference.Standard, SpatialDensityPreference.MigrateLegacyFourPreset("comfortable"));
        Assert.Equal(SpatialDensityPreference.Comfortable, SpatialDensityPreference.MigrateLegacyFourPreset("spacious"));

        // "system" follows the idiom, Compact on desktop and Standard otherwise, whereas an
        // explicit preset ignores it.
        Assert.Equal(SpatialDensity.Compact, SpatialDensityPreference.Resolve("system", isDesktopIdiom: true));
        Assert.Equal(SpatialDensity.Standard, SpatialDensityPreference.Resolve("system", isDesktopIdiom: false));
        Assert.Equal(SpatialDensity.Comfortable, SpatialDensityPreference.Resolve("comfortable", isDesktopIdiom: true));
    }
}
