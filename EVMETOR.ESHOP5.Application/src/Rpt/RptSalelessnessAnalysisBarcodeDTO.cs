using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row of the barcode report; property names match the query's column aliases.
    /// </summary>
    public class RptSalelessnessAnalysisBarcodeDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 商品分类编号
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品分类
        /// </summary>
        public string item_clsname { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        /// <summary>
        /// 进货数量
        /// </summary>
        public decimal? pi_qty { get; set; }

        /// <summary>
        /// 进货金额
        /// </summary>
        public decimal? pi_amt { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? price { get; set; }

        /// <summary>
        /// 吊牌价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? sale_qnty { get; set; }

        /// <summary>
        /// 实销金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 毛利润
        /// </summary>
        public decimal? sale_profit { get; set; }

        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? tot_sale_cost { get; set; }

        /// <summary>
        /// 现有库存量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 库存成本
        /// </summary>
        public decimal? stock_cost { get; set; }

        /// <summary>
        /// 库存挂牌额
        /// </summary>
        public decimal? stock_sale_amt { get; set; }

        /// <summary>
        /// Purchase amount with purchase_tax removed, e.g. 113 at a rate of 0.13 gives 100.
        /// </summary>
        public decimal? pi_amt_notax { get; set; }

        /// <summary>
        /// 门店分类
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 门店分类
        /// </summary>
        public string branch_clsname { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string main_supcust { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// The query does not select the pro_code fields, so they stay null for this report.
        /// </summary>
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string pro_code7 { get; set; }
        public string pro_code8 { get; set; }
        public string pro_code9 { get; set; }
        /// <summary>
        /// 数量售罄率
        /// </summary>
        public decimal? qty_less_percent { get; set; }
        /// <summary>
        /// 金额售罄率
        /// </summary>
        public decimal? amt_less_percent { get; set; }
        /// <summary>
        /// 数量存销比
        /// </summary>
        public decimal? qty_stock_percent { get; set; }
        /// <summary>
        /// 金额存销比
        /// </summary>
        public decimal? amt_stock_percent { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>
        public string size_name { get; set; }
    }
}
