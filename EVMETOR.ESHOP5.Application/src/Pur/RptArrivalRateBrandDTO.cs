using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单到货率(按品牌）
    /// </summary>
    public class RptArrivalRateBrandDTO: BaseReportDTO
    {
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brand_name { get; set; }

        /// <summary>
        /// 到货数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 到货金额
        /// </summary>
        public decimal? real_amt { get; set; }

        // 加价金额
        public decimal? plus_amt { get; set; }


        // 税金
        public decimal? tax_amt { get; set; }


        // 订货数量
        public decimal? order_qty { get; set; }

        // 采购单订货金额
        public decimal? order_amt { get; set; }

        // 未到数量
        public decimal? unreal_qty { get; set; }

        // 未到货金额
        public decimal? unreal_amt { get; set; }

        // 到货率
        public decimal? real_rat { get; set; }
    }
}
