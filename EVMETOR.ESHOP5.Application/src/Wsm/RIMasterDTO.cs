using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Header of an RI sheet, on top of the shared business master fields. The code fields
    /// (cust_no, branch_no, sale_man, order_man, car_id, pay_way) come in pairs with display names
    /// that are not looked up here, so a caller that changes a code must also refresh its name.
    /// pay_date uses the full date-time converter, not the year-month-day one used on detail lines.
    /// </summary>
    public class RIMasterDTO:BaseBusinessMasterDTO
    {
        private bool _isStop;

        /// <summary>
        /// Plain flag with a private backing field; nothing in this class reads or sets it.
        /// </summary>
        public bool isStop
        {
            get { return _isStop; }
            set { _isStop = value; }
        }


        /// <summary>
        /// 客户编码
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 分部编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 分部名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 收款日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        /// <summary>
        /// 业务员编码
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 业务员名称
        /// </summary>
        public string sale_manName { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string order_man { get; set; }
        /// <summary>
        /// 制单人名称
        /// </summary>
        public string order_man_name { get; set; }
        /// <summary>
        /// 送货车辆
        /// </summary>
        public string car_id { get; set; }
        /// <summary>
        /// 车辆名称
        /// </summary>
        public string car_no { get; set; }
        
        /// <summary>
        /// 凭证号
        /// </summary>
        public string voucher_no { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 支付名称
        /// </summary>
        public string pay_name { get; set; }
        /// <summary>
        /// 无义务折扣
        /// </summary>
        public string other1 { get; set; }

        /// <summary>
        /// Free string with no check on its values, like audit_status below.
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 审核状态(1-审核)
        /// </summary>
        public string audit_status { get; set; }
    }
}
