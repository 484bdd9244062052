using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 分析报表查询DTO
    /// </summary>
    public class RptWeeksumAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// Property names must match the query's column aliases exactly, since rows bind by name.
        /// </summary>
        public string branch_no { get; set; }

        public string branch_name { get; set; }
        /// <summary>
        /// Kept as text, so date formatting is fixed by the query, not by this class.
        /// </summary>
        public string oper_date
        {
            get;
            set;
        }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string brand_name { get; set; }

        /// <summary>
        /// 初始数量
        /// </summary>
        public decimal? init_qty { get; set; }
        /// <summary>
        /// 初始金额
        /// </summary>
        public decimal? init_amt { get; set; }
        /// <summary>
        /// 初始金额（售价）
        /// </summary>
        public decimal? init_amt2 { get; set; }

        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal? pi_qty { get; set; }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pi_amt { get; set; }
        
        /// <summary>
        /// 批发销售数量
        /// </summary>
        public decimal? so_qty { get; set; }
        /// <summary>
        /// 批发销售金额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 调入数量
        /// </summary>
        public decimal? mi_qty { get; set; }
        /// <summary>
        /// 调入金额
        /// </summary>
        public decimal? mi_amt { get; set; }

        /// <summary>
        /// 调出数量
        /// </summary>
        public decimal? mo_qty { get; set; }
        /// <summary>
        /// 调出金额
        /// </summary>
        public decimal? mo_amt { get; set; }

        /// <summary>
        /// POS销售数量
        /// </summary>
        public decimal? pos_qty { get; set; }
        /// <summary>
        /// POS销售金额
        /// </summary>
        public decimal? pos_amt { get; set; }

        /// <summary>
        /// POS退货数量
        /// </summary>
        public decimal? pos_ret_qty { get; set; }
        /// <summary>
        /// POS退货金额
        /// </summary>
        public decimal? pos_ret_amt { get; set; }

        /// <summary>
        /// POS赠送数量
        /// </summary>
        public decimal? pos_send_qty { get; set; }
        /// <summary>
        /// POS赠送金额
        /// </summary>
        public decimal? pos_send_amt { get; set; }

        /// <summary>
        /// 结存数量
        /// </summary>
        public decimal? settle_qty { get; set; }
        /// <summary>
        /// 结存金额
        /// </summary>
        public decimal? settle_amt { get; set; }
        /// <summary>
        /// 不含税成本金额
        /// </summary>
        public decimal? nosettle_amt { get; set; }

        /// <summary>
        /// 结存金额（售价）
        /// </summary>
        public decimal? settle_amt2 { get; set; }

        /// <summary>
        /// 其它数量
        /// </summary>
        public decimal? oo_qty { get; set; }
        /// <summary>
        /// 其它金额
        /// </summary>
        public decimal? oo_amt { get; set; }

        /// <summary>
        /// 平均成本金额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 平均利润金额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }
        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? cost_price { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public decimal? purchase_tax { get; set; }

        /// <summary>
        /// 成本差异金额（差异量*调差前成本）
        /// </summary>
        public decimal? cost_change_amt { get; set; }
        /// <summary>
        /// Branch class fields are carried through for grouping or display.
        /// </summary>
        public string branch_clsno { get; set; }

        public string branch_clsname { get; set; }

        /// <summary>
        /// Filled only when the grid control adds the supplier columns for this operator.
        /// </summary>
        public string main_supcust { get; set; }
        public string sup_name { get; set; }


        /// <summary>
        /// Six generic code slots, mapped by position.
        /// </summary>
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
    }
}
