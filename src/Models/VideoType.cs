/*
 * Distinguishes VOD from Live videos, with explicit values zero and one.
 */
namespace Nordador.Models
{
    public enum VideoType
    {
        VOD = 0,
        Live = 1
    }
}
