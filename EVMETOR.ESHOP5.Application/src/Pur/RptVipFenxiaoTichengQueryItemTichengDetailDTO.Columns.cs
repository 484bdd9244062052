using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 会员分销计划明细.
    /// </summary>
    public partial class RptVipFenxiaoTichengQueryItemTichengDetailDTO : BaseReportDTO
    {

        ///<summary>
        ///  门店代码
        ///</summary>
        public string branch_no { get; set; }

        ///<summary>
        ///  门店名称
        ///</summary>
        public string branch_name { get; set; }

        ///<summary>
        ///VIP编号
        ///</summary>
        public string card_id { get; set; }

        ///<summary>
        ///VIP卡号
        ///</summary>
        public string card_no { get; set; }

        ///<summary>
        ///会员名称
        ///</summary>
        public string vip_name { get; set; }

        ///<summary>
        ///VIP类型
        ///</summary>
        public string card_type { get; set; }

        ///<summary>
        ///  商品编号
        ///</summary>
        public string item_no { get; set; }

        ///<summary>
        ///  商品名称
        ///</summary>
        public string item_name { get; set; }

        ///<summary>
        ///单位
        ///</summary>
        public string unit_no { get; set; }

        ///<summary>
        ///商品规格
        ///</summary>
        public string item_size { get; set; }

        ///<summary>
        ///方案编码
        ///</summary>
        public string plan_no { get; set; }

        ///<summary>
        ///零售数量
        ///</summary>
        public decimal? sale_qty { get; set; }

        ///<summary>
        ///零售金额
        ///</summary>
        public decimal? sale_amt { get; set; }

        ///<summary>
        ///返佣方式
        ///</summary>
        public string push_way { get; set; }

        ///<summary>
        ///返佣比例
        ///</summary>
        public decimal? deduct_rate { get; set; }

        ///<summary>
        ///返佣金额
        ///</summary>
        public decimal? deduct_amt { get; set; }

        ///<summary>
        ///下线卡号
        ///</summary>
        public string child_card_no { get; set; }

        /// <summary>
        /// 父级返佣金额
        /// </summary>
        public decimal? up_father1_deduct_amt { get; set; }
        /// <summary>
        /// 上上级返佣金额
        /// </summary>
        public decimal? up_father2_deduct_amt { get; set; }
    }
}
