/*
 * Builds the SQL text and parameters for a report with one row per sale-flow line made with a
 * member card. Each line is joined to its item, to the card's member record and to that member's
 * home branch. GetSqlString fills the {0} placeholder with join conditions, optional filters from
 * the conditions dictionary, branch and card-type scoping for the current operator, and item brand
 * or class limits. GetParams builds the matching SqlParameter list from the same dictionary. Both
 * methods test each optional key the same way (present and non-blank after trimming), so a filter
 * must be changed in both places together.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipCanDetailAppService : BaseReportAppService<RptVipCanDetailDTO>
    {


        /// <summary>
        /// Returns SELECT text that still holds @-placeholders, so it only runs together with the
        /// list GetParams builds from the same conditions. The operator, branch, trade type, area
        /// flag and area number arguments drive the scoping clauses appended further down.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Quantities and amounts are signed per row. A 'B' row with sale_qnty 2, sale_price 10
            // and source_price 12 gives sale_qty -2, sale_amt -20 and discount_amt -4, while rows
            // with any other sell_way stay positive. branch_no is cut to its first four
            // characters, and style 121 into VARCHAR(10) keeps only the year-month-day part of
            // each date. The tables are comma-listed, so their joins come from the text that
            // replaces {0}.
            string sql = @"
SELECT 
        b.card_id ,
        LEFT(b.branch_no, 4) AS branch_no ,
        dbo.fn_get_branch_name(LEFT(b.branch_no, 4)) AS branch_name ,
        b.card_no ,
        b.flow_no ,
        b.item_no ,
        c.item_name ,c.item_picture,
        b.source_price ,
        b.sale_price ,
        ( (CASE b.sell_way WHEN 'B' THEN -b.sale_qnty ELSE b.sale_qnty END) ) AS sale_qty ,
        ( ( CASE b.sell_way WHEN 'B' THEN -b.sale_qnty ELSE b.sale_qnty END ) * b.sale_price ) AS sale_amt ,
        ( ( CASE b.sell_way WHEN 'B' THEN -b.sale_qnty ELSE b.sale_qnty END ) * ( b.source_price - b.sale_price ) ) AS discount_amt ,
        c.item_clsno ,
        dbo.fn_get_cls_name(c.item_clsno) AS item_clsname ,
        c.item_brand ,
        dbo.fn_get_brand_name(c.item_brand) AS item_brandname ,
        b.oper_id ,
        dbo.fn_get_oper_name(b.oper_id) AS oper_name ,
        b.oper_date ,
        b.item_barcode ,
        CONVERT(VARCHAR(10), b.produce_date, 121) AS produce_date ,
        CONVERT(VARCHAR(10), b.valid_date, 121) AS valid_date
FROM    t_rm_saleflow AS b ,
        t_bd_item_info AS c ,
        t_rm_vip_info AS a,
		t_bd_branch_info as bd 
{0}";

            // Every clause starts with AND because the finished text is prefixed with WHERE 1=1.
            StringBuilder wheresql = new StringBuilder();

            // These three conditions turn the comma-listed tables into inner joins; without them
            // the query would return a cross product.
            wheresql.Append(" AND b.item_no = c.item_no");
            wheresql.Append(" AND b.card_id = a.card_id");
            wheresql.Append(" AND bd.branch_no = a.branch_no");


            // An optional filter is added only when its key exists and its trimmed value is
            // non-empty; GetParams applies the same test, so a placeholder and its parameter
            // always appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND b.oper_date >= @beginDate ");
            }


            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND b.oper_date <= @endDate ");
            }


            // The LIKE filters act as prefix matches because GetParams appends % to each value;
            // for example, card_id 88 matches 88, 881 and 8800.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND b.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND a.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND a.card_type LIKE @card_type");
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND b.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND b.oper_id LIKE @oper_id");
            }


            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND b.item_barcode LIKE @item_barcode ");
            }
            // Operator id "1001" skips all branch and card-type scoping below. For any other
            // operator, grantBranch is pasted straight into the SQL text rather than bound as a
            // parameter.
            if (currentOperId != "1001")
            {
                String grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // When sale_flag is true, members are limited to those whose sale_id equals
                // @sale_id, and the member-scoping rules in the else branch are skipped. The
                // sale-branch restriction after them still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    wheresql.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is used as a card-type list inside IN(...). In both login
                    // cases it takes precedence over branch-based member scoping.
                    String vipmanagebyarea = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For an area login on branch "0000", members are limited by card type if a
                    // list exists. Otherwise they are limited by the first four characters of
                    // their branch being in grantBranch, and with neither, nothing is returned.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(vipmanagebyarea))
                        {
                            wheresql.Append(" and a.card_type in (" + vipmanagebyarea + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranch))
                        {
                            //根据区域、门店管理
                            wheresql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            // 1=2 is always false, so the report comes back empty.
                            wheresql.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipmanagebyarea))
                        {
                            wheresql.Append(" and a.card_type in (" + vipmanagebyarea + ") ");
                        }
                        else if (currentBranchTradeType == "1")  //总部会员管理
                        {
                            // IsVipOnly is read without ContainsKey, so this path needs the key;
                            // the dictionary indexer throws KeyNotFoundException otherwise. A
                            // value of "0" also admits members whose home branch has isviponly
                            // '0'. Otherwise members must belong to a branch headed by
                            // grantBranch, or to the trade_type '1' branch equal to it.
                            if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                            {
                                wheresql.Append(" AND ( bd.isviponly='0' or a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                            }
                            else
                            {
                                wheresql.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                        }
                        else
                        {
                            // A value of "0" keeps only members of branches with isviponly '0'.
                            // Any other value keeps members of isviponly '1' branches that are
                            // also in grantBranch.
                            if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                            {
                                wheresql.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                wheresql.Append(" AND bd.isviponly='1'");
                                wheresql.Append(" AND a.branch_no IN(" + grantBranch + ")");
                            }
                        }

                    }

                }
                // This check limits the sale lines themselves, not the member. It runs for every
                // case except branch "0000" without area login, which also gets no member scoping
                // above.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // The restriction applies when vip_otherbranch_qty is "0" or IsVipOnly is "1".
                    // For example, setting "1" with IsVipOnly "0" leaves sales from every branch
                    // visible.
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<String>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // A header branch sees sales from branches whose branch_header equals
                            // grantBranch, plus the trade_type '1' branch matching it. Other
                            // branches see only sales whose first four characters are in
                            // grantBranch.
                            if (IsBranchHeader(currentBranchNo))
                                wheresql.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            else
                                wheresql.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            wheresql.Append(" AND 1=2");
                        }
                    }
                }
            }

            DataRightType dataRightType;
            String dataRightValue;


            // CheckDataGrant runs even when price data authorization is off, but its outputs are
            // used only when it is on.
            Boolean usePriceDataAuthorization = base.UsePriceDataAuthorization();
            bool isGrant = base.CheckDataGrant(currentOperId, out dataRightType, out dataRightValue);
            // With authorization on, an operator without a grant gets 1=2 and an empty report.
            // With a grant, dataRightType C filters on item brand, A filters on item class, and
            // any other type adds no item clause.
            if (usePriceDataAuthorization)
            {
                if (isGrant)
                {
                    if (dataRightType == DataRightType.C)
                    {

                        String _sqlbrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // dataRightValue goes verbatim into IN(...). With brand_one_level_6bit "1"
                        // the whole item_brand must match. Otherwise the first two or first one
                        // characters are compared, so a granted '03' matches brand 0312.
                        if (_sqlbrand == "1")
                        {
                            wheresql.AppendFormat(" AND (c.item_brand IN({0})) ", dataRightValue);
                        }
                        else
                        {
                            wheresql.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", dataRightValue);
                        }
                    }
                    else if (dataRightType == DataRightType.A)
                    {
                        // The same prefix rule applies to item_clsno: class 0412 passes if '04' or
                        // '0' is in dataRightValue.
                        wheresql.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dataRightValue);
                    }
                }
                else
                {
                    wheresql.Append(" AND 1=2");
                }
            }
            // The collected AND clauses follow WHERE 1=1 and replace the {0} after the FROM list.
            string _where = wheresql.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheresql.ToString()) : "";
            string sql1 = string.Format(sql, _where);
            return sql1;
        }

        /// <summary>
        /// Builds parameters from the same keys GetSqlString tests. The time argument, when
        /// supplied, caps an end date that falls on or after today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraCollection = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A beginDate that converts to null falls back to the early fixed date, which
                // leaves the lower bound effectively open.
                DateTime? twelveDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime start = new DateTime(1900, 1, 1, 0, 0, 0);
                if (twelveDate != null)
                {
                    start = twelveDate.Value;
                }
                paraCollection.Add(new SqlParameter("@beginDate", start));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // An endDate that converts to null keeps the far-future default. An end date
                // before today is pushed to 23:59:59 of that day, so the whole day is included; an
                // end date today or later is replaced by time when time is given.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                paraCollection.Add(new SqlParameter("@endDate", end));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes each LIKE a prefix match, so branch_no 01 matches 0101 and
                // 0102.
                paraCollection.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paraCollection.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paraCollection.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paraCollection.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paraCollection.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                paraCollection.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            // @sale_id is always added, as an empty string when the key is absent or its entry is
            // null, so the sale_flag clause in GetSqlString always has a value to bind.
            string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
            paraCollection.Add(new SqlParameter("@sale_id", saleId));
            return paraCollection;
        }

    }

}
