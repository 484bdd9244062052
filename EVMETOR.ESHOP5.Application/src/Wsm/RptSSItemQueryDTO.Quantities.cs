/*
 * Holds the item number and the nullable summed quantity and amount fields of the report row,
 * named like the query's column aliases.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 商品查询DTO
    /// </summary>
    public partial class RptSSItemQueryDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public decimal? send_qty { get; set; } //赠送数量
        public decimal? sml_real_qty { get; set; } //小计数量
        public decimal? sml_sub_amt { get; set; } //小计金额
    }
}
