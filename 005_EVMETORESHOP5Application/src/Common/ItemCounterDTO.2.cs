namespace EVMETOR.ESHOP5.Application.Common
{
    public class ItemCounterDTO
    {
        public string id { get; set; }
        /// <summary>
        /// The same kind of auto-property as id; only the accessor layout differs.
        /// </summary>
        public string name
        {
            set;
            get;
        }
    }
}
