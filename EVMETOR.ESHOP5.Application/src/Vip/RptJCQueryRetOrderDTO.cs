using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 简易查单退货单报表
    /// </summary>
    public class RptJCQueryRetOrderDTO : BaseReportDTO
    {
        /// <summary>
        /// 小票号
        /// </summary>
        public string sheet_no { get; set; }
        
        /// <summary>
        /// Customer code of the returning member.
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string cust_name { get; set; }

        /// <summary>
        /// Cashier code; server_name carries the display name.
        /// </summary>
        public string server_id { get; set; }
        /// <summary>
        /// 收银员
        /// </summary>
        public string server_name { get; set; }

        /// <summary>
        /// 退货商品数量
        /// </summary>
        public int ret_count { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_money { get; set; }

        /// <summary>
        /// 门店代码
        /// </summary>
        public string ret_branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string ret_branch_name { get; set; }
        /// <summary>
        /// 退货日期 年月日时分秒
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? ret_date { get; set; }
        /// <summary>
        /// 客户手机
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
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// Display name for oper_id.
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 退货原因
        /// </summary>
        public string memo { get; set; }
    }
}
