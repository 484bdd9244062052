namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Property names equal the column names and aliases of the report query (supcust_name,
    /// sale_wayname).
    /// </summary>
    public class RptSelfpurchaseQueryDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品助记码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 单位编码
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supcust_name { get; set; }
        /// <summary>
        /// 销售方式
        /// </summary>
        public string sale_wayname { get; set; }
        /// <summary>
        /// 进货税率%
        /// </summary>
        public decimal? sup_rate { get; set; }
        /// <summary>
        /// 大类
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 大类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
    }
}
