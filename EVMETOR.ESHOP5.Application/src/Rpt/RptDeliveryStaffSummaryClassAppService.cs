/*
 * Builds the SQL text, its parameters, a totals expression and a default sort for a report of
 * approved 'MM' warehouse sheet lines per delivery staff member, joined to item, brand, class and
 * detail extension data. GetSqlString and GetParams test the same condition keys in the same way,
 * so every @name placed in the WHERE clause gets a matching SqlParameter. LIKE filters become
 * prefix matches because GetParams appends '%'. Branch access is added only to the SQL text, from
 * the operator's granted branches, and the DTO has one property per selected column alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Dynamic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDeliveryStaffSummaryClassAppService : BaseReportAppService<RptDeliveryStaffSummaryClassDTO>
    {
        /// <summary>
        /// Returns the full query: the base SELECT with a WHERE clause, built from the filled-in
        /// conditions and the operator's branch restriction, substituted at the {0} placeholder.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only approved sheets with trans_no 'MM' are read, and m.other must match a customer
            // class with supcust_flag 'C'. Inner joins drop lines whose staff, item, brand, class
            // or extension row is missing, and {0} receives the WHERE clause or nothing.
            string sqlString = 
                                @" SELECT m.order_man,g.name ,j.area_id,j.area_name,m.valid_date,j.vip_card_id,j.vip_name as vip_card_name,t.item_no,e.item_name,e.item_picture
,j.delivery_time_name,j.vip_address,e.item_subno,e.unit_no
,e.item_size,t.large_qty,t.real_qty,t.valid_price,e.item_brand,h.item_brandname,
e.item_clsno,k.item_clsname ,t.memo
FROM  
t_wm_sheet_master m INNER JOIN t_wm_sheet_detail  t ON m.sheet_no=t.sheet_no AND m.trans_no='MM' AND m.approve_flag='1'
INNER  JOIN  t_bd_supcust_cls f ON f.supcust_clsno = m.other AND f.supcust_flag='C'
INNER JOIN  t_rm_delivery_staff g ON g.id = m.order_man
INNER  JOIN dbo.t_bd_item_info e ON e.item_no = t.item_no
INNER JOIN t_bd_item_brand h  ON h.item_brand =e.item_brand
INNER JOIN t_bd_item_cls k  ON k.item_clsno=e.item_clsno
INNER  JOIN dbo.t_wm_sheet_detail_extension j ON j.flow_id=t.flow_id  {0}
";

            // Each fragment starts with ' AND ', so it can follow the '1=1' that is added later.
            var sbConditions = new StringBuilder();

            // A key counts only when it is present and non-blank after trimming; GetParams uses
            // the same test, so placeholders and parameters stay in step.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbConditions.Append(" AND m.valid_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbConditions.Append(" AND m.valid_date <= @endDate ");
            }
         
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbConditions.Append(" AND j.vip_card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the sheet's branch are compared, so a
                // branch_no of '01' matches any branch whose four-character prefix starts with
                // '01'.
                sbConditions.Append(" AND LEFT(m.branch_no,4)  LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbConditions.Append(" AND t.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbConditions.Append(" AND e.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbConditions.Append(" AND e.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("delivery_id") && !string.IsNullOrEmpty(conditions["delivery_id"].ToObject<string>().Trim()))
            {
                sbConditions.Append(" AND m.order_man LIKE @delivery_id");
            }
            if (conditions.ContainsKey("area_id") && !string.IsNullOrEmpty(conditions["area_id"].ToObject<string>().Trim()))
            {
                // The area filter is applied to m.other, the same column that is joined to the
                // customer class.
                sbConditions.Append(" AND m.other LIKE @area_id");
            }
            // The returned string is inserted as-is between IN( and ), so it must already be a
            // comma-separated SQL value list.
            string sGrantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator '1001' gets no branch restriction.
            if (currentOperId != "1001")
            {
                // An area login on branch '0000' is limited to its granted branches. With none
                // granted, '1=2' makes the query return no rows instead of all rows.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(sGrantBranch))
                    {
                        sbConditions.Append(" AND LEFT(m.branch_no,4) IN(" + sGrantBranch + ")");
                    }
                    else
                    {
                        sbConditions.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // Any other branch is restricted to the granted list, and a '0000' login that
                    // is not an area login gets no branch filter.
                    sbConditions.Append(" AND LEFT(m.branch_no,4) IN(" + sGrantBranch + ")");
                }
            }

            // WHERE is emitted only when some fragment exists, and '1=1' lets the first ' AND '
            // attach without special handling.
            string sqlConditions = sbConditions.Length > 0 ? string.Format(" WHERE 1=1   {0}", sbConditions.ToString()) : "";

            string formatSql = string.Format(sqlString, sqlConditions);

            return formatSql;
        }

        /// <summary>
        /// Aggregate expressions for the quantity totals, named after the large_qty and real_qty
        /// columns of the main query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"   SUM(large_qty) AS large_qty,SUM(real_qty) AS real_qty ";
        }

        /// <summary>
        /// Builds the parameters named in GetSqlString's fragments. When time is given, it replaces
        /// the end bound for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A non-blank value that converts to null falls back to this fixed early bound,
                // which admits every earlier sheet.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // An end date that converts to null leaves this far-future bound.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // For today or a later day, a supplied time becomes the upper bound, e.g. an
                    // end date of today with time 14:30 filters up to 14:30 today.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // Adds 23:59:59 to the given value, so a date-only end date on an earlier
                        // day, or with no time given, covers that whole day.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // '%' makes each LIKE a prefix match, e.g. a branch_no of '01' is sent as '01%'.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("delivery_id") && !string.IsNullOrEmpty(conditions["delivery_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@delivery_id", conditions["delivery_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("area_id") && !string.IsNullOrEmpty(conditions["area_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@area_id", conditions["area_id"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }

        /// <summary>
        /// Newest sheets first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "valid_date desc";
        }



    }
    /// <summary>
    /// Report row whose property names match the query's column aliases, such as vip_card_name for
    /// j.vip_name.
    /// </summary>
    public class RptDeliveryStaffSummaryClassDTO : BaseReportDTO
    {
        public string order_man { get; set; }

       
        public string name { get; set; }

      
        public Nullable<System.DateTime> valid_date { get; set; }

        public string area_id { get; set; }

        public string area_name { get; set; }
        public string vip_card_id { get; set; }

        public string vip_card_name { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }
        public string delivery_time_name { get; set; }
        public string vip_address { get; set; }
        public string item_subno { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        /// <summary>
        /// large_qty and real_qty are the two columns totalled by GetSumSqlString.
        /// </summary>
        public Nullable<decimal> large_qty { get; set; }
        public Nullable<decimal> real_qty { get; set; }

        public Nullable<decimal> valid_price { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string memo { get; set; }


    }
}
