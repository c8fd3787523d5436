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
        Herpes,
        Yeast,
        TelvetroBlaster,
        Caulk,
        Acid,
        Bullet,
        Normal,
        None
    }
}
