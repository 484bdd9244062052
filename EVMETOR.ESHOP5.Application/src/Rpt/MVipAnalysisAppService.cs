/*
 * Fetches one row of phone VIP analysis figures from a stored procedure and maps it onto
 * MVipAnalysisDTO. The _prj procedure is used instead when the operator has the project role.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class MVipAnalysisAppservice : BaseAppService
    {
        public virtual MVipAnalysisDTO Query(string currentOperId, string branch_no, string dateType)
        {
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("oper_id",System.Data.SqlDbType.VarChar),
                new SqlParameter("branch_no", System.Data.SqlDbType.VarChar),
                new SqlParameter("dateType",System.Data.SqlDbType.VarChar)
            };
            param[0].Value = currentOperId;
            // branch_no and dateType are passed through unchanged, with no prefix pattern and no
            // DBNull handling, unlike the sales-monitor query.
            param[1].Value = branch_no;
            param[2].Value = dateType;
            string sql = "exec pr_phone_vip_analysis @oper_id,@branch_no,@dateType";
            bool isProject = base.IsProjectRole(currentOperId);
            if (isProject)
            {
                sql = "exec pr_phone_vip_analysis_prj @oper_id,@branch_no,@dateType";
            }
            var query = Repository.Database.SqlQuery<MVipAnalysisDTO>(sql, param);
            var list = query.ToList();
            // Only the first row is returned, so an empty result makes the indexer throw.
            return list[0];
        }
    }

    public class MVipAnalysisDTO : BasePhoneReportDTO
    {
        public decimal? new_vip { get; set; }
        public decimal? vip_pay { get; set; }
        public decimal? newvip_pay { get; set; }
        public decimal? recharge_amt { get; set; }
        public decimal? consume_amt { get; set; }
        public decimal? newconsume_amt { get; set; }
    }
}
