/*
 * Builds a report of VIP card sales. It returns one row per card per sale flow, with summed sale
 * money and quantity, the card holder's details, and names and phones passed through a masking
 * function. GetSqlString collects inner filters on the joined sale-flow, VIP, item and branch
 * tables in one builder and filters on the summed money in another. It then formats both into the
 * two WHERE slots of a fixed query. GetParams binds values for the placeholders using the same
 * condition keys and checks, so the two methods must change together. GetDefaultSort orders by
 * that summed money.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipSaleQueryVipDetailAppService : BaseReportAppService<RptVipSaleQueryVipDetailDTO>
    {

        /// <summary>
        /// Apart from the @-named placeholders bound by GetParams, the grant lists and data grants
        /// below are pasted into the SQL as text with AppendFormat. Their strings must already be
        /// valid SQL value lists.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region sql sentence

            // The inner query joins four tables with comma syntax, so its join conditions live in
            // {0}. Grouping by card plus flow_no and oper_date gives one row per card per flow. In
            // money, sell_way 'C' counts as zero and 'B' is negated; in quantity only 'B' is
            // negated. Example: one flow with A 100/qty 2, B 30/qty 1 and C 50/qty 1 gives
            // sale_money 70 and sale_qty 2. The outer query masks vip_name with mode '0' and
            // phones with mode '1'. {1} filters the grouped rows.
            string sql = @"
 SELECT card_type ,
        type_name ,
        oper_date,
        sale_money ,
        sale_qty ,
        card_id ,
        card_no ,
        dbo.fn_getName_Tel_Show('0',vip_name) as vip_name ,
        birthday ,
        vip_add ,
        dbo.fn_getName_Tel_Show('1',vip_tel) as vip_tel ,
        dbo.fn_getName_Tel_Show('1',mobile ) as mobile,
        oper_name ,
        flow_no,
        branch_name
 FROM   ( SELECT    c.card_type ,
                    type_name = dbo.fn_get_card_type_name(c.card_type) ,
                    a.flow_no ,
                    a.oper_date,
                    sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) ,
                    sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.birthday ,
                    c.vip_add ,
                    c.vip_tel ,
                    c.mobile ,
                    dbo.fn_get_oper_name(c.oper_id) AS oper_name,
                    dbo.fn_get_branch_name(c.branch_no) AS branch_name
          FROM      t_rm_saleflow a ,
                    t_rm_vip_info c ,
                    t_bd_item_info b,
					t_bd_branch_info as bd 
                    {0}
          GROUP BY  c.card_type ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.birthday ,
                    c.vip_add ,
                    c.vip_tel ,
                    c.mobile ,
                    c.oper_id ,
                    a.flow_no,
                    a.oper_date,
                    c.branch_no
        ) aa
{1}";

            #endregion

            #region sub sql sentence

            // strWhere1 becomes the inner WHERE ({0}) on raw flow rows and strWhere2 the outer
            // WHERE ({1}) on the grouped derived table aa.
            StringBuilder strWhere1 = new StringBuilder();
            StringBuilder strWhere2 = new StringBuilder();

            //日期判断
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Date limits apply to individual flow rows before grouping, so a flow is summed
                // only over its rows inside the range.
                strWhere1.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND a.oper_date <= @endDate ");
            }

            // These join conditions are appended unconditionally, so strWhere1 is never empty.
            // Without them the comma join would pair every row of each table with every row of the
            // others.
            strWhere1.Append(" AND c.card_id = a.card_id");
            strWhere1.Append(" AND b.item_no = a.item_no");
            strWhere1.Append(" AND bd.branch_no = c.branch_no");

            // Each optional filter is added only when its key is present and its trimmed value is
            // non-empty. GetParams appends "%" to most of these values, turning the LIKE into a
            // prefix match.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND c.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND c.branch_no LIKE @vipbranch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            // A value of "0" counts as unset, so a limit of exactly zero cannot be applied. These
            // limits go into strWhere2 because they compare the summed sale_money, which exists
            // only after grouping.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                strWhere2.Append(" AND aa.sale_money >=@min_money");
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                strWhere2.Append(" AND aa.sale_money <=@max_money");
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND c.mobile LIKE @mobile");
            }


            //权限操作员和超级管理员的处理
            if (currentOperId != "1001")//非设置的权限操作员
            {
                // This is the branch taken for every operator other than "1001". The grant list is
                // fetched once here and reused both by the VIP visibility rules and by the
                // cross-store sale limit further down.
                string _grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, only customers whose sale_id equals @sale_id are shown.
                // The area and branch visibility rules in the else branch are then skipped
                // entirely.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    //仅显示导购普通客户
                    strWhere1.Append(" and( c.sale_id = @sale_id ) ");

                }
                else
                {
                    //按区域管理
                    string _grantdbIds = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    //总部门店登录权限范围
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        // Head office ("0000") with area login: card-type grants win first, then
                        // grants on the first four characters of the VIP's branch_no. With
                        // neither, "1=2" makes the report empty. Head office without area login
                        // gets no visibility clause here.
                        if (!string.IsNullOrEmpty(_grantdbIds))
                        {
                            strWhere1.AppendFormat(" and c.card_type in ({0}) ", _grantdbIds);
                        }
                        else if (!string.IsNullOrEmpty(_grantBranch))
                        {
                            strWhere1.AppendFormat(" AND left(c.branch_no,4) IN({0})", _grantBranch);
                        }
                        else
                        {
                            strWhere1.Append(" AND 1=2");
                        }
                    }
                    //基层门店登录
                    else if (currentBranchNo != "0000")
                    {
                        // Store login: card-type grants again win first. For trade type "1", VIPs
                        // must belong to branches under the grant's header, or to the grant branch
                        // itself with trade type 1. IsVipOnly "0" also admits VIPs of branches
                        // flagged isviponly '0'. IsVipOnly is read without a ContainsKey check, so
                        // the key must be present on this path.
                        if (!string.IsNullOrEmpty(_grantdbIds))
                        {
                            strWhere1.AppendFormat(" and c.card_type in ({0}) ", _grantdbIds);
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                strWhere1.AppendFormat(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) ) )", _grantBranch);
                            }
                            else {
                                strWhere1.AppendFormat(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", _grantBranch);
                            }
                        }
                        else
                        {
                            // For other trade types, IsVipOnly "0" shows VIPs of any non-VIP-only
                            // branch with no branch list. Any other value limits results to
                            // VIP-only branches in the grant list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//新消费记录,业务员消费记录,机构会员卡
                            {
                                strWhere1.AppendFormat(" AND bd.isviponly='0'");
                            }
                            else//机构会员卡消费记录
                            {
                                strWhere1.AppendFormat(" AND bd.isviponly='1'");
                                strWhere1.AppendFormat(" AND c.branch_no IN({0})", _grantBranch);
                            }
                        }

                    }
                }

                //增加消费记录按门店跨店统计限制。
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // This limits where the sale happened (a.branch_no), separately from the VIP's
                    // home branch above. It applies for store logins and area-login head office,
                    // even when sale_flag is set. The setting read here defaults to "0" when
                    // unset, which turns the limit on, and IsVipOnly "1" forces it too. A header
                    // store sees sales in every branch under that header. Other stores match the
                    // first four characters of the sale branch against the grants. An empty grant
                    // list yields no rows.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(_grantBranch))
                        {
                            //先判断是否是门头，是的话只查询这个门头下的门店
                            if (IsBranchHeader(currentBranchNo))
                            {
                                strWhere1.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", _grantBranch);
                            }
                            else
                            {
                                strWhere1.AppendFormat(" AND left(a.branch_no,4) IN({0})", _grantBranch);
                            }
                        }
                        else
                        {
                            strWhere1.Append(" AND 1=2");
                        }
                    }
                }
            }

            // Data rights apply to every operator, including "1001". With the price-data
            // authorization switch on, an operator without a grant sees nothing.
            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType dataRightType = new EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType();
            string dataGrant = null;
            bool hasUsePriceDataAuthorization = UsePriceDataAuthorization();
            bool isDataGrant = CheckDataGrant(currentOperId, out dataRightType, out dataGrant);
            //数据权限
            if (hasUsePriceDataAuthorization)
            {
                if (isDataGrant)
                {
                    // Brand grants match the full brand code when brand_one_level_6bit is "1".
                    // Otherwise they match the first one or two characters.
                    if (dataRightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Brand)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            strWhere1.AppendFormat(" AND (b.item_brand IN({0})) ", dataGrant);
                        }
                        else
                        {
                            strWhere1.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataGrant);
                        }
                    }
                    else if (dataRightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ItemClass)
                    {
                        // Example: item_clsno "0312" passes a grant of '03' through left(…,2) and
                        // a grant of '0' through left(…,1).
                        strWhere1.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataGrant);
                    }
                }
                else
                {
                    strWhere1.Append(" AND 1=2");
                }
            }
            // Because strWhere1 always holds the join conditions, whereSql is never empty.
            // whereSql2 stays empty unless a money limit was given, leaving {1} blank. The "1=1"
            // lets every fragment start with AND.
            string whereSql = strWhere1.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere1.ToString()) : "";
            string whereSql2 = strWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere2.ToString()) : "";
            string resSql = string.Format(sql, whereSql, whereSql2);

            #endregion

            return resSql;
        }

        /// <summary>
        /// Builds the values for the placeholders GetSqlString may emit, repeating its per-key
        /// presence and emptiness checks. time is an optional cutoff used when the end date is
        /// today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> res = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank beginDate that converts to a null DateTime falls back to a far-past
                // default, so @beginDate is still bound.
                DateTime? tempStart = conditions["beginDate"].ToObject<DateTime?>();
                DateTime start = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempStart.HasValue)
                {
                    start = tempStart.Value;
                }

                res.Add(new SqlParameter("@beginDate", start));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempEnd = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                // An end date of today or later is replaced by time when one is supplied.
                // Otherwise it moves to 23:59:59 of that day, so sales during the last second's
                // fraction are excluded. A null conversion keeps the far-future default.
                if (tempEnd.HasValue)
                    if (DateTime.Compare(tempEnd.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        end = time.Value;
                    else
                        end = tempEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                res.Add(new SqlParameter("@endDate", end));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes the matching LIKE a prefix match. Any "%" or "_" inside
                // the value still acts as a wildcard.
                res.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            // card_type is bound without "%", so its LIKE matches the value exactly unless it
            // contains wildcards. The emptiness test here checks the value with "%" appended, so
            // it passes whenever the key exists, even when the trimmed value is blank.
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim() + "%"))
            {
                res.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }

            // This uses the same "0"-means-unset rule as GetSqlString. The value is converted to
            // decimal, so a non-numeric string throws here.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                res.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                res.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }

            // An absent sale_id key or a null entry binds an empty string. The parameter is added
            // whenever sale_flag is true, though GetSqlString references it only for operators
            // other than "1001".
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                res.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }

            return res;
        }

        protected override string GetDefaultSort()
        {
            // Sorts by the summed sale_money of the outer query, largest first.
            return "sale_money desc"; ;
        }
    }

    public partial class RptVipSaleQueryVipDetailDTO : ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// oper_date is serialized through EvmetorDateTimeConverter rather than Newtonsoft's
        /// default date handling.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

    }
}
