/*
 * Lists the cover image orientations; the releases adapter prefers Portrait covers.
 */
namespace Nordador.Models
{
    public enum Orientation
    {
        Portrait = 0,
        Landscape = 1,
        Square = 2
    }
}
