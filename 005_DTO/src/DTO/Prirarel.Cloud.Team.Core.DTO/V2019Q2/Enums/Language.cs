/*
 * Eight languages numbered 1 to 8 but declared out of numeric order; none is zero.
 */
namespace Prirarel.Cloud.Team.Core.DTO.V2019Q2
{
    public enum Language
    {
        Deutsche = 7,
        English = 1,
        Espanol = 3,
        Francais = 4,
        Hangugeo = 6,
        Hanyu = 5,
        Hindi = 8,
        Nihongo = 2
    }
}
