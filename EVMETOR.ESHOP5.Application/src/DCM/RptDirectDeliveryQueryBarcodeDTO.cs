using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 综合调拨单条码查询
    /// </summary>
    public class RptDirectDeliveryQueryBarcodeDTO : BaseReportDTO
    {
        #region 主表字段
        /// <summary>
        /// 货号
        /// </summary>
        [StringLength(15)]
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [StringLength(50)]
        public string item_name { get; set; }

        /// <summary>
        /// 调出机构代码
        /// </summary>
        [StringLength(5)]
        public string branch_no { get; set; }

        /// <summary>
        /// 调出机构名称
        /// </summary>
        [StringLength(20)]
        public string branch_name { get; set; }

        /// <summary>
        /// 调入机构代码
        /// </summary>
        [StringLength(5)]
        public string d_branch_no { get; set; }

        /// <summary>
        /// 调入机构名称
        /// </summary>
        [StringLength(30)]
        public string d_branch_name { get; set; }

        /// <summary>
        /// 品牌代码
        /// </summary>
        [StringLength(50)]
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        [StringLength(50)]
        public string item_brandname { get; set; }

        /// <summary>
        /// 调出数量
        /// </summary>
        public decimal? mo_qty { get; set; }
        /// <summary>
        /// 调出实收金额
        /// </summary>
        public decimal? mo_amt { get; set; }

        /// <summary>
        /// 调入数量
        /// </summary>
        public decimal? mi_qty { get; set; }

        /// <summary>
        /// 调入实收金额
        /// </summary>
        public decimal? mi_amt { get; set; }

        /// <summary>
        /// 调出进价金额
        /// </summary>
        public decimal? mo_inprice_amt { get; set; }

        /// <summary>
        /// 调入进价金额
        /// </summary>
        public decimal? mi_inprice_amt { get; set; }
        /// <summary>
        /// 进价
        /// </summary>
        public decimal? item_in_price { get; set; }
        #endregion

        #region 补充字段
        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public string color_id { get; set; }

        /// <summary>
        /// 尺码
        /// </summary>
        public string size_id { get; set; }

        /// <summary>
        /// 颜色名
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 尺码名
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
        /// 季节名
        /// </summary>
        public string season_name { get; set; }

        /// <summary>
        /// 面料成分
        /// </summary>
        public string fabric_name { get; set; }

        #endregion
        
    }
}
