using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 销售单的主表
    /// </summary>
    public class SOMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// Starts false so a new order is not stopped unless set.
        /// </summary>
        private bool _isStop = false;
        public bool isStop { get { return _isStop; } set { _isStop = value; } }
        /// <summary>
        /// 客户编号
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 客户名
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 机构号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 机构名
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// The converter applies to pay_date, the property below the doc comment.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        /// <summary>
        /// 收款日期
        /// </summary>
        public DateTime? pay_date { get; set; }
        /// <summary>
        /// 业务员
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 业务员名
        /// </summary>
        public string sale_manName { get; set; }

        /// <summary>
        /// The operator and contact fields below have no doc comments; their meaning comes from the
        /// code that fills them.
        /// </summary>
        public string sale_manMobile { get; set; }

        
        public string order_man { get; set; }
        public string order_man_name { get; set; }

        /// <summary>
        /// 客户是否已结清0，1（支付方式）
        /// </summary>
        public string pay_flag { get; set; }

        /// <summary>
        /// car_id and car_no are separate strings, one an id and one a plate, and both need
        /// setting.
        /// </summary>
        public string car_id { get; set; }
        public string car_no { get; set; }
        /// <summary>
        /// 提货凭证号
        /// </summary>
        public string voucher_no { get; set; }
        /// <summary>
        /// 支付方式编号
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 支付方式名
        /// </summary>
        public string pay_name { get; set; }
        /// <summary>
        /// 业务类型
        /// </summary>
        public string other1 { get; set; }
        /// <summary>
        /// 应收合计
        /// </summary>
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// 优惠总额
        /// </summary>
        public decimal? discount { get; set; }

        /// <summary>
        /// 单据状态ubt_track_log_type
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        ///审核状态
        /// </summary>
        public string audit_status { get; set; }
        /// <summary>
        /// 授信额度
        /// </summary>
        public decimal? credit_amt { get; set; }
        /// <summary>
        /// 授信额度不可用
        /// </summary>
        public decimal? credit_use_amt { get; set; }
        /// <summary>
        /// 期初余额
        /// </summary>
        public decimal? pri_amt { get; set; }
        /// <summary>
        /// 客户实洗额 剩余金额=期初余额+应收合计-优惠总额-实收合计-累计核销金额
        /// </summary>
        public decimal? already_amt { get; set; }

        /// <summary>
        /// 应收
        /// </summary>
        public decimal? should_amt { get; set; }

        /// <summary>
        /// 剩余金额
        /// </summary>
        public decimal? last_amt { get; set; }
        /// <summary>
        /// 合计
        /// </summary>
        public decimal? total_amt { get; set; }
    }
}
