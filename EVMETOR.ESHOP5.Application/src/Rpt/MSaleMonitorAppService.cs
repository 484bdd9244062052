/*
 * Fetches one row of phone sales-monitor figures from a stored procedure and maps it onto
 * MSaleMonitorDTO. The _Prj procedure is used instead when the operator has the project role. The
 * DTO also computes vip_profit_rate from two of the returned amounts.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class MSaleMonitorAppservice : BaseAppService
    {
        public virtual MSaleMonitorDTO Query(string currentOperId,string branch_no)
        {
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("oper_id",System.Data.SqlDbType.VarChar),
                new SqlParameter("branch_no", System.Data.SqlDbType.VarChar)
            };
            param[0].Value = currentOperId;
            if (string.IsNullOrWhiteSpace(branch_no))
            {
                param[1].Value = DBNull.Value;
            }
            else
            {
                // An empty or blank branch_no is sent as DBNull. Otherwise it becomes a prefix
                // pattern; for example, '01' becomes '01%'.
                param[1].Value = branch_no + "%";
            }
            string sql = "exec pr_phone_sale_monitor @oper_id,@branch_no";
            bool isProject = base.IsProjectRole(currentOperId);
            if (isProject)
            {
                sql = "exec pr_phone_sale_monitor_Prj @oper_id,@branch_no";
            }
            var query = Repository.Database.SqlQuery<MSaleMonitorDTO>(sql, param);
            var list = query.ToList();
            // Only the first returned row is used, so the procedure must return at least one row
            // or the indexer throws.
            return list[0];
        }
    }

    public class MSaleMonitorDTO : BasePhoneReportDTO
    {
        public decimal? pay_amount { get; set; }

        public decimal? profit_amt { get; set; }

        public decimal? profit_rate { get; set; }
        public decimal? all_sheet_cnt { get; set; }

        public decimal? vip_sheet_cnt { get; set; }

        public decimal? vip_sheet_rate { get; set; }


        public decimal? avg_sheet_cnt { get; set; }
         /// <summary>
        /// VIP贡献毛利
        /// </summary>
        public decimal? vip_profit_amt { get; set; }

        /// <summary>
        /// VIP贡献比例
        /// </summary>
        public decimal? vip_profit_rate
        {
            get
            {
                // Returns 0 when either the VIP profit or the total profit is exactly 0, which
                // also keeps the division below from dividing by zero. When both are set and
                // non-zero, their ratio is returned; for example, 30 / 120 = 0.25. If either is
                // null, the result is null.
                if(vip_profit_amt==0 && vip_profit_amt != null)
                {
                    return 0;
                }
                if(profit_amt==0 && profit_amt != null)
                {
                    return 0;
                }
                if(vip_profit_amt != null && profit_amt != null)
                {
                    return vip_profit_amt/profit_amt;
                }
                return null;
            }
        }

        /// <summary>
        /// 环比增长
        /// </summary>
        public decimal? ring_radio { get; set; }

        /// <summary>
        /// 同比增长
        /// </summary>
        public decimal? prev_month_radio { get; set; }
    }
}
