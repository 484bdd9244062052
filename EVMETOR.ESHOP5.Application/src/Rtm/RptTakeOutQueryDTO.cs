/*
 * A flat record for the take-out query report. One row carries order, item, branch, member,
 * payment and status fields side by side. Status flags are kept as strings, and the two dates pass
 * through a custom JSON converter.
 */
using System;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptTakeOutQueryDTO : BaseReportDTO
    {


        #region 表单字段

        public string item_no { get; set; }
        public string order_no { get; set; }
        public string bill_no { get; set; }
        /// <summary>
        /// order_state, state, payflag and stateDesc are plain strings; this class places no rule
        /// on their values.
        /// </summary>
        public string order_state { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string contact { get; set; }
        public string mobile { get; set; }
        public string item_name { get; set; }
        /// <summary>
        /// sale_qty, sale_amt and ret_qty are non-nullable and read 0 when never set, while
        /// sale_price is nullable and can stay null.
        /// </summary>
        public decimal sale_qty { get; set; }
        public decimal? sale_price { get; set; }
        public decimal sale_amt { get; set; }
        public decimal ret_qty { get; set; }
        /// <summary>
        /// The mixed-case name oper_Id is what Json.NET uses as the property name by default.
        /// </summary>
        public string oper_Id { get; set; }
        public string payno { get; set; }
        public string payflag { get; set; }
        /// <summary>
        /// 配送中心确认收到订单（0 未确认 1 已确认）
        /// </summary>
        public string isRead { get; set; }
        /// <summary>
        /// Both dates are read and written by EvmetorDateTimeConverter instead of Json.NET's
        /// default date handling, and they are nullable.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? send_date { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string address { get; set; }
        public string memo { get; set; }
        public string state { get; set; }
        /// <summary>
        /// 订单支付方式（0 货到付款，1 余额支付）
        /// </summary>
        public string pay_mode { get; set; }
        /// <summary>
        /// 门店确认订单收货（0 未确认 1 已确认）
        /// </summary>
        public string isReceived { get; set; }
        /// <summary>
        /// 配送中心确认配送单（0 未确认 1 已确认）
        /// </summary>
        public string isConfirm { get; set; }
        /// <summary>
        /// 配送中心确认退货退款（0 未确认 1 已确认）
        /// </summary>
        public string isCancel { get; set; }
        /// <summary>
        /// 退货退款原因
        /// </summary>
        public string back_reason { get; set; }
        /// <summary>
        /// 售后阶段说明
        /// </summary>
        public string stateDesc { get; set; }

        /// <summary>
        /// A separate free-text field from memo and back_reason; this class sets no link between
        /// them.
        /// </summary>
        public string note { get; set; }
        #endregion
    }
}
