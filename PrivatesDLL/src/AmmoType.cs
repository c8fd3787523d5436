/*
 * Ammo kinds. TelvetroBlaster and Bullet share Blaster's value, Herpes and Normal share
 * AntiViral's, and Yeast shares AntiFungal's.
 */
namespace Privates
{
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
        None,
        TelvetroBlaster = Blaster,
        Bullet = Blaster,
        Herpes = AntiViral,
        Normal = AntiViral,
        Yeast = AntiFungal
    }
}
