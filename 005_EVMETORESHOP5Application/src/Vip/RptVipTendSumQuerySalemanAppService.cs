using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipTendSumQuerySalemanAppService : BaseReportAppService<RptVipTendSumQuerySalemanDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId ,string currentBranchNo ,string  currentBranchTradeType ,bool isAreaLogin ,string currentAreaNo)
        {
            string template = @"
SELECT  
        a.branch_no ,
        d.branch_name ,
        f.sale_man_id ,
        sale_man = isnull(c.sale_name,''),
        num1=sum(e.num1),
        tc=sum(e.num1) * (CASE when CONVERT(DECIMAL(16,2),@tc) > 0.0 then CONVERT(DECIMAL(16,2),@tc) else isnull(c.return_rate,0) end) 
FROM    t_rm_tend_add_detail a ,
        t_bd_branch_info d ,
        t_rm_tend_vip_conver_detail e ,
        t_rm_tend_vip_conver_master f 
        left join t_rm_saleman c on c.sale_id = f.sale_man_id 
{0}
group by a.branch_no,d.branch_name,f.sale_man_id,isnull(c.sale_name,''),c.return_rate
";


            StringBuilder where = new StringBuilder();
            where.Append(" AND e.sheet_no = a.flow_no");
            where.Append(" AND e.item_no = a.item_no");
            where.Append(" AND e.sheet_no = f.sheet_no");
            where.Append(" AND a.branch_no = d.branch_no");


            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date <= @endDate ");
            }

             if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND f.sale_man_id LIKE @sale_man");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.branch_no LIKE @branch_no");
            }


            if (currentOperId != "1001")
            {                
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    where.Append(" and( c.sale_id = @sale_id ) ");
                }
                else if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") != "1")
                {
                    string where2 = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                    if ((currentBranchNo != "0000" || currentBranchNo == "0000" && isAreaLogin != false))
                    {
                        if (!string.IsNullOrEmpty(where2))
                        {
                            where.Append(" AND left(a.branch_no,4) IN(" + where2 + ")");
                        }
                        else
                        {
                            where.Append(" AND 1=2");
                        }
                    }
                }
            }

            var whereStr = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            var sql = string.Format(template, whereStr);

            return sql;
        }

        protected override string GetSumSqlString()
        {
            return "SUM(num1) AS num1,SUM(tc) AS tc";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                {
                    beginDate = beginTime.Value;
                }
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("tc") && !string.IsNullOrEmpty(conditions["tc"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@tc", conditions["tc"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                parms.Add(new SqlParameter("@sale_id", (conditions.ContainsKey("sale_id") && conditions["sale_id"] != null) ? conditions["sale_id"].ToString() : ""));
            }

            return parms;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no desc";
        }
    }

    public class RptVipTendSumQuerySalemanDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sale_man_id { get; set; }
        public string sale_man { get; set; }
        public decimal? num1  { get; set; }
        public decimal? tc { get; set; }
    }
}
