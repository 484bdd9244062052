/*
 * Header of a retail sheet, extending BaseBusinessMasterDTO with customer, branch, salesman, car,
 * discount, and order and audit status. isStop and isCompleted have explicit backing fields that
 * start at false. valid_date uses EvmetorDateTimeConverter, while the YMD converter is used on the
 * detail-line dates in SODetailDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 零售单主表单
    /// </summary>
    public class SSMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// Both flags have setters with no checks, so whatever the JSON or caller supplies is kept.
        /// </summary>
        private bool _isStop = false;
        private bool _isCompleted = false;
        public bool isStop { get { return _isStop; } set { _isStop = value; } }
        public string cust_no { get; set; }
        public string cust_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// This converter applies to valid_date and sets its JSON form separately from any
        /// Newtonsoft default.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        public string sale_man { get; set; }
        public string sale_manName { get; set; }

        public string car_id { get; set; } 
        /// <summary>
        /// 车牌
        /// </summary>
        public string car_no { get; set; }
        /// <summary>
        /// 优惠总额
        /// </summary>
        public decimal? discount { get; set; }
        /// <summary>
        /// 是否已根据订货单生成到货单
        /// </summary>
        public bool isCompleted { get { return _isCompleted; } set { _isCompleted = value; } }
        /// <summary>
        /// 单据状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
    }
}
