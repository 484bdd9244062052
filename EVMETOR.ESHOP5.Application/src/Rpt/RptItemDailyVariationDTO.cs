using System;
using System.Data.Entity.Spatial;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 日销售明细表
    /// </summary>
    public class RptItemDailyVariationDTO : BaseReportDTO
    {
        /// <summary>
        /// 款号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 机构编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 大区
        /// </summary>
        public string branch_clsname { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 颜色
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 业务发生日期
        /// </summary>
        public string oper_date { get; set; }
        /// <summary>
        /// 子码编号
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 当天成本价
        /// </summary>
        public Decimal? cost_price { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public Decimal? pi_qty { get; set; }
        /// <summary>
        /// 采购金额
        /// </summary>
        public Decimal? pi_amt { get; set; }
        /// <summary>
        /// 批发销售金额
        /// </summary>
        public Decimal? so_amt { get; set; }
        /// <summary>
        /// 批发销售数量
        /// </summary>
        public Decimal? so_qty { get; set; }
        /// <summary>
        /// 采购退货数量
        /// </summary>
        public Decimal? ro_qty { get; set; }
        /// <summary>
        /// 采购退货金额
        /// </summary>
        public Decimal? ro_amt { get; set; }
        /// <summary>
        /// 批发退货金额
        /// </summary>
        public Decimal? ri_amt { get; set; }
        /// <summary>
        /// 批发退货数量
        /// </summary>
        public Decimal? ri_qty { get; set; }
        /// <summary>
        /// 调拨入库金额(加盟店)
        /// </summary>
        public Decimal? mi_amt { get; set; }
        /// <summary>
        /// 调拨入库数量(加盟店)
        /// </summary>
        public Decimal? mi_qty { get; set; }
        /// <summary>
        /// 调拨出库金额(加盟店)
        /// </summary>
        public Decimal? mo_amt { get; set; }
        /// <summary>
        /// 调拨出库数量(加盟店)
        /// </summary>
        public Decimal? mo_qty { get; set; }
        /// <summary>
        /// 调拨入库金额(自营店)
        /// </summary>
        public Decimal? di_amt { get; set; }
        /// <summary>
        /// 调拨入库数量(自营店)
        /// </summary>
        public Decimal? di_qty { get; set; }
        /// <summary>
        /// 调拨出库金额(自营店)
        /// </summary>
        public Decimal? do_amt { get; set; }
        /// <summary>
        /// 调拨出库数量(自营店)
        /// </summary>
        public Decimal? do_qty { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public Decimal? pos_amt { get; set; }
        /// <summary>
        /// 零售数量
        /// </summary>
        public Decimal? pos_qty { get; set; }
        /// <summary>
        /// 零售退货金额
        /// </summary>
        public Decimal? pos_ret_amt { get; set; }
        /// <summary>
        /// 零售退货数量
        /// </summary>
        public Decimal? pos_ret_qty { get; set; }
        /// <summary>
        /// 零售赠送数量
        /// </summary>
        public Decimal? pos_send_qty { get; set; }
        /// <summary>
        /// 零售赠送金额
        /// </summary>
        public Decimal? pos_send_amt { get; set; }
        /// <summary>
        /// 库存调整数量
        /// </summary>
        public Decimal? oo_qty { get; set; }
        /// <summary>
        /// 库存调整金额
        /// </summary>
        public Decimal? oo_amt { get; set; }
        /// <summary>
        /// 差异盘点金额
        /// </summary>
        public Decimal? pd_amt { get; set; }
        /// <summary>
        /// 差异盘点数量
        /// </summary>
        public Decimal? pd_qty { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string main_sup { get; set; }
        /// <summary>
        /// 销售成本
        /// </summary>
        public Decimal? sale_cost_amt { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public Decimal? sale_price { get; set; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public Decimal? gross_profit { get; set; }
        /// <summary>
        /// 其它金额
        /// </summary>
        public Decimal? other_amt { get; set; }
        /// <summary>
        /// 其它数量
        /// </summary>
        public Decimal? other_qty { get; set; }
        /// <summary>
        /// 在店数量
        /// </summary>
        public Decimal? change_qty { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public Decimal? gross_profit_rate { get; set; }
        /// <summary>
        /// 上新时间
        /// </summary>
        public string newprod_tiem { get; set; }
        /// <summary>
        /// 当前库存(条码)
        /// </summary>
        public Decimal? stock_qty { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 第一次入库日期
        /// </summary>
        public string first_entry_date { get; set; }
        /// <summary>
        /// 最后入库日期
        /// </summary>
        public string last_entry_date { get; set; }
        /// <summary>
        /// 当前库存-零售金额
        /// </summary>
        public Decimal? stock_amt { get; set; }
        /// <summary>
        /// 当前库存-成本金额
        /// </summary>
        public Decimal? stock_cost_amt { get; set; }

        /// <summary>
        /// 年份
        /// </summary>
        public string year_no { get; set; }

        /// <summary>
        /// 季节
        /// </summary>
        public string season_name { get; set; }
    }
}
