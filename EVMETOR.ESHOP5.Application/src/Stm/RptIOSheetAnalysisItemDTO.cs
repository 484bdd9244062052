using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One row per transfer of an item from branch_no to d_branch_no, with item, class and brand
    /// details.
    /// </summary>
    public class RptIOSheetAnalysisItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 转出仓库编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 转出仓库名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 转入仓库编码
        /// </summary>
        public string d_branch_no { get; set; }
        /// <summary>
        /// 转入仓库名称
        /// </summary>
        public string d_branch_name { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 单位编码
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 商品类型编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类型名称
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
        /// 数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        #region 扩展字段
        /// <summary>
        /// Extra fields; the shown report code neither fills nor reads them.
        /// </summary>
        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }
        #endregion
    }
}
