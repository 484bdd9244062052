namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配明细查询
    /// </summary>
    public partial class RptDirectDeliveryQueryItemDTO : Core.BaseReportDTO
    {

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 款式编号
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 商品品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 计量单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 无税合计
        /// </summary>
        public decimal? mosale_total { get; set; }

        /// <summary>
        /// 税额合计
        /// </summary>
        public decimal? misale_total { get; set; }

        /// <summary>
        /// 发货金额
        /// </summary>
        public decimal? mo_amt { get; set; }

        /// <summary>
        /// 发货无税金额
        /// </summary>
        public decimal? notax_mo_amt { get; set; }

        /// <summary>
        /// 收货数量
        /// </summary>
        public decimal? mi_qty { get; set; }

        /// <summary>
        /// 收货金额
        /// </summary>
        public decimal? mi_amt { get; set; }

        /// <summary>
        /// 收货无税金额
        /// </summary>
        public decimal? notax_mi_amt { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }
    }
}
