// Stand-in for the KiloWatt library: placeholder until the stand-in's types land.
namespace KiloWatt
{
    internal static class Placeholder
    {
    }
}
