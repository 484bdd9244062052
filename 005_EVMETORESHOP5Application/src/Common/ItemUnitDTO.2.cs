namespace EVMETOR.ESHOP5.Application.Common
{
    public class ItemUnitDTO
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
