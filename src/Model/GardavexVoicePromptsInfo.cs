/*
 * Lists language codes with sparse explicit values, such as 15, 22 and 85 after 1 to 6, so a code
 * is not a position.
 */
namespace DalvaTro.Model
{
    public class GardavexVoicePromptsInfo
    {
        public enum Language
        {
            UNKNOWN = 0,
            ENGLISH = 1,
            GERMAN = 2,
            FRENCH = 3,
            ITALIAN = 4,
            SPANISH = 5,
            PORTUGUESE = 6,
            RUSSIA = 15,
            SIMPLIFIED_CHINESE = 22,
            TRADITIONAL_CHINESE = 23,
            JAPANESE = 39,
            KOREAN = 85,
        }
    }
}
