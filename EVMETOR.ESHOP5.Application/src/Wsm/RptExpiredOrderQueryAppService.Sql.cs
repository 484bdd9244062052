/*
 * Builds the expired-order report query and a paged sheet-number lookup. GetSqlString fills a
 * WHERE clause into a fixed SELECT over the sheet master and customer tables, GetSumSqlString
 * supplies the total expression, and GetDefaultSort supplies the sort; all three override hooks of
 * BaseReportAppService. QuerySheetNoList builds predicates for Repository.Query, then hands the
 * page to Convert2SheetNoDTO, which attaches customer names. RptExpiredOrderQueryDTO has
 * properties named after the report's columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptExpiredOrderQueryAppService : BaseReportAppService<RptExpiredOrderQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
                    // The two tables are listed with a comma, so the SUPCUST_NO equality appended
                    // below is the join; without it every sheet would pair with every customer.
                    // Style 111 with CHAR(10) keeps only the date part. DATE_NUM counts days from
                    // that date to today, so a sheet valid until three days ago gives 3 and one
                    // valid until tomorrow gives -1.
                    string sql = @" 
              SELECT T_WM_SHEET_MASTER.TRANS_NO,
                     T_WM_SHEET_MASTER.SHEET_NO AS SHEET_NO, 
                     T_WM_SHEET_MASTER.ORDER_MAN AS ORDER_MAN, 
                     T_WM_SHEET_MASTER.OPER_ID AS OPER_ID, 
                     CONVERT(DATETIME, CONVERT(CHAR(10),T_WM_SHEET_MASTER.VALID_DATE, 111)) AS VALID_DATE,   
                     T_WM_SHEET_MASTER.OPER_DATE AS OPER_DATE, 
                     (CASE T_WM_SHEET_MASTER.ORDER_STATUS WHEN 0 THEN '未出货' WHEN 1 THEN '部分出货' WHEN 2 THEN '已完成' ELSE '已终止' END ) AS ORDER_STATUS, 
                     T_WM_SHEET_MASTER.BRANCH_NO AS BRANCH_NO,
                     BRANCH_NAME = (SELECT BRANCH_NAME FROM T_BD_BRANCH_INFO WHERE T_BD_BRANCH_INFO.BRANCH_NO = T_WM_SHEET_MASTER.BRANCH_NO),
                     T_BD_SUPCUST_INFO.SUP_NAME AS SUP_NAME ,
                     T_WM_SHEET_MASTER.APPROVE_FLAG AS APPROVE_FLAG,  
                     T_WM_SHEET_MASTER.SHEET_AMT AS SHEET_AMT,  
                     DATEDIFF(DD,CONVERT(DATETIME, CONVERT(CHAR(10),T_WM_SHEET_MASTER.VALID_DATE, 111)),
                     CONVERT(DATETIME, CONVERT(CHAR(10),GETDATE(), 111))) AS DATE_NUM, 
                     T_WM_SHEET_MASTER.SUPCUST_NO AS SUPCUST_NO  
                 FROM T_WM_SHEET_MASTER, 
                     T_BD_SUPCUST_INFO
            {0}";
            // These filters are always added: trans_no 'SS', the customer join, approved sheets
            // only, and status neither 2 nor 3. The CASE label for other values therefore shows
            // only for statuses outside 0 to 3.
            var sb = new StringBuilder();
            sb.Append(" AND T_WM_SHEET_MASTER.TRANS_NO='SS'");
            sb.Append(" AND T_WM_SHEET_MASTER.SUPCUST_NO = T_BD_SUPCUST_INFO.SUPCUST_NO");
            sb.Append(" AND T_WM_SHEET_MASTER.APPROVE_FLAG = '1'");
            sb.Append(" AND NOT (T_WM_SHEET_MASTER.ORDER_STATUS='2')");
            sb.Append(" AND not (t_wm_sheet_master.order_status = '3')");

            // A key counts only if it is present and its trimmed text is non-empty, so
            // whitespace-only input adds no filter.
            if (conditions.ContainsKey("beginDate") &&
                        !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND T_WM_SHEET_MASTER.VALID_DATE >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND T_WM_SHEET_MASTER.VALID_DATE <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE takes whatever wildcards the bound value carries; a value without % or _
                // matches exactly.
                sb.Append(" AND T_WM_SHEET_MASTER.BRANCH_NO LIKE @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND T_WM_SHEET_MASTER.SUPCUST_NO LIKE @supcust_no");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND T_WM_SHEET_MASTER.SHEET_NO LIKE @sheet_no");
            }
            // The grant is fetched once before the checks and is only read inside the branches
            // below.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every branch restriction and sees all rows that pass the fixed
            // filters.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees sheets whose first four branch_no characters belong
                        // to a branch it heads, or to a branch with trade_type '1' and its own
                        // number; other branches see only their own four-character code.
                        // grantBranch is concatenated straight into the SQL text.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(@" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sb.Append(@" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // "1=2" is always false, so an operator with no grant gets an empty report
                        // rather than an unfiltered one.
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // In area login grantBranch is placed inside IN(...), so it must already
                        // read as a SQL value list. Codes with trade_type '1' are then removed.
                        sb.Append(@" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                        sb.Append(@" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch only has to be non-empty; its value is not used, and
                        // the rows kept are those whose code is not a branch with header other
                        // than '0000' or with trade_type '1'.
                        sb.Append(@" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }
            // The fixed filters make sb non-empty, so a WHERE clause is always produced; "1=1"
            // lets every fragment begin with AND.
            var filter = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            var realSql = string.Format(sql, filter);
            return realSql;
        }


        /// <summary>
        /// 获取sql汇总语句
        /// </summary>
        /// <returns></returns>
        protected override  string GetSumSqlString()
        {
            // Returns only the SUM expression over sheet_amt.
            return "SUM(sheet_amt) AS sheet_amt";
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override  string GetDefaultSort()
        {
            // Sort applied when the request gives none.
            return "sheet_no asc";
        }

        #region 获取单据号列表
        /// <summary>
        /// Collects predicates for Repository.Query, with sheet_no as the sort key, descending flag
        /// false, and the given paging; total is set by that call. Query text is trimmed and
        /// matched as a substring of sheet_no.
        /// </summary>
        public List<object> QuerySheetNoList(string sheetType, string loginBranchNo, string tradeType, string query,
            int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            var sheets = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            sheets.Add(m => m.trans_no == sheetType);
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                sheets.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            // A "0000" login without area mode adds no branch predicate. Area mode limits
            // branch_flag to the granted branch list. Any other login sees only its own
            // branch_flag.
            if (loginBranchNo == "0000")
            {
                if (isArea)
                {
                    IOperGrantService opergrantSerivce = new OperGrantService();
                    List<string> branchNoList = opergrantSerivce.GetGrantBranch(string.Empty,
                        "0000", isArea, areaNo).GrantBranchNoList();
                    sheets.Add(m => branchNoList.Contains(m.branch_flag));
                }
            }
            else
            {
                sheets.Add(m => m.branch_flag == loginBranchNo);
            }
            sheets.Add(m => m.approve_flag == "1");

            IQueryable<t_wm_sheet_master> masters = Repository.Query<t_wm_sheet_master, string>(sheets, m => m.sheet_no, false, pageIndex, pageSize, out total);
            // The page returned by Repository.Query is reordered newest oper_date first before
            // conversion.
            IQueryable<t_wm_sheet_master> temp = masters.OrderByDescending(t => t.oper_date);
            List<object> sheetNoList = Convert2SheetNoDTO(temp);
            return sheetNoList;
        }

        /// <summary>
        /// 为单据编号查询服务的代码
        /// </summary>
        /// <param name="masters"></param>
        /// <returns></returns>
        public List<object> Convert2SheetNoDTO(IQueryable<t_wm_sheet_master> masters)
        {
            // Left join to customers flagged "C", so a sheet with no such customer still appears,
            // with a null name. The supcust_no member carries sup_name, not the customer number.
            var sup = from m in masters
                      join left1 in Repository.t_bd_supcust_info.Where(e => e.supcust_flag == "C") on m.supcust_no equals left1.supcust_no
                        into temp
                      from l in temp.DefaultIfEmpty()  // left join
                      select new
                      {
                          sheet_no = m.sheet_no,
                          supcust_no = l.sup_name
                      };
            // ToList runs the query and returns anonymous objects typed as object.
            var list = sup.ToList<object>();
            return list;
        }
        #endregion
    }


    /// <summary>
    /// One report row per sheet. valid_date and OPER_DATE are written to JSON through
    /// EvmetorDateTimeConverter. DATE_NUM holds the day count computed in the SQL, and ORDER_STATUS
    /// holds the CASE text rather than the numeric status.
    /// </summary>
    public class RptExpiredOrderQueryDTO : BaseReportDTO
    {
        /// <summary>
        ///  单据号码
        /// </summary>
        public String sheet_no { get; set; }

        /// <summary>
        /// 客户
        /// </summary>
        public String supcust_no { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public String SUP_NAME { get; set; }

        /// <summary>
        /// 门店代码
        /// </summary>
        public String branch_no { get; set; }


        /// <summary>
        /// 门店名称
        /// </summary>
        public String branch_name { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 超期天数
        /// </summary>
        public Int32? DATE_NUM { get; set; }


        /// <summary>
        /// 订货人姓名  
        /// </summary>
        public String ORDER_MAN { get; set; }

        /// <summary>
        /// 建档人 
        /// </summary>
        public String OPER_ID { get; set; }

        /// <summary>
        /// 建档时间  
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? OPER_DATE { get; set; }

        /// <summary>
        /// 状态  
        /// </summary>
        public String ORDER_STATUS { get; set; }

        /// <summary>
        /// 单据金额  
        /// </summary>
        public decimal? sheet_amt { get; set; }
    }
}
