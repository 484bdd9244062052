namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 自动补货跟踪查询
    /// </summary>
    public class RptReplenishTraceDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 配货仓库
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 配货仓库名称
        /// </summary>
        public string dbranch_name { get; set; }

        /// <summary>
        /// 收货仓库
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 收货仓库名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 单据状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 是否收货
        /// </summary>
        public string in_flag { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 款式编码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 配货数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 订货数量
        /// </summary>
        public decimal? order_qty { get; set; }

        /// <summary>
        /// 库存上限
        /// </summary>
        public decimal? num1 { get; set; }
        /// <summary>
        /// 安全库存
        /// </summary>
        public decimal? ce_qty { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 补货比例
        /// </summary>
        public decimal? real_rat { get; set; }

        /// <summary>
        /// 库存余额
        /// </summary>
        public string item_stock { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string item_sup_flag { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string clsName { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 波段编码1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 波段编码2
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 库位编码1
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 库位编码2
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 库位编码3
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 库位编码4
        /// </summary>
        public string pro_code6 { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色编码
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// 尺码编码
        /// </summary>
        public string size_id { get; set; }
        /// <summary>
        /// 颜色名称
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 年份
        /// </summary>
        public string year_no { get; set; }
        /// <summary>
        /// 季节编码
        /// </summary>
        public string season_no { get; set; }
        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }
    }
}
