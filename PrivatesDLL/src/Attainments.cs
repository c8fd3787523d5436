/*
 * Ten attainment kinds, with Max last at value 10, which equals their count.
 */
using AGX;

namespace Privates
{
    public enum Attainments
    {
        Sperm,
        HIV,
        Lice,
        HPV,
        HepB,
        Syphilis,
        Clammy,
        Gonzo,
        Herpes,
        Yeast,
        Max
    }
}
