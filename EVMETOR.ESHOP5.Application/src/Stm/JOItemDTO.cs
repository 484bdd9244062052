/*
 * Adds a nullable sale_price value to the partial item DTO derived from BaseItemDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品
    /// </summary>
    public partial class JOItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }
    }
}
