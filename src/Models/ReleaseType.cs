/*
 * Enumerates release kinds; only Series can show the new-episodes badge.
 */
namespace Nordador.Models
{
    public enum ReleaseType
    {
        Movie = 0,
        Series = 1,
        Documentary = 2,
        Event = 3
    }
}
