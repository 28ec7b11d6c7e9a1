/*
 * Defines the spacing steps used by SpatialDensityMetrics, each a multiple of Base 4, with Atomic
 * 2 added for two steps, and lists them ascending in Ladder.
 */
namespace Core.Presentation.Spatial;

/// <summary>
/// The named spacing ladder for the density model.
/// </summary>
public static class SpatialRhythm
{
    public const double Reset = 0;
    public const double Atomic = 2;
    public const double Base = 4;
    /// <summary>
    /// Half is 6 and DoublePlusAtomic is 10, the only steps that are not multiples of 4 besides
    /// Atomic.
    /// </summary>
    public const double Half = Base + Atomic;
    public const double Double = Base * 2;
    public const double DoublePlusAtomic = Double + Atomic;
    public const double Triple = Base * 3;
    public const double Quad = Base * 4;
    public const double Quint = Base * 5;
    public const double Sext = Base * 6;
    public const double Oct = Base * 8;
    public const double Dec = Base * 10;
    public const double Dodec = Base * 12;
    public const double Hex = Base * 16;
    public const double Score = Base * 20;
    public const double Grand = Base * 24;
    public const double HairlineThickness = 1;

    /// <summary>
    /// Ladder excludes HairlineThickness, since it is a line width, not a spacing step.
    /// </summary>
    public static IReadOnlyList<double> Ladder { get; } =
    [
        Reset,
        Atomic,
        Base,
        Half,
        Double,
        DoublePlusAtomic,
        Triple,
        Quad,
        Quint,
        Sext,
        Oct,
        Dec,
        Dodec,
        Hex,
        Score,
        Grand
    ];
}
