using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Item row that adds the retail price and the storage location to the base item fields.
    /// </summary>
    public partial class JOItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 库位信息
        /// </summary>
        public string product_area { get; set; }
    }
}
