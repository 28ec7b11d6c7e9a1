/*
 * Computes the spacing, icon size and minimum hit-target sizes for one combination of density,
 * pointer posture and platform, drawing every value from SpatialRhythm or the target-floor
 * constants. Resolve is the only way to get an instance, because the constructor is private. Each
 * spacing value comes from a switch on density, with Standard as the fallback arm. The target
 * floor depends on posture and, for coarse input only, on platform. The navigation row envelope is
 * then raised to at least that floor.
 */
namespace Core.Presentation.Spatial;

/// <summary>
/// Concrete values for one density and input-posture combination.
/// </summary>
public sealed record SpatialDensityMetrics
{
    /// <summary>
    /// Smallest non-inline pointer target before applying the extra coarse-posture allowance.
    /// </summary>
    public const double MinimumTargetSize = 24;

    /// <summary>
    /// Coarse interactive target floor (44 × 44 CSS pixels).
    /// </summary>
    public const double CoarseTargetFloor = 44;
    /// <summary>
    /// Coarse floor used for the Comfortable density and for Android, whichever applies.
    /// </summary>
    public const double EnhancedCoarseTargetFloor = 48;

    private SpatialDensityMetrics()
    {
    }

    public required SpatialDensity Density { get; init; }
    public required double GroupGap { get; init; }
    public required double ComponentGap { get; init; }
    public required double InlineGap { get; init; }
    public required double ContentInset { get; init; }
    public required double IconSize { get; init; }
    public required double InteractiveTargetFloor { get; init; }
    public required double NavigationRowEnvelope { get; init; }

    public static SpatialDensityMetrics Resolve(
        SpatialDensity density,
        PointerPosture posture = PointerPosture.Coarse,
        TargetPlatform platform = TargetPlatform.Other)
    {
        // Standard is the default arm here and below, so any enum value other than Compact or
        // Comfortable gets Standard spacing.
        var groupGap = density switch
        {
            SpatialDensity.Compact => SpatialRhythm.Atomic,
            SpatialDensity.Comfortable => SpatialRhythm.Half,
            _ => SpatialRhythm.Base
        };
        var componentGap = density switch
        {
            SpatialDensity.Compact => SpatialRhythm.Base,
            SpatialDensity.Comfortable => SpatialRhythm.Double,
            _ => SpatialRhythm.Half
        };
        // The neutral gap between unrelated inline runs (icon vs. label, chip glyph vs. value).
        var inlineGap = density switch
        {
            SpatialDensity.Compact => SpatialRhythm.Double,
            SpatialDensity.Comfortable => SpatialRhythm.Triple,
            _ => SpatialRhythm.DoublePlusAtomic
        };
        var contentInset = density switch
        {
            SpatialDensity.Compact => SpatialRhythm.Triple,
            SpatialDensity.Comfortable => SpatialRhythm.Sext,
            _ => SpatialRhythm.Quad
        };
        // Sizes come out as 20 for Compact (12 + 8), 22 for Standard (20 + 2) and 24 for
        // Comfortable.
        var iconSize = density switch
        {
            SpatialDensity.Compact => SpatialRhythm.Triple + SpatialRhythm.Double,
            SpatialDensity.Comfortable => SpatialRhythm.Sext,
            _ => SpatialRhythm.Quint + SpatialRhythm.Atomic
        };
        // Computed before the envelope because the envelope is clamped to it.
        var hitTarget = ResolveInteractiveTargetFloor(density, posture, platform);
        var navigationRowEnvelope = density switch
        {
            SpatialDensity.Compact => SpatialRhythm.Oct,
            SpatialDensity.Comfortable => SpatialRhythm.Dodec,
            _ => SpatialRhythm.Dec
        };

        // The envelope never falls below the target floor; for example, coarse Compact has an Oct
        // envelope of 32 but a floor of 44, so it becomes 44, while fine Compact keeps 32.
        return new()
        {
            Density = density,
            GroupGap = groupGap,
            ComponentGap = componentGap,
            InlineGap = inlineGap,
            ContentInset = contentInset,
            IconSize = iconSize,
            InteractiveTargetFloor = hitTarget,
            NavigationRowEnvelope = Math.Max(navigationRowEnvelope, hitTarget)
        };
    }

    private static double ResolveInteractiveTargetFloor(
        SpatialDensity density,
        PointerPosture posture,
        TargetPlatform platform)
    {
        if (posture == PointerPosture.Fine)
        {
            // Fine floors are 32, 40 and 44 for Compact, Standard and Comfortable; each already
            // exceeds MinimumTargetSize, so the Max below changes nothing for these values.
            var fineFloor = density switch
            {
                SpatialDensity.Compact => SpatialRhythm.Oct,
                SpatialDensity.Comfortable => CoarseTargetFloor,
                _ => SpatialRhythm.Dec
            };
            return Math.Max(fineFloor, MinimumTargetSize);
        }

        // For coarse input the larger of the density and platform floors wins: Android Standard
        // gives 48, Apple or Other Standard gives 44, and Comfortable gives 48 on any platform.
        var densityFloor = density == SpatialDensity.Comfortable
            ? EnhancedCoarseTargetFloor
            : CoarseTargetFloor;
        var platformFloor = platform switch
        {
            TargetPlatform.Android => EnhancedCoarseTargetFloor,
            TargetPlatform.Apple => CoarseTargetFloor,
            _ => CoarseTargetFloor
        };

        return Math.Max(densityFloor, platformFloor);
    }
}
