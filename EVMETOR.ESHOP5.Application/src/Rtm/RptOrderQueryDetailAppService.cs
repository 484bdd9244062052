/*
 * Supplies the retail order line-detail report to the shared report base class. It gives the base
 * class a default sort column, SQL parameters built from the caller's filter dictionary, and the
 * aggregate list used for totals, together with the row type the report returns. Filters arrive as
 * JSON tokens keyed by name. A key that is missing or holds only blank text adds no parameter, so
 * the parameter list grows only with the filters actually filled in. Date bounds get fallback
 * values and either end-of-day widening or a cut-off time before they are added.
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
    /// 日零售单明细库
    /// 
    /// </summary>
    public partial class RptOrderQueryDetailAppService : BaseReportAppService<RptOrderQueryDetailDTO>
    {
        /// <summary>
        /// Sorting by flow_no orders rows by cashier date, then till number, then serial, because
        /// the flow number is laid out in that order (see the DTO).
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_no";
        }

        /// <summary>
        /// Builds one SqlParameter per filled-in filter; time is the optional cut-off used when the
        /// end date is today or later. Each parameter name has to match a placeholder in the report
        /// SQL. A filter that fails the test here produces no parameter, so the SQL side must skip
        /// its clause under the same test: key present and text not blank after trimming.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParamArr = new List<SqlParameter>();

            // The token is read as text and trimmed only to decide whether the filter is set; the
            // date itself is converted separately on the next line.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound, used only if the conversion yields null; it lets every
                // date through.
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
                // Fallback upper bound, used only if the conversion yields null.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (_endDate != null)
                {
                    // CompareTo >= 0 means an end date of today or any later day takes the cut-off
                    // instead. When time is null, the widening branch below applies even for
                    // today.
                    if (_endDate.Value.Date.CompareTo(DateTime.Now.Date) >= 0 && time != null)//当天查询时，分片查询到查询当时的时间，以便于验证是否结账
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Widens the bound to the last whole second of the day: an end date at
                        // midnight becomes 23:59:59 of the same day. The hours are added to
                        // whatever time the value already carries, so an input at 10:00 ends up at
                        // 09:59:59 of the following day.
                        endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParamArr.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The trimmed text plus a trailing % wildcard forms a prefix pattern. A sheet
                // number entered as AB12 matches every value beginning with AB12 when compared
                // with LIKE.
                sqlParamArr.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch, item, category, brand and operator filters below follow the same
                // rule: blank means no parameter, otherwise the trimmed value becomes a prefix
                // pattern.
                sqlParamArr.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParamArr.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            // With no filters set, the result is an empty list, not null.
            return sqlParamArr;
        }

        /// <summary>
        /// Aggregate select list for the totals row. Each alias repeats the DTO property it sums,
        /// so the totals carry the same column names as ordinary rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }
    }

    /// <summary>
    /// One report row per sold item line, carrying the order's branch, operator and customer fields
    /// beside item, category, brand, size and colour columns. Amounts, quantities and dates are
    /// nullable, so NULL columns can be held.
    /// </summary>
    public class RptOrderQueryDetailDTO : BaseReportDTO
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
        /// 金额
        /// 
        /// </summary>		
        public decimal? order_amt
        {
            // Of the numeric columns, only sale_qty and sale_money are summed by GetSumSqlString;
            // order_amt and sale_price are not aggregated.
            get;
            set;
        }
        /// <summary>
        /// 
        /// 商品名称
        /// 
        /// </summary>		
        public string item_name
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 商品条码
        /// 
        /// </summary>		
        public string item_no
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 单位
        /// 
        /// </summary>		
        public string unit_no
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 数量
        /// 
        /// </summary>		
        public decimal? sale_qty
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 金额
        /// 
        /// </summary>		
        public decimal? sale_price
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 金额
        /// 
        /// </summary>		
        public decimal? sale_money
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 二级条码
        /// 
        /// </summary>		
        public string item_subno
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 品类
        /// 
        /// </summary>		
        public string item_clsno
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 品类名称
        /// 
        /// </summary>		
        public string item_clsname
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 品牌
        /// 
        /// </summary>		
        public string item_brand
        {
            get;
            set;
        }
        /// <summary>
        /// 
        /// 品牌名称
        /// 
        /// </summary>		
        public string item_brandname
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

        /// <summary>
        /// 
        /// 营业员
        /// 
        /// </summary>		
        public string sale_name
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// 商品条码
        /// 
        /// </summary>		
        public string item_barcode
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// 尺码
        /// 
        /// </summary>		
        public string size_name { get; set; }

        /// <summary>
        /// 
        /// 颜色
        /// 
        /// </summary>		
        public string color_name { get; set; }
    }
}
