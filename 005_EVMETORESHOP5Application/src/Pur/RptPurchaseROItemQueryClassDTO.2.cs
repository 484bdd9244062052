using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur

{
    /// <summary>
    /// 门店退货状况查询DTO
    /// </summary>
    public class RptPurchaseROItemQueryClassDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }

        /// <summary>
        /// 退货赠品数量
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 退货赠品金额
        /// </summary>
        public decimal? send_amt { get; set; }
    }
}
