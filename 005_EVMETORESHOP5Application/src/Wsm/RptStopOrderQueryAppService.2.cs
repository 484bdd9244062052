using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent.DataContract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptStopOrderQueryAppService : BaseReportAppService<RptStopOrderQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //销货单报表根据销货单状态显示不同中文
            var sqlString = @" 
              select  
                 	t_wm_sheet_master.sheet_no, 
                 	t_wm_sheet_master.supcust_no,
                 	sup_name=(select top 1 sup_name from t_bd_supcust_info where supcust_no=t_wm_sheet_master.supcust_no),
                 	t_wm_sheet_master.order_man,   
                 	order_manname=(select top 1 oper_name from t_sys_operator where oper_id=t_wm_sheet_master.order_man), 
                 	t_wm_sheet_master.oper_id,
                 	oper_name=(select top 1 oper_name from t_sys_operator where oper_id=t_wm_sheet_master.oper_id), 
                 	t_wm_sheet_master.confirm_man, 
                 	confirm_manname=(select top 1 oper_name from t_sys_operator where oper_id=t_wm_sheet_master.confirm_man),
                 	t_wm_sheet_master.valid_date, 
                 	t_wm_sheet_master.oper_date, 
                 	t_wm_sheet_master.work_date,   
                 	--t_wm_sheet_master.order_status, 
                 	t_wm_sheet_master.branch_no,    
                 	branch_name=(select top 1 branch_name from t_bd_branch_info where branch_no=t_wm_sheet_master.branch_no),
                 	t_wm_sheet_master.approve_flag, 
                 	--isnull(t_wm_sheet_master.paid_amt,0) as paid_amt,
                 	isnull(t_wm_sheet_master.sheet_amt,0 ) as sheet_amt, 
                     (case t_wm_sheet_master.order_status when '0' then '未出货' when '1' then '部分出货' when '2' then '已完成' when '3' then '已终止' end) as order_status,  
                 	t_wm_sheet_master.memo 
                 from  t_wm_sheet_master 
            {0}";
            var wherestring = new StringBuilder();
            // Only status '3' is listed; the CASE below labels it 已终止, so every row shows that
            // label.
            wherestring.Append(" AND t_wm_sheet_master.order_status = '3'");
            //只显示销货单
            wherestring.Append(" AND t_wm_sheet_master.trans_no = 'SS'");
            // These five checks must match the ones in GetParams exactly, or the SQL gets a
            // placeholder without a parameter, or a parameter without a placeholder.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wherestring.Append(" AND t_wm_sheet_master.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wherestring.Append(" AND t_wm_sheet_master.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                wherestring.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                wherestring.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                wherestring.Append(" AND t_wm_sheet_master.sheet_no like @sheet_no");
            }

            // grantbranch is put into the SQL text as it is, so it must already be in quoted
            // literal or list form. Branches are compared on their first four characters.
            string grantbranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch filter at all.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        // A header branch sees the branches it heads, plus its own branch when
                        // that has trade_type '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            wherestring.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranch + " or (trade_type = '1' and branch_no =" + grantbranch + ") )");
                        }
                        else
                        {
                            // A non-header branch sees only its own four-character branch prefix.
                            wherestring.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantbranch);
                        }
                    }
                    else
                    {
                        // No granted branch means no rows, not all rows.
                        wherestring.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        wherestring.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantbranch + ")");
                        wherestring.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        wherestring.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        // A 0000 login without area sees branches with header '0000' that are not
                        // trade_type '1'. grantbranch only decides whether any rows show.
                        wherestring.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        wherestring.Append(" AND 1=2");
                    }
                }
            }

            // The status and trans_no filters are always appended, so WHERE is always present. 1=1
            // lets every clause begin with AND.
            var whereString = wherestring.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherestring.ToString()) : "";
            var resultString = string.Format(sqlString, whereString);
            return resultString;
        }

        protected override string GetSumSqlString()
        {
            // Sums the sheet_amt alias, which isnull already turns into 0 for missing amounts.
            return "SUM(sheet_amt) AS sheet_amt";
        }

        protected override string GetDefaultSort()
        {
            return "sheet_no asc";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used only if the non-empty text converts to null.
                DateTime begin = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    begin = beginDate.Value;
                }
                ps.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with a time given, ends at that time. An
                    // earlier end date is stretched to 23:59:59 of that day, e.g. a day at
                    // 00:00:00 becomes that day at 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                ps.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes a prefix match, e.g. "01" matches "0101".
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            return ps;
        }
        /// <summary>
        /// 查询单据号下拉列表
        /// </summary>
        public List<object> QuerySheetNoList(string sheetType, string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            List<Expression<Func<t_wm_sheet_master, bool>>> conditions = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            conditions.Add(m => m.trans_no == sheetType);
            // query must not be null, because Trim is called on it. Blank text adds no number
            // filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                conditions.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            //门店过滤
            if (loginBranchNo == "0000")
            {
                if (isArea)
                {

                    IOperGrantService _operGrantService = new OperGrantService();
                    var branchNoList = _operGrantService.GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();
                    // Area logins see only sheets whose branch_flag is in the granted list.
                    conditions.Add(m => branchNoList.Contains(m.branch_flag));
                }
            }
            else
            {
                conditions.Add(m => m.branch_flag == loginBranchNo);
            }
            conditions.Add(m => m.approve_flag == "1");//过账
            // Paging and total come from Repository.Query. OrderByDescending then orders the
            // returned rows by oper_date.
            var sheets = Repository.Query(conditions, p => p.sheet_no, false, pageIndex, pageSize, out total).OrderByDescending(t => t.oper_date);
            return Convert2SheetNoDTO(sheets);


        }

        public List<object> Convert2SheetNoDTO(IQueryable<t_wm_sheet_master> masters)
        {
            // Left join: sheets without a matching "C" customer still appear, with a null name.
            // The supcust_no field holds the customer name, not the code.
            var q = from m in (masters)
                    join t1 in Repository.t_bd_supcust_info.Where(e => e.supcust_flag == "C") on m.supcust_no equals t1.supcust_no into left1
                    from l in left1.DefaultIfEmpty()
                    select new { sheet_no = m.sheet_no, supcust_no = l.sup_name };
            return q.ToList<object>();
        }
    }





    public class RptStopOrderQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 单据号码
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string sup_name { get; set; }

        //门店编码
        public string branch_no { get; set; }

        //门店名称
        public string branch_name { get; set; }

        //订货人
        public string order_man { get; set; }
        //订货人姓名
        public string order_manname { get; set; }

        /// <summary>
        /// 有效日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        //确认人
        public string confirm_manname { get; set; }

        //制作人
        public string oper_name { get; set; }
        //制作人
        public string oper_id { get; set; }

        //制作日期
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        //订单状态
        public string order_status { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 交货日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

}
