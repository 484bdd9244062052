using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Row of the purchase-order status report; the property names must match the report query's
    /// column aliases and the sum aliases.
    /// </summary>
    public partial class PurOrderStatusDTO : BaseReportDTO
    {
        /// <summary>
        /// 分店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 单据编号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 有效状态
        /// </summary>
        public string Order_Validstatus { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string Order_status { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 进货数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? order_amt { get; set; }
        /// <summary>
        /// 订货数量
        /// </summary>
        public decimal? order_qty { get; set; }
       /// <summary>
        /// 到货金额
       /// </summary>
        public decimal? real_amt { get; set; }
        /// <summary>
        /// 未到货数量
        /// </summary>
        public decimal? unreal_qty { get; set; }
        /// <summary>
        /// 未到货金额
        /// </summary>
        public decimal? unreal_amt { get; set; }
        /// <summary>
        /// 配送数量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 在途数量
        /// </summary>
        public decimal? in_send_qty { get; set; }
        /// <summary>
        /// 未配送数量
        /// </summary>
        public decimal? unsend_qty { get; set; }
        /// <summary>
        /// 完成率
        /// </summary>
        public decimal? complete_rate { get; set; }
       /// <summary>
        /// 分类编号
       /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 子类编号
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supcust_name { get; set; }
        /// <summary>
        /// 是否在商品资料使用
        /// </summary>
        public string UsedByPI { get; set; }
        /// <summary>
        /// 自由码1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 自由码2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 自由码3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 自由码4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 自由码5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 自由码6
        /// </summary>
        public string pro_code6 { get; set; }
        /// <summary>
        /// 进货日期
        /// </summary>
        public string pi_workdate { get; set; }
        /// <summary>
        /// 进货备注
        /// </summary>
        public string pi_remark { get; set; }
    }
}
