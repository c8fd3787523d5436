namespace Privates
{
    /// <summary>
    /// Shot only does damage for Blaster. The other types only count as a hit.
    /// </summary>
    public enum AmmoType
    {
        Blaster,
        AntiBac,
        AntiFungal,
        AntiViral,
        HPVEye,
        Cough,
        Caulk,
        Acid,
        Bullet,
        Normal,
        None,
        TelvetroBlaster = Blaster,
        Herpes = AntiViral,
        Yeast = AntiFungal
    }
}
