using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 配货单执行情况查询
    /// </summary>
    public class RptDOSheetTraceStateDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 仓库
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 收货仓库
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 收货仓库名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public string work_date { get; set; }

        /// <summary>
        /// 经办人
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 经办人姓名
        /// </summary>
        public string confirm_manname { get; set; }

        /// <summary>
        /// 配货数量
        /// </summary>
        public decimal? real_qty_total { get; set; }

        /// <summary>
        /// 配货金额
        /// </summary>
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 转调配送数量
        /// </summary>
        public decimal? real_qty_di_total { get; set; }

        /// <summary>
        /// 转调配送金额
        /// </summary>
        public decimal? di_sheet_amt { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 转单单号
        /// </summary>
        public string di_sheet_no { get; set; }

        /// <summary>
        /// 转单日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? di_work_date { get; set; }

    }
}
