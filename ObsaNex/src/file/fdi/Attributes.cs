/*
 * Defines attribute value kinds, three date field orders, 12- or 24-hour time formats whose values
 * equal their hour count, and a normal, required or forbidden entry state.
 */
using Console = System.Console;
namespace ObsaNex.file.fdi
{
    public enum AttribType
    {
        Texte,
        Numerique,
        Menu,
        Date,
        Heure,
        Fichier,
        Signature,
        Croquis,
        CodeBarre,
    }

    public enum DateEnum
    {
        yyyy_mm_dd = 0,
        dd_mm_yyyy = 1,
        mm_dd_yyyy = 2

    }

    public enum TimeEnum
    {
        H_12 = 12,
        H_24 = 24
    }

    public enum mandatoryEnum
    {
        Normal,
        Required,
        Forbidden
    }
}
