/*
 * Builds the SQL text and parameters for a detail report of member-card sales lines, one row per
 * sale-flow line with item, branch, operator and member columns. GetSqlString adds optional
 * filters and permission limits to a WHERE clause, then inserts it into a fixed SELECT. GetParams
 * builds the SqlParameters for the same condition keys. A filter's fragment and its parameter are
 * each added only when that key is present and not blank, so the two methods must test keys in the
 * same way. The grid column class only carries an optional grid flag into its base.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员销售统计
    /// </summary>
    public partial class RptVipPlusSaleItemDetailAppService : BaseReportAppService<RptVipPlusSaleItemDetailDTO>
    {

        /// <summary>
        /// 获取sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The WHERE clause built below fills {0}. avg_amt uses the same sell_way signs as the
            // sale_money and sale_qnty columns further down. For example, sale_money
            // 100, cost_price 60 and sale_qnty 1 give avg_amt 40. sell_way 'B' returns 'B' rows
            // with negative quantity and money. For 'C' rows the money is 0. DISTINCT merges rows
            // that agree in every selected column.
            string result = @"
SELECT DISTINCT
        a.cost_price as cost_amt,
        (( CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END )-(a.cost_price*( CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END )))  as avg_amt, 
        a.flow_id ,
        a.flow_no ,
        LEFT(a.branch_no, 4) AS branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        a.item_no ,
        b.item_name ,
        a.source_price ,
        a.sale_price ,
        ( CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END ) AS sale_qnty ,
        ( CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END ) AS sale_money ,
        a.sell_way ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        a.sale_man ,
        a.oper_date ,
        a.shift_no ,
        b.item_clsno ,
        dbo.fn_get_cls_name(b.item_clsno) AS item_clsname ,
        b.item_brand ,
        dbo.fn_get_brand_name(b.item_brand) AS item_brandname ,
        a.card_no ,
        dbo.fn_getName_Tel_Show('0',d.vip_name) as vip_name ,
        d.birthday ,
        d.vip_add ,
        dbo.fn_getName_Tel_Show('1',d.vip_tel) as vip_tel ,
        dbo.fn_getName_Tel_Show('1',d.mobile ) as mobile,
        dbo.fn_get_oper_name(d.oper_id) AS oper_name1 ,
        a.item_barcode ,
        color.color_name,size.size_name,
        CONVERT(VARCHAR(10), a.produce_date, 121) AS produce_date ,
        CONVERT(VARCHAR(10), a.valid_date, 121) AS valid_date ,
        d.oper_date as oper_dtdate,
        dbo.fn_get_branch_name(d.branch_no) AS card_issuer_branch_name,
        isnull(e.sale_name,'') sale_name
FROM    t_rm_saleflow a 
        join t_bd_item_info b on  b.item_no = a.item_no
        join t_bd_item_barcode i on a.item_barcode=i.item_barcode
        left join t_bd_color_code color on color.color_id = i.color_id
        left join t_bd_size_code size on size.size_id = i.size_id
        join t_rm_vip_info d  on a.card_id = d.card_id
		join t_bd_branch_info as bd on bd.branch_no = d.branch_no
        left join t_rm_saleman e on e.sale_id=d.sale_id
{0}";

            // Every fragment appended here starts with a space and AND, so each can follow the
            // "WHERE 1=1" prefix built at the end in any order.
            StringBuilder conditionSql = new StringBuilder();
            StringBuilder vipConditionSql = new StringBuilder();

            // 发生额
            conditionSql.Append(" AND a.spec_flag='VPS' ");

            // A missing, empty or whitespace-only date skips the filter. GetParams makes the same
            // test before it supplies @beginDate or @endDate, so the two tests must stay
            // identical.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.oper_date <= @endDate ");
            }

            // These filters use LIKE, and GetParams adds a trailing "%" to each value, so they
            // match by prefix: card_id "88" matches "8801" and "88".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND d.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND d.card_type LIKE @card_type");
            }

            // This compares the full sale branch number, while the selected branch_no column shows
            // only its first four characters.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND d.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND d.mobile LIKE @mobile");
            }
            // The correlated subquery keeps only sale lines whose own branch has a class number
            // starting with the given prefix.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }
            // Everything in this block limits rows to the operator's scope. Operator "1001" skips
            // the whole block but still goes through the price authorization checks below.
            if (currentOperId != "1001")
            {
                // The returned text goes straight into the SQL below, inside IN(...) lists and
                // after "=". An empty value sends several of the paths below to "1=2".
                var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                //是否员工登录
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag set, the only scope rule on members is that their sale_id
                    // equals @sale_id. The card type and issuing branch rules in the else branch
                    // are skipped, but the sale branch rule further down still applies.
                    conditionSql.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // When this returns card types, the card type rule comes before any branch
                    // rule in both branches below. The text is inserted into IN(...) unchanged.
                    var cardTypes = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    //总公司登录，区域人员登录
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            conditionSql.Append($" and d.card_type in ({cardTypes}) ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranch))
                        {
                            conditionSql.Append($" AND left(d.branch_no,4) IN({grantBranch})");
                        }
                        else
                        {
                            // 1=2 is never true, so the report returns no rows when neither card
                            // types nor granted branches are available.
                            conditionSql.Append(" AND 1=2");
                        }
                    }
                    //门店登录
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            conditionSql.Append($" and d.card_type in ({cardTypes}) ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // The "IsVipOnly" key is read without a ContainsKey check, so callers
                            // reaching this path must supply it. With "0", members whose issuing
                            // branch has isviponly '0' are kept as well as members issued under
                            // the granted header.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // Keeps members issued at a branch whose branch_header equals
                                // grantBranch, or at grantBranch itself when its trade_type is
                                // '1'.
                                conditionSql.Append($" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {grantBranch} or (trade_type = '1' and branch_no ={grantBranch}) ) )");
                            }
                            else
                            {
                                conditionSql.Append($" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {grantBranch} or (trade_type = '1' and branch_no ={grantBranch}) )");
                            }
                        }
                        else
                        {
                            // For other trade types, "0" keeps only members from branches with
                            // isviponly '0'. Any other value keeps members from branches with
                            // isviponly '1' that are also issued at the granted branches.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                conditionSql.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                conditionSql.Append(" AND bd.isviponly='1'");

                                conditionSql.Append($" AND d.branch_no IN({ grantBranch})");
                            }
                        }
                    }
                }

                // This second rule limits the sale branch, not the member's branch. It applies to
                // every login except branch "0000" with isAreaLogin false.
                if (currentBranchNo != "0000"
                    || (currentBranchNo == "0000"
                    && isAreaLogin != false)
                    )
                {
                    // The sale branch is limited when vip_otherbranch_qty is "0", which is also
                    // its default, or when IsVipOnly is "1". IsVipOnly is read only when the
                    // setting is not "0".
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // A header branch sees sales at every branch under it and at itself.
                            // Other branches see only the granted list. Both compare the first
                            // four characters of a.branch_no.
                            if (this.IsBranchHeader(currentBranchNo))
                            {
                                conditionSql.Append($" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {grantBranch} or (trade_type = '1' and branch_no ={grantBranch}) )");
                            }
                            else
                            {
                                conditionSql.Append($" AND left(a.branch_no,4) IN({grantBranch})");
                            }
                        }
                        else
                        {
                            // With no granted branch, the always-false condition hides every row.
                            conditionSql.Append(" AND 1=2");
                        }
                    }
                }
            }

            //商品关联价格授权
            bool isAuth = false;
            DataRightType dataGrantType;
            string dataRightCodes;
            // Both checks run for every operator. The out values from CheckDataGrant are used only
            // when price authorization is on and the operator is authorized.
            bool priceAuthOpen = this.UsePriceDataAuthorization();//开启了价格权限
            isAuth = this.CheckDataGrant(currentOperId, out dataGrantType, out dataRightCodes);//员工被授权的权限
            if (priceAuthOpen)
            {
                if (isAuth)
                {
                    if (dataGrantType == DataRightType.ItemBrand)
                    {
                        // When this setting is "1", brands must equal a granted code exactly.
                        // Otherwise a brand matches if its first two or first one characters equal
                        // a granted code, so a granted code "12" keeps brand "1203".
                        string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                        if (brand_one_level_6bit == "1")
                        {
                            // dataRightCodes is inserted into IN(...) as raw text, so it must
                            // already be a valid SQL value list.
                            conditionSql.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightCodes);
                        }
                        else
                        {
                            conditionSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightCodes);
                        }
                    }
                    else if (dataGrantType == DataRightType.ItemCls)
                    {
                        // Categories use the same prefix test: a granted code "3" keeps every
                        // category whose first character is "3".
                        conditionSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightCodes);
                    }
                }
                else
                {
                    //如果有权限设置，但是该员工未被授权，则看不到任何数据
                    conditionSql.Append(" AND 1=2");
                }
            }

            // conditionSql always holds at least the spec_flag fragment, so the WHERE clause is
            // always present. "1=1" lets the first fragment begin with AND.
            string condition = conditionSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", conditionSql.ToString()) : "";
            string vipCondition = vipConditionSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", vipConditionSql.ToString()) : "";

            // The template has only the {0} placeholder, so the condition text fills it and the
            // second argument does not appear in the result.
            string sql = string.Format(result, condition, vipCondition);

            return sql;
        }

        /// <summary>
        /// 根据查询条件对象获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each filter parameter is added under the same test as its fragment in GetSqlString,
            // so each @name in the SQL gets a value.
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token gives no value, the lower bound falls back to the year 1900 and
                // does not exclude older rows.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDateValue = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginDateValue = beginDate.Value;
                }
                paramList.Add(new SqlParameter("@beginDate", beginDateValue));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // The upper bound likewise falls back to a far-future value when the token gives
                // none.
                var endDateValue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //所选择日期为当前日期，将接口传递过来的操作时间赋值给结束时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateValue = (DateTime)time;
                    }
                    else
                    {
                        endDateValue = endDate.Value.AddHours(23.00).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", endDateValue));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing "%" so that the LIKE in the SQL matches codes
                // that begin with it.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var itemBrand = conditions["item_brand"].ToObject<string>().Trim();
                // The second argument is true unless brand_one_level_6bit is "1". GetSqlString
                // reads the same setting to choose between exact and prefix brand matching.
                bool isOneLevelBrand = "1".Equals(this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"));
                paramList.Add(new SqlParameter("@item_brand", this.GetExactOrPartParam(itemBrand, !isOneLevelBrand)));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id falls back to an empty string when the key is missing or its token is
                // null. The parameter is keyed on sale_flag, the same flag that adds "@sale_id" to
                // the SQL.
                paramList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? (conditions["sale_id"]?.ToString() ?? "") : ""));
            }

            return paramList;
        }

    }

    public partial class RptVipPlusSaleItemDetailGridColumnCtrl : BaseGridColumnCtrl
    {

        /// <summary>
        /// The parameterless constructor leaves gridFlag at whatever the base class sets.
        /// </summary>
        public RptVipPlusSaleItemDetailGridColumnCtrl() : base() { }

        /// <summary>
        /// Stores the given flag in the base class's gridFlag field after the base constructor has
        /// run.
        /// </summary>
        public RptVipPlusSaleItemDetailGridColumnCtrl(String gridFlag) : base()
        {
            this.gridFlag = gridFlag;
        }
    }
}
