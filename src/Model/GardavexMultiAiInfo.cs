/*
 * Lists assistant codes; SIRI_AI is -1 and the others count 0 to 3.
 */
namespace DalvaTro.Model
{
    public class GardavexMultiAiInfo
    {
        public enum AI
        {
            SIRI_AI = -1,
            AMAZON_AI = 0,
            GOOGLE_AI = 1,

            XIAOWEI_AI = 2,
            XIAOAI_AI = 3,
        }
    }
}
