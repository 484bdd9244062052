using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{

    // 自动生成类
    public class RptJCQueryRemainProjectDTO : BaseReportDTO
    {
        /// <summary>
        /// 充值单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 客户卡号
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 客户姓名
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 项目类别
        /// </summary>
        public string server_id { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string server_name { get; set; }
        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal? real_money { get; set; }
        /// <summary>
        /// 消费次数
        /// </summary>
        public string consum_count { get; set; }
        /// <summary>
        /// 剩余次数
        /// </summary>
        public string remain_count { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 充值日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string tel_no { get; set; }
        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 营业员名称
        /// </summary>
        public string sale_man_name { get; set; }
        /// <summary>
        /// 操作工号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作人员
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

}
