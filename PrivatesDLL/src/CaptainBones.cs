namespace Privates
{
    /// <summary>
    /// Bones of the captain's model that the code reads. A private's gun bone is 50, the captain's 47.
    /// </summary>
    public enum CaptainBones
    {
        GunBone = 47
    }
}
