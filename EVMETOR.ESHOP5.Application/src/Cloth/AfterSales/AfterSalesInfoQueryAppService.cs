/*
 * Builds the SQL and parameter list for an after-sales record report. Each after-sales flow row is
 * joined to its info row, its item, its operator and its state name, limited to an operation-date
 * window and to optional filters. AfterSalesInfoQueryDTO is the row shape the results map to, and
 * its two dates pass through EvmetorDateTimeConverter for JSON. GetSqlString and GetParams test
 * the same condition keys in the same way, so each placeholder added to the WHERE clause has a
 * matching SqlParameter; changing one test without the other leaves a placeholder unbound or a
 * parameter unused. The date parameters are added on every call, since the base clause always
 * references them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Cloth.AfterSales
{
    /// <summary>
    /// 售后信息查询DTO
    /// </summary>
    public class AfterSalesInfoQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 联络单状态
        /// </summary>
        public string code_id { get; set; }
        /// <summary>
        /// 联络单状态名
        /// </summary>
        public string code_name { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 处理人
        /// </summary>
        public string as_oper { get; set; }
        /// <summary>
        /// 处理人电话
        /// </summary>
        public string as_tel { get; set; }
        /// <summary>
        /// 实际售后时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? as_date { get; set; }
        /// <summary>
        /// 售后金额
        /// </summary>
        public decimal? as_amt { get; set; }
        /// <summary>
        /// 操作员工号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作员名
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 售后详情
        /// </summary>
        public string as_info { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

    /// <summary>
    /// 售后信息查询应用服务
    /// </summary>
    public class AfterSalesInfoQueryAppService : BaseReportAppService<AfterSalesInfoQueryDTO>
    {
        /// <summary>
        /// Starts from a fixed query whose {0} slot receives the optional filters; the other method
        /// arguments are not read here. Example: conditions with flow_no "A1" and code_id "-1"
        /// yield only the flow_no LIKE clause, because "-1" means any state.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The join to t_bd_base_code keeps only codes of type 'ZT', the same type
            // StateSetAppService writes, so code_name is the state's display name. The LEFT JOINs
            // keep flow rows whose item or operator rows are missing, with those columns null.
            // Both date bounds compare against a.oper_date, so a flow with no info row fails the
            // WHERE and drops out. This text goes through string.Format, so any literal brace
            // added to it must be doubled.
            string baseSql = "SELECT a.flow_no,e.code_id,a.item_no,b.item_name,item_barcode,d.code_name,as_oper,as_tel,as_date,e.as_amt,a.oper_id,c.oper_name,a.oper_date,as_info,e.memo " +
                " FROM dbo.t_rm_as_flow e " +
                " LEFT JOIN t_rm_as_info a ON e.Flow_no = a.Flow_no " +
                " LEFT JOIN  t_bd_item_info b ON b.item_no = a.item_no LEFT JOIN t_sys_operator c ON a.oper_id = c.oper_id  " +
                " LEFT JOIN t_bd_base_code d ON e.code_id = d.code_id AND d.type_no = 'ZT'  " +
                " WHERE" +
                " ( convert(varchar(24),@endDate) >= convert(datetime,a.oper_date) )  AND " +
                " ( convert(varchar(24),@beginDate  ) <= convert(datetime,a.oper_date) ) {0} ";

            StringBuilder strExpression = new StringBuilder();
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                strExpression.Append(" AND a.flow_no like @flow_no ");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strExpression.Append(" AND a.item_no like @item_no ");
            }

            // A code_id that is absent, blank or "-1" adds no state filter.
            if (conditions.ContainsKey("code_id") && !string.IsNullOrEmpty(conditions["code_id"].ToObject<string>().Trim()) && conditions["code_id"].ToObject<string>().Trim() != "-1")
            {
                strExpression.Append(" AND e.code_id = @code_id ");
            }

            // An empty builder yields an empty string, which leaves the query with just the date
            // window.
            var strFilter = strExpression.Length > 0 ? strExpression.ToString() : "";
            var strSql = string.Format(baseSql, strFilter);

            return strSql;
        }

        /// <summary>
        /// Aggregate over the as_amt column, aliased as_amt so the total carries the same name as
        /// the DTO property.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return " sum(as_amt) as as_amt ";
        }

        /// <summary>
        /// Default order is most recent oper_date first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return " oper_date desc ";
        }

        /// <summary>
        /// Date bounds are sent as "yyyy-MM-dd HH:mm:ss" strings, which the query converts on the
        /// SQL side. A date that is missing, blank or null keeps the wide default bound, so that
        /// side of the window stays open.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var lst = new List<SqlParameter>();

            //开始时间和结束时间为空时，默认开始时间为1900年，截止时间为9999年
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var qryBeginTime = conditions["beginDate"].ToObject<DateTime?>();
                if (qryBeginTime != null)
                {
                    beginTime = qryBeginTime.Value;
                }
            }

            lst.Add(new SqlParameter("@beginDate", beginTime.ToString("yyyy-MM-dd HH:mm:ss")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var qryEndTime = conditions["endDate"].ToObject<DateTime?>();
                if (qryEndTime != null)
                {
                    //选择的结束日期大于当前日期   
                    //比较当前日期大小,  当前时间比结束时间小(即:结束时间比当前时间大)
                    if (DateTime.Compare(qryEndTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        //数据截止到所选结束日期23点59分59秒  
                        endTime = qryEndTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            lst.Add(new SqlParameter("@endDate", endTime.ToString("yyyy-MM-dd HH:mm:ss")));

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // Wrapping the value in % makes LIKE a substring match, so "A1" matches any flow
                // number that contains A1.
                lst.Add(new SqlParameter("@flow_no", "%" + conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("code_id") && !string.IsNullOrEmpty(conditions["code_id"].ToObject<string>().Trim()) && conditions["code_id"].ToObject<string>().Trim() != "-1")
            {
                // Matched exactly after trimming, unlike the LIKE filters above.
                lst.Add(new SqlParameter("@code_id", conditions["code_id"].ToObject<string>().Trim()));
            }

            return lst;
        }
    }
}
