/*
 * Builds the SQL text and parameter list for a report of individual member sale lines, joining
 * each sale flow row to its item, member card, the card's issuing branch, the member's salesman
 * and barcode data. GetSqlString turns the request conditions, the operator's branch and member
 * permissions and any brand or class data grant into AND fragments, then formats them into the
 * fixed query. GetParams supplies values for the @names those fragments use. Both methods test
 * each filter key the same way: the key is present and its value is not blank after trimming. That
 * shared test keeps placeholders and parameters paired, so changing one test without the other
 * leaves an @name with no value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipSaleQueryItemDetailAppService : BaseReportAppService<RptVipSaleQueryItemDetailDTO>
    {
        //会员系统参数服务接口

        IVipSettingService _sysVipSet;

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inner joins keep only sale lines whose item, member card and the member's issuing
            // branch all exist, so sales without a member card never appear. The salesman and
            // barcode joins are left joins, so a missing match gives an empty sale_name and null
            // color and size. Return lines (sell_way 'B') show negative quantity and money, and
            // 'C' lines show zero money. branch_no is cut to its first four characters, so
            // "010203" shows as "0102".
            string sql = @"
SELECT DISTINCT
        a.flow_id ,
        a.flow_no ,
        LEFT(a.branch_no, 4) AS branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        a.item_no ,
        b.item_name,b.item_picture,
		a.item_barcode,
		f.color_id,
		f.size_id,
		(select color_name from t_bd_color_code c where c.color_id=f.color_id )as color_name, 
        (select size_name from t_bd_size_code s where s.size_id=f.size_id )as size_name, 
		b.year_no,
		b.season_no,
		(select season_name from t_bd_season_code se where se.season_id = b.season_no ) as season_name,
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
        dbo.fn_getName_Tel_Show('0',d.vip_name ) as vip_name,
        d.birthday ,
        d.vip_add ,
        dbo.fn_getName_Tel_Show('1',d.vip_tel ) as vip_tel,
        dbo.fn_getName_Tel_Show('1',d.mobile ) as mobile,
        dbo.fn_get_oper_name(d.oper_id) AS oper_name1 ,
        --a.item_barcode ,
        CONVERT(VARCHAR(10), a.produce_date, 121) AS produce_date ,
        CONVERT(VARCHAR(10), a.valid_date, 121) AS valid_date ,
        dbo.fn_get_branch_name(d.branch_no) AS card_issuer_branch_name,
        isnull(e.sale_name,'') sale_name
FROM    t_rm_saleflow a 
        join t_bd_item_info b on  b.item_no = a.item_no
        join t_rm_vip_info d  on a.card_id = d.card_id
		join t_bd_branch_info as bd on bd.branch_no = d.branch_no
        left join t_rm_saleman e on e.sale_id=d.sale_id 
        left join dbo.t_bd_item_barcode f ON a.item_barcode = f.item_barcode
{0}";
            // Holds the AND fragments; each one starts with " AND" so it can follow "WHERE 1=1"
            // directly.
            StringBuilder where = new StringBuilder();
            StringBuilder whereByInStall = new StringBuilder();


            //添加查询条件

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date <= @endDate ");
            }
            // Each LIKE filter gets a value that GetParams ends with "%", which makes it a prefix
            // match: card_id "88" matches "8801" but not "1880".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.card_type LIKE @card_type");
            }
            // Compares against the full sale branch code, while the output column shows only its
            // first four characters.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.branch_no LIKE @branch_no");
            }
            // Filters on the member's issuing branch, not on the branch where the sale happened.
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.branch_no LIKE @vipbranch_no");
            }

            // Item, class and brand filters are prefix matches on the item master columns, not on
            // the sale line.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_id LIKE @oper_id");
            }


            // Filters on the salesman recorded on the sale line; the sale_name output column comes
            // instead from the member's own salesman.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            // Compares the raw d.mobile column, not the value shown after fn_getName_Tel_Show.
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                where.Append(" AND d.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                where.Append(" AND  (a.item_barcode like @item_barcode)");
            }
            // color_id, size_id and season_id use "=", so GetParams adds no "%" for them; year_no
            // stays a prefix match.
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND  (f.color_id = @color_id)");
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND  (f.size_id = @size_id)");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND  (b.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND  (b.season_no = @season_id)");
            }
            #region 权限设置
            // Every operator except id "1001" gets member-scope and sale-branch limits below.
            if (currentOperId != "1001")
            {
                // The returned text is placed as-is inside IN(...) lists and after "="
                // comparisons, so it must already be in SQL literal form. In the paths that test
                // it, an empty result leads to " AND 1=2".
                string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                //操作员级权限
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    where.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    //本部门会员权限判断
                    string vipType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For an area login at branch "0000", members are limited by card type when
                    // the area setting returns a list. Otherwise they are limited by the first
                    // four characters of the issuing branch against the granted branches, and
                    // failing that no rows match. Branch "0000" without area login adds no
                    // member-scope fragment here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(vipType))
                        {
                            where.Append(" and d.card_type in (" + vipType + ") ");
                        }
                        else if (!string.IsNullOrEmpty(branchNo))
                        {
                            where.Append(" AND left(d.branch_no,4) IN(" + branchNo + ")");
                        }
                        else
                        {
                            where.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // A non-empty card-type list takes precedence over the branch rules. With
                        // trade type "1", members must come from branches headed by branchNo, or
                        // from branchNo itself when its trade type is "1". An IsVipOnly value of
                        // "0" also admits members whose issuing branch has isviponly '0'. These
                        // paths read conditions["IsVipOnly"] without a ContainsKey check, so the
                        // request must carry that key.
                        if (!string.IsNullOrEmpty(vipType))
                        {
                            where.Append(" and d.card_type in (" + vipType + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            //所有部门 并且 本部门共享
                            if ((conditions["IsVipOnly"].ToObject<string>()).Trim() == "0")
                            {
                                where.Append(" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") ) )");
                            }
                            else
                            {
                                where.Append(" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                            }
                        }
                        else
                        {
                            // For other trade types, IsVipOnly "0" keeps members issued by
                            // branches with isviponly '0'. Any other value requires isviponly '1'
                            // and an issuing branch in the granted list.
                            if ((conditions["IsVipOnly"].ToObject<string>()).Trim() == "0")
                            {
                                where.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                where.Append(" AND bd.isviponly='1'");
                                where.Append(" AND d.branch_no IN(" + branchNo + ")");
                            }
                        }
                    }
                }

                // The sale-branch limit applies to every login except branch "0000" without area
                // login. It is added when system value vip_otherbranch_qty is "0", which is also
                // the default when unset, or when IsVipOnly is "1".
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    //跨门店消费权限，或只查本门店会员
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", defVal: "0") == "0" || (conditions["IsVipOnly"].ToObject<string>()).Trim() == "1")
                    {
                        // With an empty grant list no sale branch is allowed, so the fragment
                        // becomes " AND 1=2".
                        if (!string.IsNullOrEmpty(branchNo))
                        {
                            // For a branch header, sales match when their branch is headed by
                            // branchNo, or is branchNo itself with trade type "1". Other branches
                            // match the sale branch's first four characters directly against the
                            // list.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                where.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                            }
                            else
                            {
                                where.Append(" AND left(a.branch_no,4) IN(" + branchNo + ")");
                            }
                        }
                        else
                        {
                            where.Append(" AND 1=2");
                        }
                    }
                }
            }
            #endregion
            #region 数据权限
            // CheckDataGrant reports whether the operator has a data grant. Through the out values
            // it also returns the grant's kind and the value list spliced into IN(...).
            DataRightType rType;
            string rValue;
            bool usePriceDataGrant = UsePriceDataAuthorization();

            bool grant = CheckDataGrant(currentOperId, out rType, out rValue);

            // Brand or class limits apply only when price data authorization is on. With it on and
            // no grant, the report returns nothing. A grant of any other kind adds no fragment.
            // Class grants match when the first two or first one characters of item_clsno are
            // listed.
            if (usePriceDataGrant)
            {
                if (grant)
                {
                    //品牌
                    if (rType == DataRightType.BrandBranch)
                    {

                        string dfValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", defVal: "0");
                        // With brand_one_level_6bit set to "1", brands must match the list
                        // exactly. Otherwise a brand matches when its first two or first one
                        // characters are listed: list '01' admits "01" and "0105", and list '1'
                        // admits "15".
                        if (dfValue == "1")
                        {
                            where.AppendFormat(" AND (b.item_brand IN({0})) ", rValue);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rValue);
                        }
                    }
                    //类别
                    else if (rType == DataRightType.ClsBranch)
                    {
                        where.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", rValue);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }
            #endregion
            // The "1=1" lets every fragment begin with AND; an empty builder leaves the query with
            // no WHERE at all.
            string condition = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            string instalCondition = whereByInStall.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereByInStall.ToString()) : "";
            string finallySql = string.Format(sql, condition, instalCondition);
            return finallySql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pars = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (_beginDate.HasValue)
                {
                    beginDate = _beginDate.Value;
                }
                pars.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (_endDate.HasValue)
                {
                    // An end date of today or later is replaced by time when one is supplied, so
                    // the bound becomes that moment. A past date D becomes D 23:59:59, so the
                    // whole day counts, and today is widened the same way when no time is given.
                    if (DateTime.Compare(_endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                pars.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {

                // The "%" makes this a prefix match: "01" finds sale branches "0101" and "0199".
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {

                pars.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // No "%" is added here, to match the "=" test in GetSqlString; adding one would
                // make that test look for a literal percent sign.
                pars.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id is read with ToString() and not trimmed. A missing key gives an empty
                // string, which matches only members whose sale_id is empty.
                pars.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }

            return pars;
        }

    }
}
