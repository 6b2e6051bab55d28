/*
 * Holds shared width bounds and fractional factors as mutable static doubles.
 */
namespace Dranetia.AccessControlVxPlugin.Utilities
{
    public class WidthConstants
    {
        public static double MinWidth = 550;
        public static double MaxWidth = 1920;

        public static double TwoThirds = 0.6666;
        public static double OneThird = 0.3333;
    }
}
