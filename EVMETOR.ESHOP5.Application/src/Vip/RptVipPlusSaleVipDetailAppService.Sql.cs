/*
 * Builds the SQL text and parameters for a detail report of VIP card sales: for each card and each
 * receipt (flow_no), it sums sale money and quantity from t_rm_saleflow, joined with VIP, item and
 * branch data. GetSqlString writes a query with two placeholders. {0} takes row filters applied
 * before grouping, and {1} takes filters on the grouped money totals. GetParams reads the same
 * condition keys with the same emptiness tests and supplies the @ values those filters name. Both
 * methods have to change together: a filter added to one without the other leaves a parameter
 * unset or unused. RptVipPlusSaleVipDetailDTO has properties named after the query's column
 * aliases.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipPlusSaleVipDetailAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptVipPlusSaleVipDetailDTO>
    {

        /// <summary>
        /// Sets _sysVipSet, which GetSqlString uses to get area-based card type restrictions for
        /// non-"1001" operators.
        /// </summary>
        public RptVipPlusSaleVipDetailAppService()
            : base()
        {
            _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }
        /// <summary>
        /// Returns the finished SELECT text. Filters are gathered in two builders and then
        /// formatted into the template, so the result depends on the conditions dictionary, the
        /// caller's operator, branch, trade type and area login, and on several system settings
        /// read along the way.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //销售列表查询语句
            string saleListSql = @"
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
        dbo.fn_getName_Tel_Show('1',mobile) as mobile ,
        oper_name ,
        flow_no,
        branch_name,
        oper_dtdate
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
                    dbo.fn_get_branch_name(c.branch_no) AS branch_name,
                    c.oper_date as oper_dtdate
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
                    c.branch_no,
                    c.oper_date
        ) aa
{1}";
            // sbWhere fills placeholder {0} inside the inner query and sbWhereBy fills {1} after
            // the alias aa.
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbWhereBy = new StringBuilder();
            // This fragment is always added, so sbWhere is never empty and the inner query always
            // gets a WHERE clause.
            sbWhere.Append(" AND a.spec_flag='VPS' ");
            // Every optional filter follows the same test: the key must be present and its trimmed
            // string must be non-empty. GetParams repeats this test so the @name here has a value
            // there.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {                
                sbWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {                
                sbWhere.Append(" AND a.oper_date <= @endDate ");
            }
            // The FROM list uses comma joins, so these three equalities are the only join
            // conditions. Without them the four tables would combine as a cross product.
            sbWhere.Append(" AND c.card_id = a.card_id");
            sbWhere.Append(" AND b.item_no = a.item_no");
            sbWhere.Append(" AND bd.branch_no = c.branch_no");
            // GetParams appends "%" to most LIKE values, so these filters match by prefix. For
            // example, "8801" matches "880123".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {                
                sbWhere.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {                
                sbWhere.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {                
                sbWhere.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {                
                sbWhere.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            // A value of "0" counts as no bound. These bounds go to the outer filter because they
            // compare the net grouped sale_money. With min_money 100, a receipt netting 120 stays
            // and one netting 80 is dropped.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                sbWhereBy.Append(" AND aa.sale_money >=@min_money");
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                sbWhereBy.Append(" AND aa.sale_money <=@max_money");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The subquery correlates on a.branch_no, so the sale's own branch must have a
                // branch_clsno matching the prefix.
                sbWhere.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }


            //加入门店控制{48C24C82-283D-419C-83B9-CA0D55F1451F}
            if (currentOperId != "1001")
            {
                // AllBranchs is inserted as text into the SQL both inside IN(...) lists and after
                // "=", so its exact format decides what those clauses match.
                string AllBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, the only VIP restriction is c.sale_id, and the card type
                // and branch rules below are skipped. The sale-branch block further down can still
                // apply.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbWhere.Append(" and( c.sale_id = @sale_id ) ");

                }
                else
                {
                    // A non-empty result takes priority over the branch rules in both branches
                    // below and is placed as text inside an IN list.
                    string _vipcardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);//区域管理员带出对应的会员卡类型
                    //如果是总部角色：
                    //  总部--所有门店
                    //  非总部--当前门店
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        //最新调整区域属性配置的
                        if (!string.IsNullOrEmpty(_vipcardType))
                        {
                            // Only applies when currentBranchNo is "0000" and isAreaLogin is true.
                            sbWhere.Append(" and c.card_type in (" + _vipcardType + ") ");
                        }
                        else if (!string.IsNullOrEmpty(AllBranchs))
                        {
                            sbWhere.Append(" AND left(c.branch_no,4) IN(" + AllBranchs + ")");
                        }
                        else
                        {
                            // "1=2" makes the query return no rows when neither card types nor
                            // branches are available.
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")//如果是门店角色+门店编号
                    {
                        //最新调整区域属性配置的
                        if (!string.IsNullOrEmpty(_vipcardType))
                        {
                            // For any branch other than "0000", configured card types win over
                            // both trade-type rules.
                            sbWhere.Append(" and c.card_type in (" + _vipcardType + ") ");
                        }
                        //如果是门店用户，判断门店是否总部，是：会员销售及查询你在哪里发卡就从哪里查询
                        else if (currentBranchTradeType == "1")
                        {
                            //不考虑分店的销售
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // The conditions indexer throws KeyNotFoundException if IsVipOnly
                                // is missing, so callers must supply it on this path. With "0",
                                // rows pass if the issuing branch has isviponly '0', or if the
                                // card's branch has branch_header equal to AllBranchs, or has
                                // trade_type '1' and branch_no equal to it.
                                sbWhere.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + AllBranchs + " or (trade_type = '1' and branch_no =" + AllBranchs + ") ) )");//只卖会员卡的门店可以参与查询
                            }
                            else
                            {
                                // With any IsVipOnly other than "0", only the branch_header and
                                // trade_type test remains.
                                sbWhere.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + AllBranchs + " or (trade_type = '1' and branch_no =" + AllBranchs + ") )");
                            }
                        }
                        //如果是门店用户，判断门店是否总部，否：会员销售及查询只能在当前门店查询
                        else
                        {
                            //不考虑分店的销售
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // bd is joined on the card's issuing branch, so this checks that
                                // branch's isviponly flag.
                                sbWhere.Append(" AND bd.isviponly='0'");//只卖会员卡的门店可以参与查询
                            }
                            else
                            {
                                // Both fragments must hold: the issuing branch is flagged '1' and
                                // is in AllBranchs.
                                sbWhere.Append(" AND bd.isviponly='1'");
                                sbWhere.Append(" AND c.branch_no IN("+ AllBranchs + ")");
                            }
                        }
                    }
                }
                //VIP发卡门店的会员消费是否可以跨门店查询
                //若为否则以发卡门店为主(销售门店包含会员发卡门店)，若为跨门店则以销售门店为主(销售门店 会员发卡门店都可以)
                if ((currentBranchNo != "0000" || currentBranchNo == "0000" && isAreaLogin != false) && (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1"))
                {
                    //总部角色，判断的销售门店，包括下属门店
                    if (!string.IsNullOrEmpty(AllBranchs))
                    {
                        //是下属总部则，下属门店的数据不查询
                        if(IsBranchHeader(currentBranchNo))
                        {
                            // This block runs for non-"0000" branches or "0000" with area login,
                            // and only when vip_otherbranch_qty reads "0" or IsVipOnly is "1". It
                            // then also limits the sale branch by the first four characters of
                            // a.branch_no, so "ABCD12" is compared as "ABCD". These conditions are
                            // ANDed with the issuing-branch rules above.
                            sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + AllBranchs + " or (trade_type = '1' and branch_no =" + AllBranchs + ") )");
                        }
                        else
                        {
                            // When IsBranchHeader is false, the granted list is used directly.
                            sbWhere.Append(" AND left(a.branch_no,4) IN(" + AllBranchs + ")");
                        }
                    }
                    else
                    {
                        // No granted branches means no rows.
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }

            //3.以下查询条件需要连接商品表
            DataRightType dataRightFormat = default(DataRightType);
            // Filled by CheckDataGrant's out parameter. It is placed as text into the IN lists
            // below.
            string dataRightValues = null;
            // When data authorization is off, no item-based rights filter is added at all.
            var isUserDataAuth = UsePriceDataAuthorization();//数据权限
                                                             //判断权限条件是否添加
            var alreadyAddDataAuthCondition = CheckDataGrant(currentOperId, out dataRightFormat, out dataRightValues);
            // With authorization on, either a brand or class filter is added or, when
            // CheckDataGrant returns false, every row is excluded. A format other than TagBrand or
            // Tag6 adds nothing.
            if (isUserDataAuth)
            {
                if (alreadyAddDataAuthCondition)
                {
                    if (dataRightFormat == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.TagBrand)
                    {

                        // The same brand_one_level_6bit setting also decides how GetParams builds
                        // @item_brand.
                        string strParam_brand_sys = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (strParam_brand_sys == "1")
                        {
                            // With the setting "1", brands must match a granted value exactly.
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightValues);
                        }
                        //数据权限设置为品牌时，品牌要关联到前2位、前1位搜索
                        else
                        {
                            // Otherwise a brand passes if its first two or first one characters
                            // are granted. For example, "AB3" passes when 'AB' or 'A' is in the
                            // list. {0} appears twice, and AppendFormat fills both with the same
                            // values.
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightValues);
                        }
                    }
                    else if (dataRightFormat == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Tag6)
                    {

                        // Class codes are matched the same way, by their first two or first one
                        // characters.
                        sbWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightValues);

                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }
            // "WHERE 1=1" lets every fragment start with AND. sbWhere is never empty, but
            // sbWhereBy can be, and then {1} becomes "" and the query ends at aa.
            string strConWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string strConByWhere = sbWhereBy.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhereBy.ToString()) : "";
            // Only the template is a format string, so braces inside fragments pass through. Any
            // literal brace added to saleListSql would need doubling.
            string sql = string.Format(saleListSql, strConWhere, strConByWhere);
            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used if the date converts to null. The SQL still receives an @beginDate value
                // because the string test already passed.
                var beginAt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginAt = beginDate.Value;
                }

                // Only added when GetSqlString also wrote the @beginDate comparison.
                result.Add(new SqlParameter("@beginDate", beginAt));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A null conversion leaves the far-future default below in place.
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                //如果选择的截止日期为今天
                //则比对时间为当前时间
                //如果选择的截止日期不是今天
                //则比对时间为截止日期的23:59:59
                var endAt = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate.HasValue)
                {
                    // An end date of today or later uses time, if given. An earlier date, or no
                    // time, becomes that date plus 23:59:59, so a midnight value covers its whole
                    // day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endAt = time.Value;
                    }
                    else
                    {
                        endAt = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                // Pairs with the "a.oper_date <= @endDate" fragment.
                result.Add(new SqlParameter("@endDate", endAt));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns LIKE into a prefix match on the trimmed value.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // isPart is true unless brand_one_level_6bit is "1". GetExactOrPartParam chooses
                // the value from it.
                string strVal = conditions["item_brand"].ToObject<string>().Trim();
                bool isPart = !"1".Equals(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"));
                result.Add(new SqlParameter("@item_brand", GetExactOrPartParam(strVal, isPart)));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim() + "%"))
            {
                // No "%" is appended here, so c.card_type LIKE @card_type matches the whole value
                // unless the caller's text holds wildcards itself.
                result.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // This uses the same "0"-means-unset test as GetSqlString, so the parameter exists
                // exactly when the outer bound does.
                result.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                // The value is converted straight to decimal, not through the trimmed string.
                result.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Added whenever sale_flag is true. GetSqlString only uses @sale_id for operators
            // other than "1001", where an extra unused parameter just goes unused.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing key or a null token gives "", so the c.sale_id comparison still has a
                // value.
                result.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
           
            // The list holds only the parameters whose conditions were set, in no order that
            // matters to name binding.
            return result;
        }

    }

    /// <summary>
    /// One row of the report, with property names matching the query's column aliases. Several
    /// selected columns, such as birthday, vip_add and mobile, have no property in this class.
    /// </summary>
    public class RptVipPlusSaleVipDetailDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 小票号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 销售日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty
        {
            // This is a net value: 'B' rows subtract, so it can be negative.
            get;
            set;
        }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money
        {
            // This is a net value: 'B' rows subtract and 'C' rows add nothing.
            get;
            set;
        }
        /// <summary>
        /// 卡种
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 会员号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 销售门店
        /// </summary>
        public string branch_name { get; set; } 

        /// <summary>
        /// Holds c.oper_date from t_rm_vip_info, aliased oper_dtdate, not the sale's oper_date. It
        /// has no JsonConverter attribute, unlike oper_date.
        /// </summary>
        public DateTime? oper_dtdate
        {
            get;
            set;
        }


    }
}
