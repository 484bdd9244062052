using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 商品查询DTO
    /// </summary>
    public class RptSSItemQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// Property names match the column aliases of the report SQL.
        /// </summary>
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        /// <summary>
        /// Gift quantity is included in sml_real_qty but not in the sml_sub_amt amount.
        /// </summary>
        public decimal? send_qty { get; set; } //赠送数量
        public decimal? sml_real_qty { get; set; } //小计数量
        public decimal? sml_sub_amt { get; set; } //小计金额
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
    }
}
