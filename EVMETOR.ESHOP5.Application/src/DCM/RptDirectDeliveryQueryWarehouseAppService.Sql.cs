/*
 * Builds the SQL and parameters for a report that totals approved 'DO' and 'DI' transfer sheets
 * per pair of four-character sending and receiving branch prefixes, with no item-class split.
 * GetSqlString builds an inner aggregate from explicit INNER JOINs read WITH(NOLOCK) and adds
 * filters and restrictions to its WHERE clause. It then groups the result and left-joins branch
 * info twice for the two branch names. The branch_clsno filter is resolved in C# into a quoted
 * list of branch numbers that is written into the SQL, so GetParams sends no parameter for it. All
 * other "@" placeholders must be matched by GetParams under the same key test.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptDirectDeliveryQueryWarehouseAppService : BaseReportAppService<RptDirectDeliveryQueryWarehouseDTO>
    {
        /// <summary>
        /// Appends text in a fixed order: outer SELECT, inner aggregate, WHERE fragments, GROUP BY,
        /// closing parenthesis, then the name joins. Every filter must be added before the GROUP
        /// BY.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A missing setting reads as "0". Only "1" selects the send-or-receive filter for
            // plain branches.
            string is_dcm_in_out = sysSetSrv.GetSystemValByVarId("dcm_in_out", "0");

            StringBuilder strSql = new StringBuilder();
            // The outer query only adds d1 and d2 branch names to the aggregated rows of the
            // derived table t.
            strSql.Append("SELECT t.branch_no, t.d_branch_no, t.mo_qty, t.mo_amt, t.mi_qty, t.mi_amt, t.tax_amt, t.notax_mo_amt, t.notax_mi_amt,\r\n");
            strSql.Append("d1.branch_name, d2.branch_name AS d_branch_name\r\n");
            strSql.Append("FROM (\r\n");

            // Worked tax case: quantity 10, price 11.3 and tax 0.13 give amount 113, tax 13 and
            // net 100. Tax counts +13 on 'DI' and -13 on 'DO'.
            strSql.Append("SELECT LEFT(a.branch_no, 4) AS branch_no, LEFT(a.d_branch_no, 4) AS d_branch_no,\r\n");
            strSql.Append("SUM(CASE a.trans_no WHEN 'DO' THEN b.real_qty ELSE 0 END) AS mo_qty,\r\n");
            strSql.Append("SUM(CASE a.trans_no WHEN 'DO' THEN b.real_qty * b.valid_price ELSE 0 END) AS mo_amt,\r\n");
            strSql.Append("SUM(CASE a.trans_no WHEN 'DI' THEN b.real_qty ELSE 0 END) AS mi_qty,\r\n");
            strSql.Append("SUM(CASE a.trans_no WHEN 'DI' THEN b.real_qty * b.valid_price ELSE 0 END) AS mi_amt,\r\n");
            strSql.Append("SUM(CASE a.trans_no\r\n");
            strSql.Append("  WHEN 'DI' THEN b.real_qty * b.valid_price * b.tax / (1 + b.tax)\r\n");
            strSql.Append("  WHEN 'DO' THEN -b.real_qty * b.valid_price * b.tax / (1 + b.tax)\r\n");
            strSql.Append("  ELSE 0 END) AS tax_amt,\r\n");
            strSql.Append("SUM(CASE a.trans_no WHEN 'DO' THEN b.real_qty * b.valid_price / (1 + b.tax) ELSE 0 END) AS notax_mo_amt,\r\n");
            strSql.Append("SUM(CASE a.trans_no WHEN 'DI' THEN b.real_qty * b.valid_price / (1 + b.tax) ELSE 0 END) AS notax_mi_amt\r\n");

            // WITH(NOLOCK) reads these tables without taking shared locks.
            strSql.Append("FROM t_im_sheet_master a WITH(NOLOCK)\r\n");
            strSql.Append("INNER JOIN t_im_sheet_detail b WITH(NOLOCK) ON a.sheet_no = b.sheet_no\r\n");
            strSql.Append("INNER JOIN t_bd_item_info c WITH(NOLOCK) ON b.item_no = c.item_no\r\n");
            // Only sheets of the two transfer kinds enter the aggregate, and each is counted in
            // its matching columns.
            strSql.Append("WHERE a.trans_no IN ('DO', 'DI')\r\n");
            strSql.Append("AND a.approve_flag = '1'\r\n");

            // 过滤日期范围 注意：实际调用中 过滤时间字段值不会为空 默认为当前日期 上下限默认为1900年-1月-1日到9999-1月-1日
            // 此处逻辑免预留
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The value comes from GetParams, which widens it to the whole day or to the
                // caller's time.
                strSql.Append("AND a.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strSql.Append("AND a.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Each LIKE in this block is a prefix match, because GetParams appends "%".
                strSql.Append("AND a.sheet_no LIKE @sheet_no ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strSql.Append("AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                strSql.Append("AND a.d_branch_no LIKE @d_branch_no ");
            }
            // The value is read with ToString() and is trimmed before the length check, so a blank
            // or whitespace-only value adds no filter.
            if (conditions.ContainsKey("branch_clsno"))
            {
                string strVal = conditions["branch_clsno"].ToString().Trim();
                if (strVal.Length > 0)
                {
                    // Collects the four-character branch numbers whose branch_clsno starts with
                    // the given text.
                    var branchArr = Repository.t_bd_branch_info.Where(b => b.branch_no.Length == 4 && b.branch_clsno.StartsWith(strVal)).Select(b=>b.branch_no).ToList();
                    if (branchArr.Count > 0)
                    {
                        // Quotes each branch and doubles embedded quotes. For example, 0101 and
                        // 0102 become '0101','0102'.
                        strVal = string.Join(",", branchArr.Select(b => string.Format("'{0}'", b.Replace("'", "''"))));
                    }
                    else
                    {
                        // Keeps IN (...) syntactically valid when no branch has that class.
                        strVal = "''";
                    }
                    // -----虚仓商品供货给其他店铺，不按店铺类型过滤
                    strSql.AppendFormat("AND (a.trans_no = 'DO' AND LEFT(a.branch_no, 4) IN ({0})\r\nOR a.trans_no = 'DI' AND LEFT(a.d_branch_no, 4) IN ({0}) ) ", strVal);
                }
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strSql.Append("AND b.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strSql.Append("AND c.item_clsno LIKE @item_clsno ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strSql.Append("AND c.item_brand LIKE @item_brand ");
            }

            //授权判断
            string grantBranch;
            // Operator "1001" skips branch restriction, and GetGrantBranch is not called at all in
            // that case.
            if (currentOperId != "1001")
            {
                grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // The branch is inserted as an SQL literal, so quotes are doubled and a null
                // becomes an empty string.
                string branchNoSql = (currentBranchNo ?? "").Replace("'", "''");
                //大区授权的操作员，查看所属大区的数据
                if (isAreaLogin)
                {
                    // The granted list is inserted into IN (...) as returned by GetGrantBranch.
                    strSql.AppendFormat("AND left(a.branch_flag,4) IN ({0})\r\n", grantBranch);
                    // Drops 'DI' sheets from, and 'DO' sheets to, any four-character branch whose
                    // branch_header is not '0000'.
                    strSql.Append("AND ((a.trans_no='DI' and a.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 ))\r\nOR (a.trans_no='DO' and a.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 ))) ");
                }
                //总部层级
                else if (currentBranchNo == "0000")
                {
                    // The same exclusion as above is used alone, because this query has no joined
                    // branch row to restrict by header.
                    strSql.Append("AND ((a.trans_no='DI' and a.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 ))\r\nOR (a.trans_no='DO' and a.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 ))) ");
                }
                //分店长登陆，能查询到其下属的店铺数据
                else if (IsBranchHeader(currentBranchNo))
                {
                    // Sheets whose branch_flag prefix is a branch headed by the current branch, or
                    // the current branch itself when its trade_type is '1'.
                    strSql.Append("AND left(a.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoSql + "' or ( trade_type='1' and branch_no='" + branchNoSql + "')) ");
                }
                // 总部特卖中心，查询总部提供商品给所有分店的商品
                else if (!string.IsNullOrEmpty(is_dcm_in_out) && is_dcm_in_out == "1")
                {
                    // Sheets the current branch sent ('DO') or received ('DI'), matched by branch
                    // prefix.
                    strSql.Append("AND ((a.trans_no = 'DO' and left(a.branch_no,4) = '" + branchNoSql + "') or (a.trans_no = 'DI' and left(a.d_branch_no,4) = '" + branchNoSql + "')) ");
                }
                else
                {
                    // Fallback: only the current branch's own branch_flag prefix.
                    strSql.Append("AND left(a.branch_flag,4) = '" + branchNoSql + "' ");
                }
            }

            // 总部是否启用进销调业务数据授权（商品类别或商品系列）
            bool usePriceDataAuth = UsePriceDataAuthorization();
            // 当前操作员是否拥有业务数据授权，1为按商品类别授权，2为按商品系列
            DataRightType dataRightType;
            string dataRightValue;
            // CheckDataGrant runs only when data authorization is enabled, so the out values are
            // read only inside this block.
            if (usePriceDataAuth)
            {
                // 是否授权
                bool isDpHeader = CheckDataGrant(currentOperId, out dataRightType, out dataRightValue);
                if (isDpHeader)
                {
                    // 是否按品牌授权
                    if (dataRightType == DataRightType.ByBrand)
                    {
                        // "1" matches the full brand code. Any other value matches the
                        // two-character or one-character brand prefix against the granted list.
                        var brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel6Bit == "1")
                        {
                            strSql.AppendFormat(" AND (c.item_brand IN({0})) ", dataRightValue);
                        }
                        else
                        {
                            strSql.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR left(c.item_brand,1) IN({0})) ", dataRightValue);
                        }
                    }
                    // 是否按商品类别授权
                    else if (dataRightType == DataRightType.ByItemClass)
                    {
                        // Class grants match on the first two or the first one characters of
                        // c.item_clsno.
                        strSql.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dataRightValue);
                    }
                }
                else
                {
                    // Authorization is on but the operator has no grant, so no rows are returned.
                    strSql.Append(" AND 1=2");
                }
            }
            // Grouping comes after every WHERE fragment. Each row of t is one sending-prefix and
            // receiving-prefix pair.
            strSql.Append("GROUP BY LEFT(a.branch_no, 4), LEFT(a.d_branch_no, 4)\r\n");
            strSql.Append(") t\r\n");
            // LEFT JOIN keeps pairs whose prefix has no branch_info row, with a null name.
            strSql.Append("LEFT JOIN t_bd_branch_info d1 WITH(NOLOCK) ON t.branch_no = d1.branch_no\r\n");
            strSql.Append("LEFT JOIN t_bd_branch_info d2 WITH(NOLOCK) ON t.d_branch_no = d2.branch_no\r\n");

             // No string.Format is applied here, so braces inside the appended text are harmless.
             return strSql.ToString();
        }

        /// <summary>
        /// Supplies values for the "@" placeholders. There is no branch_clsno entry, because
        /// GetSqlString writes that filter directly into the SQL.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null leaves the early default in place, so the lower
                // bound admits every date.
                var nullable = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (nullable.HasValue)
                {
                    dateTime = nullable.Value;
                }
                list.Add(new SqlParameter("@beginDate", dateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var nullable = conditions["endDate"].ToObject<DateTime?>();
                // Without a usable date, the far-future default leaves the upper bound open.
                DateTime dateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (nullable.HasValue)
                {
                    // For today or a later day, the caller's time becomes the bound when it is
                    // given.
                    if (DateTime.Compare(nullable.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dateTime = time.Value;
                    }
                    else
                    {
                        // Otherwise midnight of day D is pushed to D 23:59:59 so that the whole
                        // day is included.
                        DateTime value = nullable.Value;
                        DateTime dateTime2 = value.AddHours(23.0);
                        dateTime = dateTime2.AddMinutes(59.0).AddSeconds(59.0);
                    }
                }
                list.Add(new SqlParameter("@endDate", dateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed input plus "%" makes each LIKE below a "starts with" match.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            // Parameters bind by name, so their order in the list is irrelevant.
            return list;
        }
    }

}
