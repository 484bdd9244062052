/*
 * Ranks how many VIP cards were created within a date range, grouped by salesman and branch, by
 * salesman alone, or by branch, as the rank_type condition chooses. GetSqlString picks one of
 * three fixed queries. Each query is a UNION of three sources: salesmen with real branches,
 * salesmen whose branch_no is ALL, and cards with no sale_id. It then fills every {0} slot with
 * the same filter and branch-access text. GetParams throws unless both date keys exist, and it
 * supplies the parameters the filters name, with the end date capped at the current time. Ordering
 * is written into the SQL itself.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleManCreateVipAnalysisAppservice : BasePhoneReportAppService<RptSaleManCreateVipAnalysisDTO>
    {
        /// <summary>
        /// 生成SqlText
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // If rank_type is missing, blank, or not one of rank_list, rank_saleman and
            // rank_branch, sqlText stays empty and the method returns an empty string.
            string sqlText = "";
            StringBuilder sbWhere = new StringBuilder();

            string flag;
            if (conditions.ContainsKey("rank_type") && !string.IsNullOrEmpty(conditions["rank_type"].ToObject<string>().Trim()))
            {
                flag = conditions["rank_type"].ToObject<string>().Trim();
                if (flag == "rank_list")
                {
                    // {0} appears in all three blocks, so string.Format copies the same filter
                    // into each one. UNION drops identical rows. The closing order by sorts the
                    // whole union by vip_nums, the name from the first block, highest first. The
                    // last block counts cards whose sale_id is NULL or empty under the unknown
                    // labels.
                    sqlText = @"select a.branch_no,c.branch_name,a.sale_id,a.sale_name as sale_man,count(b.card_id) as vip_nums 
                                from t_rm_saleman a 
                                left join t_rm_vip_info b on a.sale_id=b.sale_id
                                inner join t_bd_branch_info c on a.branch_no=c.branch_no 
                                where 1=1  AND b.oper_date >= @beginDate  AND b.oper_date <= @endDate {0} 
                                group by a.branch_no,c.branch_name,a.sale_id,a.sale_name
                                union
                                select 'ALL' AS branch_no,'所有分店' as branch_name,a.sale_id,a.sale_name,count(b.card_id) as vipnums 
                                from t_rm_saleman a 
                                left join t_rm_vip_info b on a.sale_id=b.sale_id  
                                where UPPER(a.branch_no)='ALL'  
                                AND b.oper_date >= @beginDate  AND b.oper_date <= @endDate {0}  
                                group by a.sale_id,a.sale_name
                                union
                                select '未知门店' AS branch_no,'未知门店' as branch_name, '未知营业员'  AS  sale_id,
                                '未知营业员'  AS sale_name,count(b.card_id) as vipnums 
                                from t_rm_vip_info b 
                                left join t_rm_saleman a on a.sale_id=b.sale_id  
                                WHERE 1=1 
                                AND ISNULL(b.sale_id,'')=''                          
                                  AND b.oper_date >= @beginDate  AND b.oper_date <= @endDate {0}  
                                group by a.sale_id,a.sale_name
                                order by vip_nums desc";
                }
                else if (flag == "rank_saleman")
                {
                    // Uses the same three sources as rank_list but returns only sale_id, code_name
                    // and vip_nums. The first block still groups by branch as well, so one sale_id
                    // can produce one row per branch.
                    sqlText = @"select a.sale_id,a.sale_name as code_name,count(b.card_id) as vip_nums
                                from t_rm_saleman a 
                                left join t_rm_vip_info b on a.sale_id=b.sale_id
                                inner join t_bd_branch_info c on a.branch_no=c.branch_no 
                                where 1=1  AND b.oper_date >= @beginDate  AND b.oper_date <= @endDate {0} 
                                group by a.branch_no,c.branch_name,a.sale_id,a.sale_name
                                union
                                select a.sale_id,a.sale_name as code_name,count(b.card_id) as vipnums 
                                from t_rm_saleman a 
                                left join t_rm_vip_info b on a.sale_id=b.sale_id  
                                where UPPER(a.branch_no)='ALL'  
                                AND b.oper_date >= @beginDate  AND b.oper_date <= @endDate {0}  
                                group by a.sale_id,a.sale_name
                                UNION
                                select  '未知营业员'  AS  sale_id,
						       '未知营业员'  AS code_name,count(b.card_id) as vipnums 
                                from t_rm_vip_info b 
                                left join t_rm_saleman a on a.sale_id=b.sale_id  
                                WHERE 1=1 
                                AND ISNULL(b.sale_id,'')=''                          
                                AND b.oper_date >= @beginDate  AND b.oper_date <= @endDate {0}  
                                group by a.sale_id,a.sale_name
                                order by vip_nums desc";
                }
                else if (flag == "rank_branch")
                {
                    // Totals per branch. The ALL block groups by UPPER(a.branch_no) and gives one
                    // row. The unknown block has no group by, so it always yields exactly one row,
                    // with a count of 0 when no card matches.
                    sqlText = @"select a.branch_no,c.branch_name as code_name,count(b.card_id) as vip_nums 
                                from t_rm_saleman a 
                                left join t_rm_vip_info b on a.sale_id=b.sale_id
                                inner join t_bd_branch_info c on a.branch_no=c.branch_no 
                                where 1=1  AND b.oper_date >= @beginDate  AND b.oper_date <= @endDate {0} 
                                group by a.branch_no,c.branch_name
                                union
                                select 'ALL' AS branch_no,'所有分店' as code_name,count(b.card_id) as vipnums
                                from t_rm_saleman a 
                                left join t_rm_vip_info b on a.sale_id=b.sale_id  
                                where UPPER(a.branch_no)='ALL'  
                                AND b.oper_date >= @beginDate  AND b.oper_date <= @endDate {0}  
                                group by UPPER(a.branch_no)
                                 UNION
                                select  '未知门店'  AS  branch_no,
						       '未知门店'  AS code_name,count(b.card_id) as vipnums 
                                from t_rm_vip_info b 
                                left join t_rm_saleman a on a.sale_id=b.sale_id  
                                WHERE 1=1 
                                AND ISNULL(b.sale_id,'')=''                          
                                AND b.oper_date >= @beginDate  AND b.oper_date <= @endDate {0}                                 
                                order by vip_nums desc";
                }


            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of a.branch_no are compared, against the code
                // plus the % added in GetParams.
                sbWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no ");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // GetParams appends %, so this is a prefix match on the salesman id.
                sbWhere.Append(" AND a.sale_id LIKE @sale_man ");
            }

            // result is computed before the 1001 check but is only read inside it.
            string result = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {
                // sale_flag adds an exact match on @sale_id. GetParams adds @sale_id under the
                // same test, so the two must change together.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    //这里只有营业员在登录，并且要求按自己的工号查询
                    sbWhere.Append(" and( a.sale_id = @sale_id ) ");
                }

                //这样理解，总分店编号为0000，子分店和本部的编号都是0001的，所以总分店的数据要指定分店重新查询，而子分店只要权限控制一下就行。
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        if (IsBranchHeader(currentBranchNo))//如果为分店账号则查询多门店数据
                        {
                            // result is inserted directly into the SQL text, so it must already be
                            // a valid SQL literal. A row passes when its four-character branch
                            // prefix is a branch whose branch_header equals result, or is result
                            // itself with trade_type 1.
                            sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + result + " or (trade_type = '1' and branch_no =" + result + ") )");
                        }
                        else
                        {
                            // A branch that is not a header sees only rows whose branch prefix
                            // equals result.
                            sbWhere.Append(" AND left(a.branch_no,4)=" + result);
                        }
                    }
                    else
                    {
                        // 1=2 is never true, so an operator with no granted branch gets an empty
                        // report.
                        sbWhere.Append(" AND 1=2"); //没有任何权限
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                    //区域管理员,此处一定要判断是否区域管理员登录，这样才直接加入权限编号
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Under area login, result is used as the IN list, and branches with
                        // trade_type 1 are then excluded.
                        sbWhere.Append(" AND left(a.branch_no,4) IN(" + result + ")");
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2"); //没有任何权限
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(result))//总分店账号
                    {
                        // result is only tested for emptiness here. The clause excludes any branch
                        // listed with a header other than 0000 or with trade_type 1.
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2"); //没有任何权限
                    }
                }
            }

            //拼接sql语句
            string strSql = string.Format(sqlText, sbWhere);

            return strSql;

        }


        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Both keys must be present. Otherwise an exception is raised whose message asks the
            // user to choose a date condition.
            if (!conditions.ContainsKey("beginDate") || !conditions.ContainsKey("endDate"))
            {
                throw new System.Exception("请选择时间条件进行查询！");
            }

            // systemDate holds the time at the start of the call and becomes the end bound when
            // the requested end is now or later. It is never null, so the null test below always
            // passes.
            DateTime? systemDate = DateTime.Now;

            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A token that does not convert to a date keeps the fixed early fallback, so in
                // practice the range has no lower limit.
                DateTime? reqDate1 = conditions["beginDate"].ToObject<DateTime?>();
                DateTime hBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (reqDate1 != null)
                {
                    hBeginDate = (DateTime)reqDate1;
                }
                sqlParams.Add(new SqlParameter() { ParameterName = "@beginDate", SqlDbType = SqlDbType.DateTime, Value = hBeginDate });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? reqDate2 = conditions["endDate"].ToObject<DateTime?>();
                DateTime hEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (reqDate2 != null)
                {
                    // An end date at or after the current moment is capped to systemDate, so a
                    // future end reaches only up to now.
                    if (DateTime.Compare((DateTime)reqDate2, DateTime.Now) >= 0 && systemDate != null)
                    {
                        hEndDate = (DateTime)systemDate;
                    }
                    else
                    {
                        // A past end that has a time part is kept as is. A bare date at 00:00:00
                        // is moved to 23:59:59 of the same day so that the whole day is included.
                        if (((DateTime)reqDate2).TimeOfDay.Ticks > 0)
                        {
                            hEndDate = (DateTime)reqDate2;
                        }
                        else
                        {
                            DateTime dt = (DateTime)reqDate2;
                            hEndDate = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }

                }
                sqlParams.Add(new SqlParameter() { ParameterName = "@endDate", SqlDbType = SqlDbType.DateTime, Value = hEndDate });
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // VarChar size 8 fits a code of up to seven characters plus the trailing %; for
                // example, 0001 becomes 0001%.
                sqlParams.Add(new SqlParameter() { ParameterName = "@branch_no", SqlDbType = SqlDbType.VarChar, Size = 8, Value = conditions["branch_no"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Size 6 leaves room for a five-character salesman id plus %.
                sqlParams.Add(new SqlParameter() { ParameterName = "@sale_man", SqlDbType = SqlDbType.VarChar, Size = 6, Value = conditions["sale_man"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // If sale_id is absent or null, the parameter is an empty string, which matches
                // only salesmen whose sale_id is empty.
                sqlParams.Add(new SqlParameter() { ParameterName = "@sale_id", Value = (conditions.ContainsKey("sale_id") && conditions["sale_id"] != null) ? conditions["sale_id"].ToString() : "" });
            }

            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            // Empty because each query already ends with its own order by vip_nums desc.
            return string.Empty;
        }
    }
}
