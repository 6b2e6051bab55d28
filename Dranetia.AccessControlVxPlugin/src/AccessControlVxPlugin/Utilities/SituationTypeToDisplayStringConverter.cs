/*
 * Maps a situation type string to display text by delegating to SerSituation.GetSitName.
 */
namespace Dranetia.AccessControlVxPlugin.Utilities
{
    public class SituationTypeToDisplayStringConverter
    {
        public static string Convert(string situationType)
        {
            return SerSituation.GetSitName(situationType);
        }
    }
}
