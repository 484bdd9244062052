/*
 * Produces the row query, the totals list, the parameters and the default order for a line-level
 * report of sales rows, through overrides of BaseReportAppService. GetSqlString takes its FROM
 * clause and its pay_amount expression from VipSaleReportWhere. It builds the WHERE text from the
 * GetParams list plus SavePayFilters, then adds the member and branch grant for every operator
 * except "1001", then the item grant, and returns one SQL string. Each column alias in the select
 * list has a matching property in RptSaveComsumItemDetailDTO, and the sum list refers to three of
 * those aliases.
 */
using JALVINO.Mall.Service;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Fills in the query pieces the base report class asks for. _sysVipSet is created for each
    /// instance and is used only for the area-management lookup passed to AppendGrant.
    /// </summary>
    public class RptSaveComsumItemDetailAppService : BaseReportAppService<RptSaveComsumItemDetailDTO>
    {
        /// <summary>
        /// Supplies IsVipManageByAreaActive for the grant rules; it is set once in the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptSaveComsumItemDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// The names here are the aliases sale_qnty, sale_money and pay_amount from GetSqlString,
        /// so renaming an alias there means changing it here too; sale_price is not totalled.
        /// </summary>
        protected override String GetSumSqlString()
        {
            return @"SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money,SUM(pay_amount) AS pay_amount";
        }

        /// <summary>
        /// 行查询：储值付款单据的销售流水，每行带分摊的储值付款额（VipSaleReportWhere.SavePayFrom）；每个参数一个条件，
        /// 会员/门店权限同会员销售报表，另加商品数据权限
        /// </summary>
        protected override String GetSqlString(Dictionary<String, JToken> conditions, String currentOperId, String currentBranchNo,
            String currentBranchTradeType, bool isAreaLogin, String currentAreaNo)
        {
            StringBuilder where = new StringBuilder();
            // The parameters are built with a null time, so an end date of today or later still
            // ends at 23:59:59 of that day here. VipSaleReportWhere.Append receives that list
            // together with SavePayFilters and writes into where.
            VipSaleReportWhere.Append(where, GetParams(conditions, null), VipSaleReportWhere.SavePayFilters);
            // Operator "1001" skips the member and branch grant entirely. Every other operator
            // gets AppendGrant, which is given the granted branch list, the area card-type string,
            // whether the "vip_otherbranch_qty" setting equals "0", and whether the current branch
            // is a header.
            if (currentOperId != "1001")
            {
                VipSaleReportWhere.AppendGrant(where, conditions, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false),
                    _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), currentBranchNo, currentBranchTradeType,
                    isAreaLogin, SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0", IsBranchHeader(currentBranchNo));
            }
            // The item grant is applied for every operator, including "1001". When SetItemGrant
            // returns false, " AND 1=2" makes the query return no rows rather than unrestricted
            // rows.
            if (!SetItemGrant(currentOperId, where))
            {
                where.Append(" AND 1=2");
            }
            // Branch codes are cut to their first four characters before the name lookup, so
            // "ABCD01" becomes "ABCD". CONVERT style 121 cut to ten characters gives yyyy-mm-dd
            // text for the two dates. sell_way 'B' negates both quantity and money, so qty 2 and
            // money 30 become -2 and -30; 'C' keeps the quantity but reports money 0. Everything
            // in where sits right after "WHERE 1=1", so each piece must begin with " AND ".
            return @"SELECT LEFT(a.branch_no, 4) AS branch_no, dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name, c.card_id, c.card_no,
        a.flow_no, a.item_no, b.item_name, b.item_subno, a.item_barcode,
        CONVERT(VARCHAR(10), a.produce_date, 121) AS produce_date, CONVERT(VARCHAR(10), a.valid_date, 121) AS valid_date,
        b.item_clsno, dbo.fn_get_cls_name(b.item_clsno) AS item_clsname, b.item_brand, dbo.fn_get_brand_name(b.item_brand) AS item_brandname,
        b.main_supcust, sup_name = (SELECT TOP 1 sup_name FROM t_bd_supcust_info WHERE supcust_no = b.main_supcust), a.oper_date,
        (CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) AS sale_qnty, a.sale_price,
        (CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) AS sale_money, a.memo,
        dbo.fn_get_branch_name(LEFT(c.branch_no, 4)) AS fakabranch_no,
        (SELECT color_name FROM t_bd_color_code WHERE color_id = f.color_id) AS color_name,
        (SELECT size_name FROM t_bd_size_code WHERE size_id = f.size_id) AS size_name,
        " + VipSaleReportWhere.SavePayAmount + @" AS pay_amount
" + VipSaleReportWhere.SavePayFrom + @"
WHERE 1=1" + where;
        }

        /// <summary>
        /// Adds one parameter for each condition that is present and not blank; a key that is
        /// missing or holds only whitespace adds nothing. Codes get a trailing "%" for prefix
        /// matching, so card_id "12" becomes "12%", while mobile and referrer_no are passed
        /// exactly.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // The begin date is used as given. When conversion yields no value, the far-past
                // fallback still puts a parameter in the list.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and a time is supplied, that time is the
                    // upper bound. Otherwise the bound is the end date at 23:59:59, so an end date
                    // of yesterday covers all of yesterday. Hours are added rather than set, so
                    // the date is expected to arrive with no time of day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fakabranch_no") && !String.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@fakabranch_no", conditions["fakabranch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !String.IsNullOrEmpty(conditions["item_barcode"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("referrer_no") && !String.IsNullOrEmpty(conditions["referrer_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<String>().Trim()));
            }
            // If sale_flag is present it must convert to bool. When it is true, @sale_flag_id
            // takes the text of the sale_id condition, or an empty string when sale_id is absent.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // 导购登录只看自己的会员（同储值消费按单报表）
                parameters.Add(new SqlParameter("@sale_flag_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return parameters;
        }

        /// <summary>
        /// Newest operations come first when the caller sets no order.
        /// </summary>
        protected override String GetDefaultSort()
        {
            return "oper_date desc";
        }
    }

    /// <summary>
    /// Row shape of the report: each property name matches a column alias in the select list of
    /// GetSqlString.
    /// </summary>
    public class RptSaveComsumItemDetailDTO : BaseReportDTO
    {
        public String branch_no { get; set; }
        public String branch_name { get; set; }
        public String card_id { get; set; }
        public String card_no { get; set; }
        public String flow_no { get; set; }
        public String item_no { get; set; }
        public String item_name { get; set; }
        public String item_subno { get; set; }
        public String item_barcode { get; set; }
        /// <summary>
        /// These are strings, not dates, because the query already formats them as yyyy-mm-dd text.
        /// </summary>
        public String produce_date { get; set; }
        public String valid_date { get; set; }
        public String item_clsno { get; set; }
        public String item_clsname { get; set; }
        public String item_brand { get; set; }
        public String item_brandname { get; set; }
        public String main_supcust { get; set; }
        public String sup_name { get; set; }
        /// <summary>
        /// oper_date stays a DateTime and is written to JSON through EvmetorDateTimeConverter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public Decimal? sale_qnty { get; set; }
        public Decimal? sale_price { get; set; }
        public Decimal? sale_money { get; set; }
        public String memo { get; set; }
        /// <summary>
        /// Holds the branch name of the card's own branch (c.branch_no through fn_get_branch_name),
        /// not a code.
        /// </summary>
        public String fakabranch_no { get; set; }
        public String size_name { get; set; }
        public String color_name { get; set; }
        /// <summary>
        /// The amount produced by VipSaleReportWhere.SavePayAmount for this row.
        /// </summary>
        public Decimal? pay_amount { get; set; }
    }
}
