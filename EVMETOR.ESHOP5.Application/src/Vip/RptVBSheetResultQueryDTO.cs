using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Properties match the columns chosen in RptVBSheetResultQueryAppService's query. vip_name
    /// holds the value already formatted by the fn_getName_Tel_Show SQL function.
    /// </summary>
    public class RptVBSheetResultQueryDTO:BaseReportDTO
    {
        /// <summary>
        /// 策略号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 策略名称
        /// </summary>
        public string plan_name { get; set; }
        /// <summary>
        /// 卡会员  
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡号  
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员名称  
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 操作机构
        /// </summary>
        public string branch_no{ get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public Nullable<DateTime> oper_date { get; set; }
    }
}
