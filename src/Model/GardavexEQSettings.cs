/*
 * Pairs a category id and a status with an optional GardavexEQPayload.
 * DataConverter.ConvertToEqSettings leaves the payload null when the category id is 100 or less,
 * so callers must check getEqPayload for null.
 */
namespace DalvaTro.Model
{
    public class GardavexEQSettings
    {
        private int categoryId;
        private int status;
        private GardavexEQPayload eqPayload;

        public int getCategoryId()
        {
            return categoryId;
        }

        public void setCategoryId(int categoryId)
        {
            this.categoryId = categoryId;
        }

        public int getStatus()
        {
            return status;
        }

        public void setStatus(int status)
        {
            this.status = status;
        }

        public GardavexEQPayload getEqPayload()
        {
            return eqPayload;
        }

        public void setEqPayload(GardavexEQPayload eqPayload)
        {
            this.eqPayload = eqPayload;
        }
    }
}
