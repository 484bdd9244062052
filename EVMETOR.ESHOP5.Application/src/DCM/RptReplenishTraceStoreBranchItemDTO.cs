using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// One row of the store-and-item replenishment report. The quantity property names must match
    /// the aliases in the services' total strings.
    /// </summary>
    public class RptReplenishTraceStoreBranchItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 店别
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 配货仓库
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 货号名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 尺码
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brand_name { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? price { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 出货量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 实收量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 在途
        /// </summary>
        public decimal? y_stock_qty { get; set; }

        /// <summary>
        /// 出厂日期
        /// </summary>
        public string produce_date { get; set; }

        /// <summary>
        /// 商品Barcode
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_supcust { get; set; }

        /// <summary>
        /// 按类型查询扩展字段码1
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 按类型查询扩展字段码2
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 按类型查询扩展字段码3
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 按类型查询扩展字段码4
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 按类型查询扩展字段码5
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 按类型查询扩展字段码6
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 配送中心往门店配货仓库间订货调拨单单位编号
        /// </summary>
        public string unit_no { get; set; }
    }
}
