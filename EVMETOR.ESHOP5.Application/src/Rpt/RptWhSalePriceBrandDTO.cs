/*
 * Extends the brand price-band row with branch code and name, so rows from the warehouse brand
 * report bind their branch_no and branch_name columns.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptWhSalePriceBrandDTO : RptSalePriceBrandDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
    }
}
