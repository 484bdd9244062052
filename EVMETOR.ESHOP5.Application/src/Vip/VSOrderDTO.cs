using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员维护DTO
    /// </summary>
    public class VSOrderDTO
    {

        /// <summary>
        /// 促销单号
        /// </summary>
        public string SheetNo { get; set; }

        /// <summary>
        /// 促销单备注
        /// </summary>
        public string SheetMemo { get; set; }

        /// <summary>
        /// 有效开始日期
        /// </summary>
        public DateTime BeginDate { get; set; }

        /// <summary>
        /// 有效结束日期
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// 适用卡类型 A:全部 M:普通卡 V:大V卡
        /// </summary>
        public string VipType { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime OperDate { get; set; }

        /// <summary>
        /// 操作员代码
        /// </summary>
        public string OperMan { get; set; }

        /// <summary>
        /// 审核时间
        /// </summary>
        public DateTime? ConfirmDate { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string ConfirmMan { get; set; }

        /// <summary>
        /// 终止时间
        /// </summary>
        public DateTime? StopDate { get; set; }

        /// <summary>
        /// 终止人
        /// </summary>
        public string StopMan { get; set; }

        /// <summary>
        /// 适用天类型
        /// </summary>
        public string DayTypeName { get; set; }

        /// <summary>
        /// 是否已审核
        /// </summary>
        public bool IsApproved { get; set; }

        /// <summary>
        /// 是否终止
        /// </summary>
        public bool IsStopped { get; set; }


    }
}
