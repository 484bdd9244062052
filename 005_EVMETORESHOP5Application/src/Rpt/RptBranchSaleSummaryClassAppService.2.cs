using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Category-level sales summary per branch. Rows are grouped on the four-character branch
    /// prefix and B.item_clsno. Items with no t_bd_item_info row group under a null class.
    /// </summary>
    public class RptBranchSaleSummaryClassAppService : Core.BaseReportAppService<RptBranchSaleSummaryClassDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool is_show_zero = false;

            // Only a true token selects the POS-only query. A missing or false key keeps
            // so_qty/so_amt in the totals.
            if (conditions.ContainsKey("not_contain_ws") && conditions["not_contain_ws"].ToObject<bool>())
            {

                is_show_zero = conditions["not_contain_ws"].ToObject<bool>();
            }

            string sqlstr = "";
            if (is_show_zero)
            {
                // Here so_qty = pos_qty - pos_ret_qty + pos_send_qty, with nulls read as 0: 5
                // sold, 1 returned and 0 sent gives 4. so_amt skips rows where pos_amt or
                // pos_ret_amt is null, and an all-null group shows 0.
                sqlstr = @"SELECT left(A.branch_no,4) as branch_no,C.branch_name,B.item_clsno,D.item_clsname,
                              isnull(sum(isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(pos_amt - pos_ret_amt ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)  as avg_cost_amt,   
                             isnull(sum(A.avg_profit_amt),0) as avg_profit_amt
                        FROM t_da_jxc_daysum A 
	                         left join t_bd_item_info  B on   A.item_no = B.item_no
                             left join t_bd_item_cls  D on   B.item_clsno = D.item_clsno
                             left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {0} and 
                               (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0  or isnull(A.pos_send_qty,0) <> 0)
                               GROUP BY left(A.branch_no,4),C.branch_name,B.item_clsno,D.item_clsname ";


            }
            else
            {
                // Adds A.so_qty and A.so_amt to the POS figures. A null in any so_amt term removes
                // that row from the amount sum.
                sqlstr = @"SELECT left(A.branch_no,4) as branch_no,C.branch_name,B.item_clsno,D.item_clsname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(A.so_amt + pos_amt - pos_ret_amt ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)  as avg_cost_amt,   
                             isnull(sum(A.avg_profit_amt),0) as avg_profit_amt
                        FROM t_da_jxc_daysum A 
	                         left join t_bd_item_info  B on   A.item_no = B.item_no
                             left join t_bd_item_cls  D on   B.item_clsno = D.item_clsno
                             left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {0} and 
                               (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                               GROUP BY left(A.branch_no,4),C.branch_name,B.item_clsno,D.item_clsname ";

            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND A.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND B.item_clsno like @item_clsno");
            }
            // sup_no is matched with LIKE. A bracketed value arrives without %, which makes it a
            // full-number match.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND B.main_supcust like @sup_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND B.item_brand like @item_brand ");
            }
            // Rows whose branch prefix has no t_bd_branch_info row have a null branch_clsno, and
            // this filter drops them.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sb.Append(" AND C.branch_clsno like @branch_area ");
            }
            // grantBranch goes into the SQL text unchanged, both after = and inside IN(...). It
            // must already be in SQL literal form.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Only branch scoping is skipped here; the data grant below still applies.
            if (currentOperId != "1001") //系统管理员表示全部权限
            {
                if (currentBranchNo != "0000") //总部表示全部权限
                {
                    if (!string.IsNullOrEmpty(grantBranch))//设置了分店权限
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(A.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )"); // 仓库的branch_header也设置为'0000' 微商城的也算进来
                        }
                        else
                        {
                            // Full branch_no equality, not the four-character prefix.
                            sb.AppendFormat(" AND A.branch_no={0}", grantBranch);
                        }
                    }
                    else
                    {//有设置分店权限 没有分配分店资料权限
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//试图登录总部PDA看到别的仓库
                {

                    if (!string.IsNullOrEmpty(grantBranch))//设置了分店权限
                    {
                        sb.AppendFormat(" AND A.branch_no IN({0})", grantBranch);
                        sb.Append(" AND left(A.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )"); //微商城隐藏
                    }
                    else
                    {//有设置分店权限 没有分配分店资料权限
                        sb.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")//登录总部PDA
                {
                    // Only whether grantBranch is empty matters here; its value is not used.
                    if (!string.IsNullOrEmpty(grantBranch))//设置了分店权限
                    {
                        sb.Append(" AND left(A.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }
            OperRights operRights = null;

            string sqlconStr = "";
            // When the setting is on, a failed grant check returns no rows. A right type other
            // than ByBrand or ByClass adds no filter.
            bool enable = base.UsePriceDataAuthorization();
            bool ret = CheckDataGrant(currentOperId, out operRights, out sqlconStr);
            if (enable)
            {
                if (ret)
                {
                    var rightType = operRights.right_type;
                    if (rightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ByBrand)
                    {

                        // With "1", brands match the list exactly. With any other value, the first
                        // two or first one characters of the brand are matched.
                        string value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (value == "1")
                        {
                            sb.AppendFormat(" AND (B.item_brand IN({0})) ", sqlconStr);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", sqlconStr);
                        }
                    }
                    else if (rightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ByClass)
                    {
                        sb.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", sqlconStr);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }


            // The SQL literals may hold no braces besides {0}, since they are the format string.
            sqlstr = string.Format(sqlstr, sb.ToString());
            return sqlstr;
        }

        /// <summary>
        /// These sums use the SELECT aliases; rename them together.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,item_clsno";
        }

        /// <summary>
        /// Both date parameters are always added. A missing end date gives 9999-01-01. A past end
        /// date D gives D 23:59:59. An end date of today or later, given a time, gives that time.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            DateTime minTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime maxTime = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? mintimeTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (mintimeTemp.HasValue)
                {
                    minTime = mintimeTemp.Value;
                }
            }
            paras.Add(new SqlParameter("@beginDate", minTime));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? maxtimeTemp = conditions["endDate"].ToObject<DateTime?>();
                if (maxtimeTemp.HasValue)
                {
                    if (DateTime.Compare(maxtimeTemp.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        maxTime = time.Value;
                    }
                    else
                    {
                        maxTime = maxtimeTemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paras.Add(new SqlParameter("@endDate", maxTime));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string supplyNo = conditions["sup_no"].ToObject<string>().Trim();

                // "[S01]name" yields "S01", with no %, for an exact supplier match.
                if (supplyNo.IndexOf('[') == 0 && supplyNo.Contains('[') && supplyNo.Contains(']'))
                {
                    supplyNo = supplyNo.Substring(1, supplyNo.IndexOf(']') - 1);
                    paras.Add(new SqlParameter("@sup_no", supplyNo));
                }
                else
                {
                    paras.Add(new SqlParameter("@sup_no", supplyNo + "%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }

        /// <summary>
        /// True when a supplier row matches both number and flag. A null argument is compared as an
        /// empty string.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository rep = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var result = rep.Database.SqlQuery<t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no ?? ""), new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (result.Count == 0)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Property names follow the category report's SELECT aliases.
    /// </summary>
    public class RptBranchSaleSummaryClassDTO : Core.BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public decimal? so_qty { get; set; }

        public decimal? so_amt { get; set; }

        public decimal? avg_cost_amt { get; set; }

        public decimal? avg_profit_amt { get; set; }
    }
}
