/*
 * Builds the SQL text and the parameter list for a per-item summary of approved transfer-out (TO)
 * and transfer-in (TI) sheets. GetSqlString puts one WHERE clause into the template's {0} slot.
 * That clause has the fixed join and status tests, then a date or LIKE filter for each non-blank
 * condition, then branch and brand or class limits taken from the operator's grants. GetParams
 * must declare every placeholder that GetSqlString wrote. Both methods test the same keys with the
 * same non-blank check, so the two stay in step. FROM lists four tables separated by commas, and
 * only the WHERE conditions link them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptTrySummarizeItemAppService : BaseReportAppService<RptTrySummarizeItemDTO>
    {      
        /// <summary>
        /// Returns the finished SELECT. The branch table C is matched on a different side for each
        /// sheet type: a TO sheet uses the first four characters of branch_no, a TI sheet the first
        /// four of d_branch_no. So C, and any branch_clsno filter, describe the sending branch for
        /// TO rows and the receiving branch for TI rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Tax is the tax-inclusive price times tax/(1+tax), so d.tax is used as a fraction.
            // With qty 2, price 113 and tax 0.13, the tax is 26 and the untaxed amount is 200. TO
            // adds -26 and TI adds +26, so a matching out and in pair nets to zero. Because
            // d.valid_price is in GROUP BY, one item moved at two prices gives two rows. Within a
            // row, mo_sale_price is that price.
            string sqlTemplate = @" 
SELECT  i.item_no AS item_no ,  --款号 
        i.item_subno AS item_subno ,  --自编码 
        i.item_size ,
        i.unit_no ,
        dbo.fn_get_sup_name(i.main_supcust, 'S') AS sup_name ,
        i.item_name AS item_name , --品名 
        i.item_brand AS item_brand ,--品牌 
        item_brandname = ( SELECT   item_brandname FROM t_bd_item_brand  WHERE item_brand = i.item_brand) , ---品牌
        SUM(d.real_qty * ISNULL(d.sale_price, 0)) AS sale_total ,--售价汇总
        SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  ---调出数量 
        SUM(CASE m.trans_no WHEN 'TI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量 
        SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额  
        SUM(CASE m.trans_no WHEN 'TI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额  
        MAX(CASE m.trans_no WHEN 'TO' THEN d.valid_price ELSE 0 END) AS mo_sale_price ,  ---调出价 
        MAX(CASE m.trans_no WHEN 'TI' THEN d.valid_price ELSE 0 END) AS mi_sale_price , --调入价
        SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty * i.sale_price ELSE 0 END) AS mo_sale_amt , --调出零售金额  
        SUM(CASE m.trans_no WHEN 'TI' THEN d.real_qty * i.sale_price ELSE 0 END) AS mi_sale_amt ,  --调入零售金额   
        SUM(CASE m.trans_no
              WHEN 'TI'
              THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'TO'
              THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt ,--税额
        SUM(CASE m.trans_no
              WHEN 'TO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no
              WHEN 'TI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mi_amt , ---调入不含税金额
        i.item_clsno AS item_clsno ,
        ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname        
FROM    t_bd_item_info i ,
        t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info C
{0}
GROUP BY i.item_no,i.item_subno,i.item_name,i.item_clsno,i.item_size,i.unit_no,i.main_supcust,i.item_brand,d.valid_price";

            // Every condition starts with AND and is placed after WHERE 1=1, so any subset can be
            // added in any order. The first five conditions are always added. Without them the
            // comma-joined tables would pair every row with every other row.
            StringBuilder where = new StringBuilder();
            where.Append(" AND (m.trans_no = 'TO' OR m.trans_no = 'TI')");//TI：调入单；TO：调出单
            where.Append(" AND m.approve_flag = '1'");//审核
            where.Append(" AND m.sheet_no = d.sheet_no");
            where.Append(" AND d.item_no = i.item_no");
            where.Append(@" AND (( m.trans_no = 'TO' AND LEFT(m.branch_no, 4) = C.branch_no  )
                                OR ( m.trans_no = 'TI' AND LEFT(m.d_branch_no, 4) = C.branch_no ))");

            // A key counts only if it is present and its trimmed string is non-empty. A blank date
            // adds no bound, and GetParams uses the same test, so @beginDate is declared exactly
            // when it is referenced.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.work_date >= @beginDate ");
            }

            // work_date is compared with <=, so the end value GetParams builds (the day's
            // 23:59:59, or the passed time) decides how much of the last day is included.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.work_date <= @endDate ");
            }
            // GetParams appends % to every LIKE value, so each text filter is a prefix match:
            // input AB matches any sheet number starting with AB.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                where.Append("  AND m.sheet_no LIKE @sheet_no");
            }
            // This filter and the d_branch_no filter below test the sheet's own columns for both
            // TO and TI rows, unlike the C join, which picks its side by trans_no.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND m.d_branch_no LIKE @d_branch_no");
            }
            // Filters on the branch row chosen by the TO/TI side rule above, not on a fixed side
            // of the sheet.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }
            // Item number, class and brand are all prefix matches on the item row joined through
            // d.item_no.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_brand LIKE @item_brand");
            }

            //条件查询添加数据权限判断
            string grBranchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction. Any other operator is limited by
            // grBranchNoStr. If the grant list is empty, the condition 1=2 makes the query return
            // no rows instead of all rows.
            if (currentOperId != "1001")//如果不是系统管理员
            {
                // Outside branch 0000 the grant list always applies, compared with the first four
                // characters of m.branch_flag.
                if (currentBranchNo != "0000")//不是总公司，只会看到本店或者授权给本店卖货的数据
                {
                    // grBranchNoStr is spliced into IN(...), so it must already be valid SQL.
                    if (!string.IsNullOrEmpty(grBranchNoStr))
                    {
                        where.AppendFormat(" AND left(m.branch_flag,4) IN({0})", grBranchNoStr);
                    }
                    else //在数据权限设置中，完全没有权限
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//总公司
                {
                    // At branch 0000 only an area login is limited; a non-area login there sees
                    // every branch.
                    if (isAreaLogin)//如果是区域人员登录
                    {
                        if (!string.IsNullOrEmpty(grBranchNoStr))
                        {
                            where.AppendFormat(" AND left(m.branch_flag,4) IN({0})", grBranchNoStr);
                        }
                        else//在数据权限设置中，完全没有权限
                        {
                            where.Append(" AND 1=2");
                        }
                    }
                }
            }

            // The grant is read before the setting is checked, and its outputs matter only when
            // UsePriceDataAuthorization returns true.
            DataRightType dataRightType = new DataRightType();
            string dataRightTypeValues = null;
            bool isUsePriceDataAuthorization = UsePriceDataAuthorization();
            bool isgrant = CheckDataGrant(currentOperId, out dataRightType, out dataRightTypeValues);
            // When the setting is off, no brand or class limit is added. When it is on and there
            // is no grant, 1=2 empties the result. A grant type other than the two handled below
            // adds no limit.
            if (isUsePriceDataAuthorization)
            {
                if (isgrant)
                {
                    // dataRightTypeValues is put straight into IN(...), so it must already be a
                    // valid SQL list.
                    if (dataRightType == DataRightType.品牌)
                    {
                        // The setting defaults to "0" when unset. The value "1" matches whole
                        // brand codes. Any other value matches a brand whose first one or two
                        // characters are in the list, so a granted value A covers A1, AB2 and any
                        // other brand starting with A.
                        string brandLevelVal = base._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandLevelVal == "1")/////工作品牌授权控制
                        {
                            where.AppendFormat(" AND (i.item_brand IN({0})) ", dataRightTypeValues);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataRightTypeValues);
                        }
                    }
                    else if (dataRightType == DataRightType.类型)
                    {
                        where.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataRightTypeValues);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");//都没有权限这时就没有任何记录返回
                }
            }

            // where is never empty at this point because of the fixed conditions. 1=1 lets every
            // appended condition begin with AND.
            string whereFilter = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            // The template has no braces other than {0}; a literal brace added to the SQL later
            // would have to be doubled for string.Format.
            return string.Format(sqlTemplate, whereFilter);
        }

        /// <summary>
        /// Adds one SqlParameter for each placeholder GetSqlString emits. Parameters are matched by
        /// name, so their order here may differ from the WHERE clause. When time is given, it caps
        /// an end date that falls on or after today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion gives null, 1900-01-01 is kept, so the lower bound lets every
                // row through.
                DateTime? tmp = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tmp.HasValue)//如果请求字段不是空的
                    beginDate = tmp.Value;
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tmp = conditions["endDate"].ToObject<DateTime?>();
                // If the conversion gives null, endDate stays at 9999-01-01, which leaves the
                // range open at the top.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tmp.HasValue)//如果请求字段不是空的
                {
                    // Compares with the server's local date. When the end date is today or later
                    // and time is supplied, that exact moment becomes the bound.
                    if (DateTime.Compare(tmp.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // The hours are added to whatever time tmp carries, so a midnight value
                        // becomes 23:59:59 of the same day and includes that whole day up to its
                        // final second.
                        endDate = tmp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE a prefix match; a % or _ typed by the user keeps
                // its LIKE meaning.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            // The list is empty when no condition is set; the SQL then contains no placeholders
            // either.
            return sqlParams;
        }
    }
}
