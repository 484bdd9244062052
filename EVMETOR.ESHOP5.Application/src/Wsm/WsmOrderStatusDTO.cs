using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Row of the order status report. The amount and quantity fields are nullable, so a grid or
    /// export that reads them has to handle null.
    /// </summary>
    public class WsmOrderStatusDTO : BaseReportDTO
    {
        /// <summary>
        /// 往来单位编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 往来单位名称
        /// </summary>
        public string branch_name { get; set; }


        /// <summary>
        /// 业务单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string valid_flag { get; set; }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supcust_name { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 统购编号
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 商品分类编号
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品分类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 订购数量（我方）
        /// </summary>
        public decimal? order_qty { get; set; }

        /// <summary>
        /// 订单已出数量
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 订单金额（我方）
        /// </summary>
        public decimal? order_amt { get; set; }

        /// <summary>
        /// 入库数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 入库金额
        /// </summary>
        public decimal? real_amt { get; set; }

        /// <summary>
        /// 未入数量（我方）
        /// </summary>
        public decimal? unreal_qty { get; set; }

        /// <summary>
        /// 未入金额（我方）
        /// </summary>
        public decimal? unreal_amt { get; set; }
        
        /// <summary>
        /// 完成率
        /// </summary>
        public decimal? complete_rate { get; set; }

        /// <summary>
        /// 自定义属性1
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 自定义属性2
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 自定义属性3
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 自定义属性4
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 自定义属性5
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        ///  自定义属性6
        /// </summary>
        public string pro_code6 { get; set; }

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
        /// 季节
        /// </summary>
        public string season_no { get; set; }

        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }
    }

}
