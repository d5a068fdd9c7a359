/*
 * Enumerates release channel kinds, with explicit integer values from zero to four.
 */
namespace Nordador.Models
{
    public enum ReleaseChannelType
    {
        Trailer = 0,
        Movie = 1,
        Season = 2,
        Live = 3,
        Promo = 4
    }
}
