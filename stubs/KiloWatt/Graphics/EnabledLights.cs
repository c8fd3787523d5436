// Stand-in for the KiloWatt library: EnabledLights, how many point lights a lighting effect evaluates.
namespace KiloWatt.Base.Graphics
{
    /// <summary>
    /// Each value is its light count. The project names the counts two ways: None and One to Five
    /// (DrawDetails, PrimitiveBatch3D) and OneLight to TwelveLight (StaticInstance), so both sets
    /// are here with the same numbers; ~None is -1.
    /// </summary>
    public enum EnabledLights
    {
        None = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        OneLight = 1,
        TwoLight = 2,
        ThreeLight = 3,
        FourLight = 4,
        FiveLight = 5,
        SixLight = 6,
        SevenLight = 7,
        EightLight = 8,
        NineLight = 9,
        TenLight = 10,
        ElevenLight = 11,
        TwelveLight = 12,
    }
}
