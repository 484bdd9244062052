/*
 * Builds the SQL, parameters, totals and default order for a report that sums quantity and amount
 * of approved IO sheets per sending branch, receiving branch, item and item_barcode. GetSqlString
 * and GetParams both read the same conditions dictionary and test the same keys in the same way. A
 * filter clause enters the SQL only when its key holds a non-blank string, and only then is the
 * matching parameter added. GetSqlString also narrows rows to the branches granted to the current
 * operator, unless that operator is exempt.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Transfer analysis by item.
    /// </summary>
    public class RptIOSheetAnalysisItemAppService : BaseReportAppService<RptIOSheetAnalysisItemDTO>
    {
        /// <summary>
        /// 已审核调拨单（IO）按调出、调入仓库与商品（及批次号）汇总数量、金额；门店权限同按仓库汇总的调拨分析。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} placeholder receives every extra filter, each starting with AND, so the
            // filters chain after the fixed trans_no and approve_flag test; because string.Format
            // fills it, any literal brace added to this text would need doubling. Rows group by
            // both branches, item and item_barcode, so one item moved between the same pair of
            // branches under two barcodes gives two rows. Each of the six base-code joins matches
            // one type, S1 to S6, against pro_code1 to pro_code6, and gives an empty string when
            // no code row matches.
            string sourceSql = @"select
                            a.branch_no,branch_name = (SELECT branch_name FROM t_bd_branch_info WHERE branch_no = a.branch_no),--调出仓库名称
                            a.d_branch_no,d_branch_name = (SELECT branch_name FROM t_bd_branch_info WHERE branch_no = a.d_branch_no),--调入仓库名称
                            b.item_no,c.item_name,c.item_size,c.unit_no,b.item_barcode,c.item_clsno,cls.item_clsname,c.item_brand,br.item_brandname,
                            SUM(b.real_qty) as real_qty,SUM(b.sub_amt) as sub_amt,
                            pro_code1 = isnull(s1.code_name,''),pro_code2 = isnull(s2.code_name,''),pro_code3 = isnull(s3.code_name,''),
                            pro_code4 = isnull(s4.code_name,''),pro_code5 = isnull(s5.code_name,''),pro_code6 = isnull(s6.code_name,'')
                            from t_im_sheet_master a
                            join t_im_sheet_detail b on b.sheet_no = a.sheet_no
                            join t_bd_item_info c on b.item_no = c.item_no
                            LEFT JOIN t_bd_item_cls cls ON cls.item_clsno = c.item_clsno
                            LEFT JOIN t_bd_item_brand br ON br.item_brand = c.item_brand
                            LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id = c.pro_code1
                            LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id = c.pro_code2
                            LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id = c.pro_code3
                            LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id = c.pro_code4
                            LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id = c.pro_code5
                            LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id = c.pro_code6
                            WHERE a.trans_no = 'IO' AND a.approve_flag = '1' {0}
                            group by a.branch_no,a.d_branch_no,b.item_no,c.item_name,c.item_size,c.unit_no,b.item_barcode,c.item_clsno,cls.item_clsname,
                            c.item_brand,br.item_brandname,s1.code_name,s2.code_name,s3.code_name,s4.code_name,s5.code_name,s6.code_name";

            // Collects the optional AND clauses. If it is left empty, the query keeps only the
            // type and approval test.
            StringBuilder sql = new StringBuilder();
            // 条件与 GetParams 的判断一致，SQL 里的每个 @参数 都有值
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Paired with @beginDate in GetParams. A value that is present but not a date
                // still adds this clause, and GetParams then bounds it at 1900-01-01.
                sql.Append(" AND a.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Paired with @endDate, which GetParams either extends to the last second of the
                // day or replaces with the given timestamp.
                sql.Append(" AND a.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: GetParams appends % to the trimmed value, so "01" matches 01,
                // 0101, 0199 and so on. The same holds for every LIKE filter below.
                sql.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND a.d_branch_no LIKE @d_branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sql.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sql.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sql.Append(" AND c.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sql.Append(" AND b.item_barcode LIKE @item_barcode");
            }

            // The restriction applies unless currentOperId is "1001", or currentBranchNo is "0000"
            // without area login. Those callers get no branch clause and see all sheets.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Keeps sheets whose branch_flag starts with a granted four-character
                        // code. grantBranch is placed inside IN(...) as given.
                        sql.AppendFormat(" AND left(a.branch_flag,4) IN({0})", grantBranch);
                    }
                    else
                    {
                        // An empty grant list forces a false condition, so a restricted operator
                        // with no granted branches gets no rows rather than every row.
                        sql.Append(" AND 1=2");
                    }
                }
                else if (isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sql.AppendFormat(" AND left(a.branch_flag,4) IN({0})", grantBranch);
                    }
                    else
                    {
                        sql.Append(" AND 1=2");
                    }
                }
            }
            // Each appended clause begins with a space, so the result reads, for example, "...
            // approve_flag = '1'  AND a.work_date >= @beginDate group by ...".
            return string.Format(sourceSql, sql.ToString());
        }

        protected override string GetSumSqlString()
        {
            // These names match the real_qty and sub_amt aliases in GetSqlString, so renaming an
            // alias there means changing it here too.
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 报表单独处理条件部分参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            // Each parameter is added under the same non-blank test that GetSqlString uses for its
            // clause. As a result, every @ name in the SQL has a value and no extra parameters are
            // sent.
            List<SqlParameter> _paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A string such as "2020-03-01" converts to midnight of that day, which the >=
                // clause then includes.
                DateTime? tempDateTime = conditions["beginDate"].ToObject<DateTime?>();
                // Used only when the value is present but does not parse to a date.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempDateTime != null)
                {
                    beginTime = tempDateTime.Value;
                }
                _paramList.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["endDate"].ToObject<DateTime?>();
                // Fallback when endDate is present but does not convert, which leaves the upper
                // bound open in practice.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDateTime.HasValue)
                {
                    // An end date of today or later is capped at the caller's timestamp when one
                    // is given.
                    if (DateTime.Compare(tempDateTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //如果用户输入结束日期为当天日期时，优先使用前台传回来的服务器时间戳
                        endTime = time.Value;
                    }
                    else
                    {
                        // Makes the end date inclusive to the final second, e.g. 2020-03-05 gives
                        // 2020-03-05 23:59:59.
                        endTime = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                
                _paramList.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed before the % is added, so " 01 " becomes "01%".
                _paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the receiving branch; branch_no filters the sending branch.
                _paramList.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // item_barcode is matched as a prefix; the grid labels this column as the batch
                // number.
                _paramList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            
            return _paramList;
        }

        /// <summary>
        /// Returns the item_batch system value, with "0" as the default when it is unset.
        /// </summary>
        public string getsetting()
        {
            // "0" is passed to GetSystemValByVarId as the value to return when item_batch has no
            // setting.
            string is_batch = _sysSetSrv.GetSystemValByVarId("item_batch", "0");
            return is_batch;
        }
    }
}
