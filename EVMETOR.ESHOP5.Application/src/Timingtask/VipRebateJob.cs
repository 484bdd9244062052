/*
 * A Quartz job that runs the rebate stored procedure twice on one repository, first with 'A' and
 * then with 'L' as its last argument; the log messages label these as the stored-value rebate and
 * the gift coupon rebate. DisallowConcurrentExecution keeps Quartz from starting this job again
 * while a run is still going.
 */
using System;
using Quartz;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    /// <summary>
    /// 储值返利
    /// </summary>
    [DisallowConcurrentExecution]
    public class VipRebateJob : IJob
    {
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            // Execute has no await, so the whole job runs synchronously inside this call.
            DoWork();
        }

        /// <summary>
        /// 储值返利
        /// </summary>
        private void DoWork()
        {
            Logger.Debug(">>自动储值返利开始");
            EvmetorRepository repository = new EvmetorRepository();
            // The raised command timeout covers both procedure calls, since they share this
            // repository.
            repository.Database.CommandTimeout = 1800;
            //储值返利
            try
            {
                repository.Database.ExecuteSqlCommand("exec dbo.pr_vip_save_rebate_cert '0', '', '1001', '0000', 'A'");
            }
            catch (Exception e)
            {
                Logger.Debug("自动储值返利异常");
                Logger.Error(e);
            }


            //礼券返利
            Logger.Debug("自动礼券返利开始");
            // Each call has its own try block, so a failure in the first is logged and the second
            // still runs.
            try
            {
                repository.Database.ExecuteSqlCommand("exec dbo.pr_vip_save_rebate_cert '0', '', '1001', '0000', 'L'");
            }
            catch (Exception e)
            {
                Logger.Debug("自动礼券返利异常");
                Logger.Error(e);
            }
            Logger.Debug("<<自动礼券返利结束");
        }
    }
}
