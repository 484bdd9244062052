using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配汇总查询明细查询DTO
    /// </summary>
    public partial class RptDirectDeliveryDetailQueryDTO : BaseReportDTO
    {
        #region 属性
        /// <summary>
        /// 调入分店名称
        /// </summary>
        public string d_branch_name { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string voucher_no { get; set; }
        /// <summary>
        /// 单品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 单品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 单品供货商编码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 单品类型编号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 单品类型名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 单品品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 单位编码
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 调出大单位数量
        /// </summary>
        public decimal? dolarge_qty { get; set; }
        /// <summary>
        /// 调出金额
        /// </summary>
        public decimal? do_amt { get; set; }
        /// <summary>
        /// 调入数量
        /// </summary>
        public decimal? di_qty { get; set; }
        /// <summary>
        /// 调入大单位数量
        /// </summary>
        public decimal? dilarge_qty { get; set; }
        /// <summary>
        /// 调入金额
        /// </summary>
        public decimal? di_amt { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? valid_price { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 吊牌金额
        /// </summary>
        public decimal? saleTotal { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public decimal? tax { get; set; }
        /// <summary>
        /// 操作员编码
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 备用字段1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 备用字段2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 备用字段3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 备用字段4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 备用字段5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 备用字段6
        /// </summary>
        public string pro_code6 { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 条码号
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色ID
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// 规格ID
        /// </summary>
        public string size_id { get; set; }
        /// <summary>
        /// 颜色名称
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 规格名称
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 年份编号
        /// </summary>
        public string year_no { get; set; }
        /// <summary>
        /// 季度编号
        /// </summary>
        public string season_no { get; set; }
        /// <summary>
        /// 季度名称
        /// </summary>
        public string season_name { get; set; }

        #endregion 属性
    }
}
