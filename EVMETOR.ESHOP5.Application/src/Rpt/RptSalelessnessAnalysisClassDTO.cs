namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Row of the category slow-moving report. Item, brand, supplier, price and attribute fields
    /// are not selected by this report's query and stay null.
    /// </summary>
    public class RptSalelessnessAnalysisClassDTO : Core.BaseReportDTO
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
        /// 商品编号
        /// </summary>

        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>

        public string item_name { get; set; }

        /// <summary>
        /// 品类编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 品类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal? pi_qty { get; set; }

        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pi_amt { get; set; }
        /// <summary>
        /// 进价
        /// </summary>
        public decimal? price
        {
            // Purchase price; the category query does not return it, and the column setup leaves
            // it out for the Class, Brand and Branch reports.
            get;
            set;
        }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qnty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 销售毛利
        /// </summary>
        public decimal? sale_profit { get; set; }

        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? tot_sale_cost { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 库存成本
        /// </summary>
        public decimal? stock_cost { get; set; }

        /// <summary>
        /// 库存零售金额
        /// </summary>
        public decimal? stock_sale_amt { get; set; }

        /// <summary>
        /// 不含税采购金额
        /// </summary>
        public decimal? pi_amt_notax { get; set; }

        /// <summary>
        /// 门店区域
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 门店区域
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string main_supcust { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        #region 辅助属性
        /// <summary>
        /// 辅助属性
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 辅助属性
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 辅助属性
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 辅助属性
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 辅助属性
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 辅助属性
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 辅助属性
        /// </summary>
        public string pro_code7 { get; set; }

        /// <summary>
        /// 辅助属性
        /// </summary>
        public string pro_code8 { get; set; }

        /// <summary>
        /// 辅助属性
        /// </summary>
        public string pro_code9 { get; set; }
        #endregion


        /// <summary>
        /// 滞销率
        /// </summary>
        public decimal? qty_less_percent { get; set; }

        /// <summary>
        /// 滞销率(按金额)
        /// </summary>
        public decimal? amt_less_percent { get; set; }

        /// <summary>
        /// 库销比
        /// </summary>
        public decimal? qty_stock_percent { get; set; }

        /// <summary>
        /// 库销比(按金额)
        /// </summary>
        public decimal? amt_stock_percent { get; set; }

        /// <summary>
        /// 条形码
        /// </summary>
        public string item_barcode
        {
            // Barcode, colour and size appear only on this DTO, not on RptSalelessnessAnalysisDTO;
            // the category query does not fill them.
            get;
            set;
        }
        /// <summary>
        /// 颜色ID
        /// </summary>
        public string color_id
        {
            get;
            set;
        }
        /// <summary>
        /// 尺码ID
        /// </summary>
        public string size_id
        {
            get;
            set;
        }
    }
}
