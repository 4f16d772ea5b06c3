/*
 * Lists result codes; 1 is unassigned, and ABSENT follows implicitly as 6.
 */
namespace DalvaTro.Model
{
    public class GardavexSealingInfo
    {
        public enum ResultId
        {
            INVALID = -1,
            READY = 0,
            FAIL_CASE_1 = 2,
            FAIL_CASE_2 = 3,
            TIMEOUT = 4,
            TERMINATE_BY_OTHER_SCENARIO = 5,
            ABSENT,
        }
    }
}
