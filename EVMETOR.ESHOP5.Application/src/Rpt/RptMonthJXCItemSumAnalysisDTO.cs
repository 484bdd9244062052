using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月商品汇总表视图传值用的数据传输对象(DTO)
    /// </summary>
    public class RptMonthJXCItemSumAnalysisDTO : Core.BaseReportDTO
    {
        #region 属性(46)

        /// <summary>
        /// 商品分类
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品分类
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 期初数量
        /// </summary>
        public decimal? init_qty { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? init_amt { get; set; }
        /// <summary>
        /// 不含税金额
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
        /// 批发数量
        /// </summary>
        public decimal? so_qty { get; set; }
        /// <summary>
        /// 批发金额
        /// </summary>
        public decimal? so_amt { get; set; }
        /// <summary>
        /// POS数量
        /// </summary>
        public decimal? pos_qty { get; set; }
        /// <summary>
        /// POS金额
        /// </summary>
        public decimal? pos_amt { get; set; }
        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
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
        /// 其它入数量
        /// </summary>
        public decimal? oo_qty { get; set; }

        /// <summary>
        /// 其它入金额
        /// </summary>
        public decimal? oo_amt { get; set; }
        /// <summary>
        /// 期末数量
        /// </summary>
        public decimal? settle_qty { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? settle_amt { get; set; }
        /// <summary>
        /// 不含税成本金额
        /// </summary>
        public decimal? settle_amt2 { get; set; }
        /// <summary>
        /// 成本调价单调整金额
        /// </summary>
        public decimal? cost_change_amt { get; set; }
        /// <summary>
        /// 销售毛利
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 单品供应商
        /// </summary>
        public string item_sup_flag { get; set; }

        /// <summary>
        /// 扩展信息1(柜台)
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 扩展信息2品类大类
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 扩展信息3品类中类
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 扩展信息4品牌中类
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 扩展信息5品牌系列（品类小类）
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 扩展信息6产品等级
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 年份
        /// </summary>
        public string year_no { get; set; }

        /// <summary>
        /// 季节
        /// </summary>
        public string season_name { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string brand { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string brandname { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string main_supcust { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 不含税销售金额
        /// </summary>
        public decimal? nottax_amt { get; set; }

        /// <summary>
        /// 不含税采购金额
        /// </summary>
        public decimal? pi_nottax_amt { get; set; }

        /// <summary>
        /// 门店调出成本金额
        /// </summary>
        public decimal? mo_cost_amt { get; set; }

        /// <summary>
        /// 其他成本金额
        /// </summary>
        public decimal? oo_cost_amt { get; set; }
        /// <summary>
        /// 差异金额
        /// </summary>
        public decimal? diff_cost_amt { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 单位编码
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 门店调入成本金额
        /// </summary>
        public Nullable<decimal> mi_cost_amt { get; set; }

        #endregion
    }
}
