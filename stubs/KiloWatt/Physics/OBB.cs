// Stand-in for the KiloWatt library: OBB, named only as a field type by the project.
namespace KiloWatt.Base.Physics
{
    public struct OBB
    {
    }
}
