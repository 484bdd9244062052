using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品每日变动分析表
    /// </summary>
    public class RptItemDailyVariationAnalysisDTO : BaseReportDTO
    {
        #region Model
        /// <summary>
        /// One row per item and branch; the later members carry period openings, transfers, sales
        /// history and descriptive attributes for the analysis grid.
        /// </summary>
        public string item_no { get; set; }
        public string branch_no { get; set; }
        /// <summary>
        /// Quantity on hand for this item and branch at report time.
        /// </summary>
        public decimal stock_qty { get; set; }
        public decimal avg_cost { get; set; }
        /// <summary>
        /// Stock value at cost, as opposed to stock_sale_amt which values the same stock at selling
        /// price.
        /// </summary>
        public decimal cost_amt { get; set; }
        public decimal pro_cnt { get; set; }
        public decimal stock_sale_amt { get; set; }

        /// <summary>
        /// 上一结转数量
        /// </summary>
        public decimal previous_settle_qty { get; set; }

        /// <summary>
        /// 上一结转成本价
        /// </summary>
        public decimal previous_settle_cost_price { get; set; }

        /// <summary>
        /// 上一结转金额1:自营店进销差
        /// </summary>
        public decimal previous_settle_amt { get; set; }

        /// <summary>
        /// 上一结转金额2:加盟店报表差异
        /// </summary>
        public decimal previous_settle_amt2 { get; set; }

        /// <summary>
        /// 期初数量
        /// </summary>
        public decimal init_qty { get; set; }

        /// <summary>
        /// 期初成本价
        /// </summary>
        public decimal init_cost_price { get; set; }

        /// <summary>
        /// 期初金额1:自营店进销差
        /// </summary>
        public decimal init_amt { get; set; }

        /// <summary>
        /// 期初金额2:加盟店报表差异
        /// </summary>
        public decimal init_amt2 { get; set; }

        /// <summary>
        /// 调入数量（自营）
        /// </summary>
        public decimal di_qty { get; set; }

        /// <summary>
        /// 调入金额（自营）
        /// </summary>
        public decimal di_amt { get; set; }

        /// <summary>
        /// 调出数量（自营）
        /// </summary>
        public decimal do_qty { get; set; }

        /// <summary>
        /// 调出金额（自营）
        /// </summary>
        public decimal do_amt { get; set; }

        /// <summary>
        /// 最后入库日期
        /// </summary>
        public DateTime last_entry_date { get; set; }

        /// <summary>
        /// 第一次入库日期
        /// </summary>
        public DateTime first_entry_date { get; set; }

        /// <summary>
        /// 入库天数
        /// </summary>
        public int entry_stock_days { get; set; }
        /// <summary>
        /// Kept as a number, while the price_1 to price_5 tiers below are strings and must be
        /// parsed before any arithmetic.
        /// </summary>
        public decimal sale_price { get; set; }
        public decimal price { get; set; }
        /// <summary>
        /// 售价1
        /// </summary>
        public string price_1 { get; set; }

        /// <summary>
        /// 售价2
        /// </summary>
        public string price_2 { get; set; }

        /// <summary>
        /// 售价3
        /// </summary>
        public string price_3 { get; set; }

        /// <summary>
        /// 售价4
        /// </summary>
        public string price_4 { get; set; }

        /// <summary>
        /// 售价5
        /// </summary>
        public string price_5 { get; set; }
        public decimal vip_price { get; set; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal gross_profit { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal gross_profit_rate { get; set; }

        /// <summary>
        /// 销量
        /// </summary>
        public decimal sale_qnty { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public decimal sale_amt { get; set; }

        /// <summary>
        /// 成本额
        /// </summary>
        public decimal sale_cost_amt { get; set; }

        /// <summary>
        /// 退已售
        /// </summary>
        public decimal ret_sale_qnty { get; set; }

        /// <summary>
        /// 退货额
        /// </summary>
        public decimal ret_sale_amt { get; set; }

        /// <summary>
        /// 上第一周数量
        /// </summary>
        public decimal pre_week_sale_qnty_1 { get; set; }

        /// <summary>
        /// 上第二周数量
        /// </summary>
        public decimal pre_week_sale_qnty_2 { get; set; }

        /// <summary>
        /// 上第三周数量
        /// </summary>
        public decimal pre_week_sale_qnty_3 { get; set; }

        /// <summary>
        /// 上第四周数量
        /// </summary>
        public decimal pre_week_sale_qnty_4 { get; set; }

        /// <summary>
        /// 上第五周数量
        /// </summary>
        public decimal pre_week_sale_qnty_5 { get; set; }
        /// <summary>
        /// Purchase receipts; the matching returns to the supplier are ro_qty and ro_amt.
        /// </summary>
        public decimal pi_qty { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal pi_amt { get; set; }
        public decimal ro_qty { get; set; }
        public decimal ro_amt { get; set; }
        public decimal ri_cnt { get; set; }

        /// <summary>
        /// 调入数量
        /// </summary>
        public decimal pd_in_qty { get; set; }

        /// <summary>
        /// 调入金额
        /// </summary>
        public decimal pd_in_amt { get; set; }

        /// <summary>
        /// 调出数量
        /// </summary>
        public decimal pd_out_qty { get; set; }

        /// <summary>
        /// 调出金额
        /// </summary>
        public decimal pd_out_amt { get; set; }
        /// <summary>
        /// Stock adjustment quantity and amount, signed, so a negative value lowers stock.
        /// </summary>
        public decimal oo_qty { get; set; }
        public decimal oo_amt { get; set; }

        /// <summary>
        /// 周转率 
        /// </summary>
        public decimal turnover_rate
        {
            get;
            set;
        }

        /// <summary>
        /// 周转天数 
        /// </summary>
        public decimal turnover_days
        {
            get;
            set;
        }

        /// <summary>
        /// 售迎率 
        /// </summary>
        public decimal stock_sale_rate
        {
            get;
            set;
        }

        /// <summary>
        /// 售罄率
        /// </summary>
        public decimal sold_out_rate
        {
            get;
            set;
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            get;
            set;
        }

        /// <summary>
        /// 供应商
        /// </summary>
        public string main_supcust
        {
            get;
            set;
        }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supcust_name
        {
            get;
            set;
        }

        /// <summary>
        /// 建档日期 
        /// </summary>
        public DateTime build_date
        {
            get;
            set;
        }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no
        {
            get;
            set;
        }

        /// <summary>
        /// 商品大类
        /// </summary>
        public string item_cls_big
        {
            get;
            set;
        }

        /// <summary>
        /// 商品大类名称
        /// </summary>
        public string item_clsname_big
        {
            get;
            set;
        }

        /// <summary>
        /// 商品中类
        /// </summary>
        public string item_cls_mid
        {
            get;
            set;
        }

        /// <summary>
        /// 商品中类名称
        /// </summary>
        public string item_clsname_mid
        {
            get;
            set;
        }

        /// <summary>
        /// 商品分类
        /// </summary>
        public string item_clsname
        {
            get;
            set;
        }

        /// <summary>
        /// 里布ID
        /// </summary>
        public string lining_id
        {
            get;
            set;
        }

        /// <summary>
        /// 里布名称
        /// </summary>
        public string lining_name
        {
            get;
            set;
        }

        /// <summary>
        /// 面料ID
        /// </summary>
        public string fabric_id
        {
            get;
            set;
        }

        /// <summary>
        /// 面料名称
        /// </summary>
        public string fabric_name
        {
            get;
            set;
        }

        /// <summary>
        /// 价格属性
        /// </summary>
        public string price_property
        {
            get;
            set;
        }

        /// <summary>
        /// 商品特征
        /// </summary>
        public string price_feature_name
        {
            get;
            set;
        }

        /// <summary>
        /// 机构名
        /// </summary>
        public string branch_name
        {
            get;
            set;
        }

        /// <summary>
        /// 机构分类编号
        /// </summary>
        public string branch_clsno
        {
            get;
            set;
        }

        /// <summary>
        /// 大区名称
        /// </summary>
        public string branch_clsname
        {
            get;
            set;
        }

        /// <summary>
        /// 品牌颜色
        /// </summary>
        public string pro_name1
        {
            get;
            set;
        }

        /// <summary>
        /// 组合方式
        /// </summary>
        public string pro_name2
        {
            get;
            set;
        }

        /// <summary>
        /// 面
        /// </summary>
        public string pro_name3
        {
            get;
            set;
        }

        /// <summary>
        /// 里
        /// </summary>
        public string pro_name4
        {
            get;
            set;
        }

        /// <summary>
        /// 内标识
        /// </summary>
        public string pro_name5
        {
            get;
            set;
        }

        /// <summary>
        /// 农作物属性
        /// </summary>
        public string pro_name6
        {
            get;
            set;
        }

        /// <summary>
        /// 年代
        /// </summary>
        public string pro_name7
        {
            get;
            set;
        }

        /// <summary>
        /// 新旧
        /// </summary>
        public string pro_name8
        {
            get;
            set;
        }

        /// <summary>
        /// 品牌类型
        /// </summary>
        public string pro_name9
        {
            get;
            set;
        }

        /// <summary>
        /// 年份
        /// </summary>
        public string year_no
        {
            get;
            set;
        }

        /// <summary>
        /// 季节
        /// </summary>
        public string season_name
        {
            get;
            set;
        }

        /// <summary>
        /// 商品图片
        /// </summary>
        public string item_picture
        {
            get;
            set;
        }
        /// <summary>
        /// Total row count of the query, set on every row so that paging can read it from any row.
        /// </summary>
        public int total { get; set; }

        #endregion Model
    }
}
