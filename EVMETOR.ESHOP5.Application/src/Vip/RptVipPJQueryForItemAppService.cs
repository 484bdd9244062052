/*
 * Builds the SQL and parameters for a report of scored item evaluations. Each row is joined to its
 * barcode, color, size, item, member, the member's salesperson, the branch and the salesperson on
 * the matching sale flow. GetSqlString appends one WHERE fragment for each filled-in condition,
 * then a branch restriction for every operator except 1001. GetParams must add a parameter for
 * exactly the same conditions, using the same emptiness tests, so that every placeholder in the
 * text is bound. Text conditions become prefix matches by appending % to the trimmed value.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPJQueryForItemAppService : BaseReportAppService<RptVipPJQueryForItemDTO>
    {
        /// <summary>
        /// Returns the query text with no ORDER BY; the sort column comes separately from
        /// GetDefaultSort.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" select  b.card_id ,");
            sb.Append(" dbo.fn_getName_Tel_Show('0',b.vip_name) as vip_name ,");
            sb.Append(" c.sale_id as belong_sale_man ,");
            sb.Append(" c.sale_name as belong_sale_man_name ,");
            sb.Append(" a.orderno ,");
            sb.Append(" a.order_date ,");
            sb.Append(" a.branch_no ,");
            sb.Append(" d.branch_name ,");
            // Turns the 1–5 score into a rating label followed by one star per point: 1 and 2
            // share the lowest label, 3 gets the middle one, and 4 and 5 share the highest. Any
            // other value gives an empty string, so the DTO's score is text, not a number.
            sb.Append("(case a.score when 1 then '差评'+'【★】' when 2 then '差评'+'【★★】' when 3 then '中评'+'【★★★】' when 4 then '好评'+'【★★★★】' when 5 then '好评'+'【★★★★★】' else '' end )  as score ,");
            sb.Append(" a.adultscontent ,");
            sb.Append(" a.oper_date ,");
            sb.Append(" a.oper_man ,");
            // bc.item_no is the item code behind the barcode, while a.item_no, stored on the
            // evaluation, is the barcode itself; the DTO keeps them apart as item_no and
            // item_barcode.
            sb.Append(" bc.item_no as item_no,a.item_no as item_barcode,cc.color_name,sc.size_name,");
            sb.Append(" e.item_name,");
            sb.Append(" f.sale_man as sale_sale_man ,");
            sb.Append(" g.sale_name as sale_sale_man_name ,");
            sb.Append(" dbo.fn_getName_Tel_Show('1',b.mobile) as opertel");
            sb.Append(" from    dbo.wxsf_vip_sale_evaluate_item a");
            // Inner join: an evaluation whose item_no matches no barcode row is dropped from the
            // report.
            sb.Append(" inner join t_bd_item_barcode bc ON bc.item_barcode= a.item_no");
            sb.Append(" left join t_bd_color_code cc ON  cc.color_id=bc.color_id");
            sb.Append(" left join t_bd_size_code sc ON sc.size_id=bc.size_id");
            // The member is found by openid. If none matches, the b columns are null, and the
            // card_id and sale_man filters below then reject that row.
            sb.Append(" left join dbo.t_rm_vip_info b on b.openid = a.openid");
            sb.Append(" left join dbo.t_rm_saleman c on b.sale_id = c.sale_id");
            sb.Append(" left join dbo.t_bd_branch_info d on a.branch_no = d.branch_no");
            sb.Append(" left join t_bd_item_info e on bc.item_no = e.item_no");
            // Joins on distinct pairs of flow and salesperson, so a sale flow with two different
            // sale_man values yields the evaluation twice, once per salesperson.
            sb.Append("  left join (select distinct flow_no,sale_man from dbo.t_rm_saleflow) f on a.orderno=f.flow_no ");
            sb.Append("left join t_rm_saleman g on f.sale_man=g.sale_id ");
            //参数判断
            sb.Append(" where 1=1 and isnull(a.score,'') <> '' ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" and a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" and a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sb.Append(" and b.sale_id LIKE @sale_man");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sb.Append(" and b.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" and bc.item_no LIKE @item_no");
            }
            // Only the key's presence is tested here, not emptiness. GetParams converts the same
            // token with ToObject<int>, so a caller that sends the key must send a number.
            if (conditions.ContainsKey("item_score"))
            {
                sb.Append(" and a.score=@item_score");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" and a.branch_no LIKE @branch_no ");
            }
            #region 店铺权限
            //权限判断
            string strIn = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //admin可以显示所有评价,其他人受限[店铺+当前经理所在的子公司及下面的所有门店]
            if (currentOperId != "1001")
            {
                // At 0000 with area login, the first four characters of the evaluation's branch
                // must be in the granted list, and an empty list adds no restriction. At 0000
                // without area login neither branch below applies, so no branch filter is added.
                if (currentBranchNo == "0000"
                    && isAreaLogin != false)//在中心
                {
                    if (!string.IsNullOrEmpty(strIn))
                    {
                        sb.Append(" and left(a.branch_no,4) in (" + strIn + ") ");
                    }
                }
                else if (currentBranchNo != "0000")//门店或子公司
                {
                    if (!string.IsNullOrEmpty(strIn))
                    {
                        // For trade type 1, the allowed branches are those whose branch_header
                        // equals strIn, plus the trade-type-1 branch strIn itself. For a store,
                        // the first four characters must equal strIn.
                        if (currentBranchTradeType == "1")//子公司
                        {
                            sb.AppendFormat(" and left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", strIn);
                        }
                        else//门店
                        {
                            sb.AppendFormat(" and left(a.branch_no,4)={0}", strIn);
                        }
                    }
                    else
                    {
                        // An operator outside 0000 with no granted branches gets a condition that
                        // is never true, so the report is empty.
                        sb.Append(" and 1=2");
                    }
                }
            }
            #endregion

            return sb.ToString();
        }

        /// <summary>
        /// An empty string means this report supplies no summary expression.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "oper_date desc";
        }

        /// <summary>
        /// Adds one parameter for each condition that GetSqlString turned into a placeholder, using
        /// the same tests. When time is given, it replaces an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, the preset lower bound built next is kept.
                DateTime? value = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (value != null)
                {
                    date = (DateTime)value;
                }
                paramList.Add(new SqlParameter("@beginDate", date));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? value = conditions["endDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (value != null)
                {
                    // An end date of today or later, with time supplied, becomes time itself.
                    // Otherwise the date is moved to 23:59:59 so the whole chosen day is included;
                    // a date at midnight becomes that day at 23:59:59. A past date with time
                    // supplied also takes the 23:59:59 path.
                    if (DateTime.Compare((DateTime)value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //结束时间大于或等于当天的情况下，结束时间取当前时间
                        date = (DateTime)time;
                    }
                    else
                    {
                        var tmp = ((DateTime)value).AddHours(23).AddMinutes(59).AddSeconds(59);
                        date = tmp;
                    }
                }

                paramList.Add(new SqlParameter("@endDate", date));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % gives a LIKE prefix match: sale_man ' 88 ' becomes
                // '88%'.
                paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_score"))
            {
                // Exact equality with a.score, so item_score 4 selects only four-star rows.
                paramList.Add(new SqlParameter("@item_score", conditions["item_score"].ToObject<int>()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
    }

    #region DTO

    /// <summary>
    /// One report row; the property names match the column aliases in GetSqlString.
    /// </summary>
    public class RptVipPJQueryForItemDTO : BaseReportDTO
    {
        public string card_id { get; set; }

        public string vip_name { get; set; }

        public string belong_sale_man { get; set; }

        public string belong_sale_man_name { get; set; }

        public string orderno { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime order_date { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        /// <summary>
        /// The salesperson on the sale flow that matches the order number, as opposed to
        /// belong_sale_man, the salesperson recorded on the member.
        /// </summary>
        public string sale_sale_man { get; set; }

        public string sale_sale_man_name { get; set; }

        public string item_no { get; set; }
        public string item_name { get; set; }

        public string item_barcode { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }

        public string score { get; set; }

        public string adultscontent { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }

        public string oper_man { get; set; }

        /// <summary>
        /// The member's mobile passed through fn_getName_Tel_Show with '1', just as vip_name is
        /// passed with '0'.
        /// </summary>
        public string opertel { get; set; }
    }

    #endregion
}
