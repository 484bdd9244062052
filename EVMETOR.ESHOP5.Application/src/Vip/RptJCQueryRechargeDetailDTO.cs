using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{

    // 自动生成类
    public partial class RptJCQueryRechargeDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 充值单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 顾客卡号
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 顾客姓名
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 项目编号
        /// </summary>
        public string server_id { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string server_name { get; set; }
        /// <summary>
        /// 消费次数
        /// </summary>
        public string consum_count { get; set; }
        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal? real_money { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 充值门店
        /// </summary>
        public string recharge_branch_no { get; set; }
        /// <summary>
        /// 充值门店
        /// </summary>
        public string recharge_branch_name { get; set; }
        /// <summary>
        /// 充值日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? recharge_date { get; set; }
        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string tel_no { get; set; }
        /// <summary>
        /// 销售员编号
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 销售员姓名
        /// </summary>
        public string sale_man_name { get; set; }
        /// <summary>
        /// 操作工号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
