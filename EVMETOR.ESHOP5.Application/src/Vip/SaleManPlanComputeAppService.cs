/*
 * Runs the sales-person plan computation for one sales person, branch, month and operator by
 * calling the stored procedure pr_sale_man_plan_compute. Failure is reported through a bool and an
 * out message.
 */
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SaleManPlanComputeAppService : BaseAppService
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        public SaleManPlanComputeAppService()
            : base()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }
        /// <summary>
        /// Returns true with an empty message on success. Any exception is caught, including a date
        /// string that DateTime.Parse cannot read; its full text goes to message and false is
        /// returned.
        /// </summary>
        public bool Compute(string date, string branch,string saleId,string operId, out string message)
        {
            message = string.Empty;
            try
            {
                var parms = new SqlParameter[] { new SqlParameter("@sale_id", System.Data.SqlDbType.VarChar),
                    new SqlParameter("@branch_no", System.Data.SqlDbType.VarChar),
                    new SqlParameter("@year", System.Data.SqlDbType.VarChar),
                    new SqlParameter("@month", System.Data.SqlDbType.VarChar),
                    new SqlParameter("@oper_id", System.Data.SqlDbType.VarChar)
                };

                // Only the year and month of the date are used; the day is ignored.
                DateTime dateMonth = DateTime.Parse(date);
                string year = dateMonth.Year.ToString();
                string month = dateMonth.Month.ToString();
                // Zero-pads the month to two characters: 3 becomes "03", while 11 stays "11".
                if (month.Length < 2)
                {
                    month = "0" + month;
                }
                parms[0].Value = saleId;
                parms[1].Value = branch;
                parms[2].Value = year;
                parms[3].Value = month;
                parms[4].Value = operId;

                // DoNotEnsureTransaction stops Entity Framework from wrapping the call in a
                // transaction of its own.
                Repository.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "exec pr_sale_man_plan_compute @sale_id,@branch_no,@year,@month,@oper_id",parms);
            }
            catch (Exception ex)
            {
                message = ex.ToString();
                return false;
            }
            return true;
        }
    }
}
