/*
 * Packs a color into one ARGB integer, alpha in the top byte, blue lowest.
 */
using System.Windows.Media;

namespace Calendr
{
    public static class Extensions
    {
        public static int ToInt(this Color color)
        {
            return (color.A << 24) | (color.R << 16) | 
                    (color.G << 8) | (color.B << 0);
        }
    }
}
