using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.DCM;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.Web;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 补货跟踪状态报表
    /// </summary>
    public class RptReplenishTraceStateAppService : BaseReportAppService<RptReplenishTraceStateDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both sheet tables are read with the same column list. The t_im_sheet_master half
            // swaps branch_no and d_branch_no, so the outer filters and the sort treat both kinds
            // of sheet alike. UNION removes duplicate rows across the two halves. The second half
            // has no validity column, so it uses work_date+30, which is 30 days after work_date. A
            // NULL in_flag is shown and filtered as '0'.
            string sqlStr = @" 
select branch_no ,d_branch_no,branch_name,dbranch_name,work_date,sheet_no,order_status,in_flag,valid_date,trans_no
                            from (SELECT a.branch_no,   
                                 a.d_branch_no,  
                                 dbo.fn_get_branch_name(a.branch_no) as branch_name,
                                 dbo.fn_get_branch_name(a.d_branch_no) as dbranch_name,                 
                                 a.work_date as work_date,
                                 a.sheet_no,   
                               ( case a.order_status when '0' then '待处理' 
                                                     when '1' then '部分发货'
                                                     when '2' then '全部发货'                                                     
                                                     when '3' then '已终止' else '' end) as  order_status,
                               ( case ISNULL(a.in_flag,'0') when '0' then '未收货'
                                                when '3' then '部分收货'
                                                when '4' then '全部收货' else '' end) as in_flag,
                                 a.valid_date,trans_no  
                            FROM t_pm_sheet_master a
                            {0} 
                            union
                            SELECT a.d_branch_no as branch_no, a.branch_no as d_branch_no,    
                                 dbo.fn_get_branch_name(a.d_branch_no) as branch_name,    
                                 dbo.fn_get_branch_name(a.branch_no) as dbranch_name,             
                                 a.work_date as work_date,
                                 a.sheet_no,   
                               ( case a.order_status when '0' then '待处理' 
                                                     when '1' then '部分发货'
                                                     when '2' then '全部发货'                                                     
                                                     when '3' then '终止' else '' end) as  order_status,
                               ( case ISNULL(a.in_flag,'0') when '0' then '未收货'
                                                when '3' then '部分收货'
                                                when '4' then '全部收货' else '' end) as in_flag,
                                 a.work_date+30 as valid_date,trans_no    
                            FROM t_im_sheet_master a
                            {1} )aa
                     {2}";

            // strWhere1 filters t_pm_sheet_master and strWhere2 filters t_im_sheet_master.
            // strWhere3 filters the combined result aa by the login's visibility.
            StringBuilder strWhere1 = new StringBuilder();
            StringBuilder strWhere2 = new StringBuilder();
            StringBuilder strWhere3 = new StringBuilder();

            // These clauses are always added, so both sheet queries always get a WHERE.
            strWhere1.Append(" AND a.trans_no = 'DY'");
            strWhere1.Append(" AND a.approve_flag = '1'");

            strWhere2.Append(" AND a.trans_no = 'AP'");
            strWhere2.Append(" AND a.approve_flag = '1'");

            // Each check here must match the one in GetParams exactly. A clause added here without
            // its parameter there, or the other way round, makes the query fail.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND a.work_date >= @beginDate ");
                strWhere2.Append(" AND a.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND a.work_date <= @endDate ");
                strWhere2.Append(" AND a.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // On DY sheets the "from" branch is d_branch_no, and on AP sheets it is branch_no.
                // Because of the column swap in the union, both end up in aa.d_branch_no. The same
                // holds in reverse for branch_no_to.
                strWhere1.Append(" AND a.d_branch_no LIKE @branch_no_from");
                strWhere2.Append(" AND a.branch_no LIKE @branch_no_from");
            }
            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND a.branch_no LIKE @branch_no_to");
                strWhere2.Append(" AND a.d_branch_no LIKE @branch_no_to");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND a.sheet_no LIKE @sheet_no");
                strWhere2.Append(" AND a.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND a.order_status = @order_status");
                strWhere2.Append(" AND a.order_status = @order_status");
            }
            if (conditions.ContainsKey("in_flag") && !string.IsNullOrEmpty(conditions["in_flag"].ToObject<string>().Trim()))
            {
                strWhere1.Append(" AND ISNULL(a.in_flag,'0') = @in_flag");
                strWhere2.Append(" AND ISNULL(a.in_flag,'0') = @in_flag");
            }
            // This restricts only the DY half by valid_date. AP rows are not affected.
            if (conditions.ContainsKey("isNewsQuery") && conditions["isNewsQuery"].ToObject<string>().Trim() == "1")
            {
                strWhere1.Append(" AND a.valid_date > GETDATE() ");
            }
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // This value is concatenated into SQL string literals below instead of being passed as
            // a parameter. Single quotes are doubled so it stays inside the literal.
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
            // Operator 1001 gets no visibility filter and sees every row of the union.
            if (currentOperId != "1001")
            {
                if (isAreaLogin) //区域登录
                {
                    // Only the first 4 characters of a branch number are compared, so sub-branches
                    // count under their 4-character parent.
                    strWhere3.Append(" AND ( left(aa.d_branch_no,4) IN(" + grantBranch + ")  or  left(aa.branch_no,4) in (" + grantBranch + ") )");
                }
                else if (currentBranchNo == "0000")  //总部登录
                {
                    // Head office sees DY rows whose sender prefix is not under another header. On
                    // AP rows, neither end may fall under another header.
                    strWhere3.Append("  and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' ) and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' ) ))  ");

                }
                else if (IsBranchHeader(currentBranchNo))  //小总部登录
                {
                    // A sub-head-office sees rows where either end's 4-character prefix is a
                    // branch it heads. It also sees its own branch when its trade_type is '1'.
                    strWhere3.Append(" and ((left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                }
                else  //单体机构登录
                {
                    strWhere3.Append(" and ( left(aa.d_branch_no,4) = '" + safeBranchNo + "' or  left(aa.branch_no,4) = '" + safeBranchNo + "' ) ");
                }
            }
            // "1=1" lets every appended clause begin with AND.
            string condition1 = strWhere1.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere1.ToString()) : "";
            string condition2 = strWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere2.ToString()) : "";
            string condition3 = strWhere3.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere3.ToString()) : "";
            // {0} and {1} are the inner WHEREs, and {2} is the outer WHERE on aa.
            string sql = string.Format(sqlStr, condition1, condition2, condition3);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            return null;
        }

        protected override string GetDefaultSort()
        {
            // branch_no is a column of the outer select, so the sort applies to the combined rows.
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["beginDate"].ToObject<DateTime?>();
                // 1900-01-01 is used only when the token yields no date.
                var beginDate = new DateTime(1900, 1, 1);
                if (temp.HasValue) beginDate = temp.Value;
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["endDate"].ToObject<DateTime?>();
                var endDate = new DateTime(9999, 1, 1);
                if (temp.HasValue)
                {

                    // If the end date is today or later and a time is supplied, that time becomes
                    // the upper bound. Otherwise the bound is the end of that day: day D becomes D
                    // 23:59:59.
                    if (DateTime.Compare(temp.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                        endDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // The trailing % turns LIKE into a prefix match: "01" matches "0101". A % or _
                // typed by the user also acts as a wildcard.
                sqlParams.Add(new SqlParameter("@branch_no_from", conditions["branch_no_from"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no_to", conditions["branch_no_to"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@order_status", conditions["order_status"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("in_flag") && !string.IsNullOrEmpty(conditions["in_flag"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@in_flag", conditions["in_flag"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }

        /// <summary>
        /// 分店铺报货详细店选择查询Branch
        /// </summary>
        /// <param name="id"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="tradeType"></param>
        /// <param name="filterTradeType"></param>
        /// <param name="clsNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            // A blank id returns null, not an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            // Contains becomes a substring match, so "12" finds "0120".
            var sqlQuery = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // An area login here needs an exact branch_clsno match. QueryBranches uses a
                // prefix match instead.
                sqlQuery = sqlQuery.Where(b => b.branch_clsno == areaNo.Trim());

                // Every trade_type '1' branch number is loaded into memory. The list is then sent
                // back inside the query as an IN list, so its size grows with the branch table.
                var branchesQuery = from e in Repository.t_bd_branch_info
                                    where e.trade_type == "1"
                                    select e.branch_no;
                var chainStoreBranches = branchesQuery.ToList();
                // Any value other than "0" or "1" adds no chain-store filter.
                switch (chainStoreType)
                {
                    case "1":
                        //排除连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        //仅连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else if (branchNo.Trim() != "0000")
            {
                if (loginTradeType == "1")
                {
                    // A trade_type '1' login also sees branches it heads and every branch of trade
                    // type 0 or 2.
                    sqlQuery = sqlQuery.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim() || b.branch_header == branchNo.Trim() || b.trade_type == "0" || b.trade_type == "2");
                }
                else
                {
                    sqlQuery = sqlQuery.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                }
            }
            else if (currentOperId != "1001")
            {
                var branchesQuery = from e in Repository.t_bd_branch_info
                                    where e.trade_type == "1"
                                    select e.branch_no;
                var chainStoreBranches = branchesQuery.ToList();
                switch (chainStoreType)
                {
                    case "1":
                        //排除连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        //仅连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            if (!string.IsNullOrEmpty(tradeType))
            {
                // Trade types are pipe-separated: "1|5" gives "1" and "5".
                var arr = tradeType.Split('|').ToList();
                sqlQuery = sqlQuery.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                sqlQuery = sqlQuery.Where(s => !arr.Contains(s.trade_type));
            }
            //连锁分店应调区域代配送中心发货，仓库补货单应收货门店排除0000总部，显示连锁分店
            if (tradeType.Contains("5"))
            {
                // This joins the branch table to itself on branch_no. With unique branch numbers,
                // it drops branches of trade type 8 or 6.
                var lj = from b in sqlQuery
                         join b1 in Repository.t_bd_branch_info
                         on b.branch_no equals b1.branch_no
                         select new
                         {
                             b = b,
                             b1 = b1
                         };
                sqlQuery = lj.Where(p => p.b1.trade_type != "8" && p.b1.trade_type != "6").OrderBy(p => p.b.branch_no).Select(p => p.b);
            }


            // This is a left join to the branch named in apply_branch_no. Branches without a match
            // are still returned, with null apply fields.
            var temp = sqlQuery.GroupJoin((from s in Repository.t_bd_branch_info
                                                       where s.apply_branch_no != "" && s.apply_branch_no != null
                                                       select s), p => p.apply_branch_no, b => b.branch_no, (p, left1) => new
                                                       {
                                                           p = p,
                                                           left1 = left1
                                                       }).SelectMany(t => t.left1.DefaultIfEmpty(), (t, l1) => new BranchDTO{
                                                           id = t.p.branch_no,
                                                           name = t.p.branch_name,
                                                           man = t.p.branch_man,
                                                           tel = t.p.branch_tel,
                                                           apply_branch_no = l1.branch_no,
                                                           apply_branch_name = l1.branch_name
                                                       });

            return temp.ToList();
        }

        /// <summary>
        /// 分店铺报货详细店选择查询Branch
        /// </summary>
        /// <param name="loginBranchNo"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="clsNo"></param>
        /// <param name="contrainTradeTypes"></param>
        /// <param name="filterTradeTypes"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId,string chainStoreType = "0")
        {
            total = 1;
            var sqlQuery = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim())) sqlQuery = sqlQuery.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            // Class numbers match by prefix.
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim())) sqlQuery = sqlQuery.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // This is a prefix match on the area's class number. SQL SUBSTRING returns the
                // whole value for shorter strings instead of failing.
                sqlQuery = sqlQuery.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());

                var branchesQuery = from e in Repository.t_bd_branch_info
                                    where e.trade_type == "1"
                                    select e.branch_no;
                var chainStoreBranches = branchesQuery.ToList();
                switch (chainStoreType)
                {
                    case "1":
                        //排除连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        //仅连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                if (loginTradeType == "1")
                {
                    sqlQuery = sqlQuery.Where(b => b.branch_no.Substring(0, 4) == loginBranchNo.Trim() || b.branch_header == loginBranchNo.Trim() || b.trade_type == "0" || b.trade_type == "2");
                }
                else
                {
                    sqlQuery = sqlQuery.Where(b => b.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            else if (currentOperId != "1001")
            {
                var branchesQuery = from e in Repository.t_bd_branch_info
                                    where e.trade_type == "1"
                                    select e.branch_no;
                var chainStoreBranches = branchesQuery.ToList();
                switch (chainStoreType)
                {
                    case "1":
                        //排除连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        //仅连锁分店
                        sqlQuery = sqlQuery.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                sqlQuery = sqlQuery.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {


                // The join keeps only branches whose trade type is not in the excluded list. It
                // matches on trimmed numbers, so padded values still match.
                var arr = filterTradeTypes.Split('|').ToList();
                //连锁分店应调区域代配送中心发货，仓库补货单应收货门店排除0000总部，显示连锁分店
                sqlQuery = from q1 in sqlQuery
                           join r in (from t in Repository.t_bd_branch_info
                                      where ((!contrainTradeTypes.Contains("5") && (t.branch_no.Trim().Length == 4)) || true) && !arr.Contains(t.trade_type)
                                      select t)
                           on q1.branch_no.Trim() equals r.branch_no.Trim()
                           select q1;
            }


            var temp = sqlQuery.GroupJoin((from s in Repository.t_bd_branch_info
                                                       where s.apply_branch_no != "" && s.apply_branch_no != null
                                                       select s), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new
                                                       {
                                                           t = t,
                                                           left1 = left1
                                                       }).SelectMany(x => x.left1.DefaultIfEmpty(), (x, l1) => new BranchDTO{
                                                           id = x.t.branch_no,
                                                           name = x.t.branch_name,
                                                           man = x.t.branch_man,
                                                           tel = x.t.branch_tel,
                                                           apply_branch_no = l1.branch_no,
                                                           apply_branch_name = l1.branch_name
                                                       });


            // Paging applies only when both values are given. pageIndex is 1-based, so page 3 of
            // size 20 skips 40 rows. Skip needs an ordered query, so the rows are sorted by id
            // first. Without paging, the order is not fixed.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                temp = temp.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return temp.ToList();
        }
    }
}
