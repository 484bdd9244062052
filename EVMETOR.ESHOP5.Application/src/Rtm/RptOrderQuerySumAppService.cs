/*
 * Supplies the order-level summary report to the shared report base class. It gives the base class
 * a default sort column, SQL parameters from the caller's filter dictionary, and the aggregate
 * list for totals, along with the row type returned. It accepts the date, sheet, branch and
 * operator filters but no item, category or brand filters. Blank or missing filters add no
 * parameter. The end date is either widened to the end of its day or capped at the supplied time
 * for queries that reach today.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 
    /// 日零售单汇总库
    /// 
    /// </summary>
    public partial class RptOrderQuerySumAppService : BaseReportAppService<RptOrderQuerySumDTO>
    {
        /// <summary>
        /// Sorting by flow_no orders rows by cashier date, then till number, then serial, following
        /// the flow number layout described on the DTO.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_no";
        }

        /// <summary>
        /// Any item_no, item_clsno or item_brand key present in conditions is ignored here. The
        /// summary SQL therefore must not refer to those placeholders, since they never receive a
        /// value.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParamArr = new List<SqlParameter>();

            // Emptiness is tested on the trimmed text; the date conversion below works on the
            // untrimmed token.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound, used only when the conversion yields null, so no rows are
                // cut off at the start.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (_beginDate != null)
                {
                    beginDate = _beginDate.Value;
                }
                sqlParamArr.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var _endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound for the same null case.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (_endDate != null)
                {
                    // An end date on or after today is replaced by the cut-off time when one is
                    // passed. Without a time, even today's date is widened to its last second.
                    if (_endDate.Value.Date.CompareTo(DateTime.Now.Date) >= 0 && time != null)//当天查询时，分片查询到查询当时的时间，以便于验证是否结账
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // A midnight end date becomes 23:59:59 of that day. A date that already
                        // has a time of day is shifted by the same 23:59:59 from that time.
                        endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParamArr.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns the trimmed value into a prefix pattern; 001 matches 0012 and
                // 00123 under LIKE.
                sqlParamArr.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            // Returns an empty list when no filter is filled in.
            return sqlParamArr;
        }

        /// <summary>
        /// Only the order amount is totalled, under the alias order_amt so the totals line up with
        /// the DTO column.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(order_amt) AS order_amt";
        }
    }

    /// <summary>
    /// One row per order. pay_way is kept as plain text, and there is no separate payment-name
    /// column in this row type.
    /// </summary>
    public class RptOrderQuerySumDTO : BaseReportDTO
    {
        /// <summary>
        /// 
        /// 机构代码--AAAA
        /// 
        /// </summary>		
        public string branch_no
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 机构
        /// 
        /// </summary>		
        public string branch_name
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 流水号--前8位收银日期，中间4位机号，后8位流水号
        /// 
        /// </summary>		
        public string flow_no
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 日期
        /// 
        /// </summary>		
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 操作员代码
        /// 
        /// </summary>		
        public string oper_id
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 操作员
        /// 
        /// </summary>		
        public string oper_name
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 客户卡号
        /// 
        /// </summary>		
        public string cust_no
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 客户姓名
        /// 
        /// </summary>		
        public string cust_name
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 地址
        /// 
        /// </summary>		
        public string cust_addr
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 联系电话
        /// 
        /// </summary>		
        public string cust_tel
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 应收金额
        /// 
        /// </summary>		
        public decimal? order_amt
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 付款方式
        /// 
        /// </summary>		
        public string pay_way
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 业务日期
        /// 
        /// </summary>		
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? out_date
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 是否已结账--1已结账 0未结账
        /// 
        /// </summary>		
        public string is_tot
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 结账日期
        /// 
        /// </summary>		
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? tot_date
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 操作标志--OLD 老单转入
        /// 
        /// </summary>		
        public string other2
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 备注
        /// 
        /// </summary>		
        public string memo
        {
            get;
            set;
        }
    }
}
