using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 异常交易明细：期间内按小票汇总销售流水（退货为负），列出客单金额低于预警下限或高于预警上限的小票。
    /// 预警上下限存放在系统参数 unusual_sale_min_amt / unusual_sale_max_amt，未设置时不限。
    /// </summary>
    public class RptUnusualSaleFlowService : BaseReportAppService<RptUnusualSaleFlowDTO>
    {
        private const string MinVarId = "unusual_sale_min_amt";
        private const string MaxVarId = "unusual_sale_max_amt";

        /// <summary>GetSqlString 所取的授权门店（null 为不限），GetParams 逐个作参数 @grant_branch0 …</summary>
        private List<string> _grantBranches;

        /// <summary>
        /// 保存客单价预警上下限
        /// </summary>
        public bool SetSystemConfig(decimal min, decimal max)
        {
            SysSettingSrv.SetSystemValByVarId(MinVarId, min.ToString());
            SysSettingSrv.SetSystemValByVarId(MaxVarId, max.ToString());
            return true;
        }

        /// <summary>
        /// 客单价预警上下限（未设置为 null）
        /// </summary>
        public object GetSystemConfig()
        {
            return new { min = ConfigAmount(MinVarId), max = ConfigAmount(MaxVarId) };
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder where = new StringBuilder("WHERE a.oper_date >= @beginDate AND a.oper_date <= @endDate");
            if (!string.IsNullOrEmpty(ConditionString(conditions, "branch_no")))
            {
                where.Append(" AND a.branch_no LIKE @branch_no");
            }
            _grantBranches = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (_grantBranches != null)
            {
                where.Append(_grantBranches.Count == 0 ? " AND 1 = 2"
                    : string.Format(" AND LEFT(a.branch_no, 4) IN ({0})", string.Join(",", _grantBranches.Select((b, i) => "@grant_branch" + i))));
            }
            StringBuilder limit = new StringBuilder();
            if (ConfigAmount(MinVarId).HasValue)
            {
                limit.Append("f.sale_money < @min_amt");
            }
            if (ConfigAmount(MaxVarId).HasValue)
            {
                limit.Append(limit.Length > 0 ? " OR " : string.Empty).Append("f.sale_money > @max_amt");
            }
            return string.Format(@"SELECT f.branch_no, b.branch_name, f.flow_no, f.oper_date, f.oper_id, o.oper_name, f.card_id, f.sale_qnty, f.sale_money
FROM (
  SELECT LEFT(a.branch_no, 4) AS branch_no, a.flow_no, MIN(a.oper_date) AS oper_date, MAX(a.oper_id) AS oper_id, MAX(a.card_id) AS card_id,
  SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) AS sale_qnty,
  SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) AS sale_money
  FROM t_rm_saleflow a WITH(NOLOCK)
  {0}
  GROUP BY LEFT(a.branch_no, 4), a.flow_no
) f
LEFT JOIN t_bd_branch_info b WITH(NOLOCK) ON b.branch_no = f.branch_no
LEFT JOIN t_sys_operator o WITH(NOLOCK) ON o.oper_id = f.oper_id
{1}", where, limit.Length > 0 ? "WHERE " + limit : string.Empty);
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pars = base.GetParams(conditions, time);
            decimal? min = ConfigAmount(MinVarId);
            decimal? max = ConfigAmount(MaxVarId);
            if (min.HasValue)
            {
                pars.Add(new SqlParameter("@min_amt", min.Value));
            }
            if (max.HasValue)
            {
                pars.Add(new SqlParameter("@max_amt", max.Value));
            }
            if (_grantBranches != null)
            {
                pars.AddRange(_grantBranches.Select((b, i) => new SqlParameter("@grant_branch" + i, b)));
            }
            return pars;
        }

        protected override string GetSumSqlString()
        {
            return "SUM(sale_qnty) AS sale_qnty, SUM(sale_money) AS sale_money";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no, oper_date";
        }

        private decimal? ConfigAmount(string varId)
        {
            decimal value;
            return decimal.TryParse(SysSettingSrv.GetSystemValByVarId(varId, null), out value) ? value : (decimal?)null;
        }
    }
}
