/*
 * A Quartz job that runs a repurchase-plan stored procedure only while the vip_proc_his_data
 * setting is "1", then resets the setting to "0" so later firings do nothing until it is set
 * again. The repository and settings service are created once in the constructor and shared by the
 * methods.
 */
using Quartz;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    [DisallowConcurrentExecution]
    public class VipRepurchaseMarketingJob : IJob
    {
        private EvmetorRepository _repository;
        private ISysSettingService _sysSettingSrv;
        public VipRepurchaseMarketingJob()
        {
            _repository = new EvmetorRepository();
            _sysSettingSrv = new SysSettingService();
        }
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                // Errors thrown outside ProcHistoryData's own try block, such as while reading the
                // setting, are logged here so they do not reach the scheduler.
                ProcHistoryData();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
            }
        }
        public bool IsProcHistoryFuncOn()
        {
            // A missing setting defaults to "0", which counts as off.
            bool isFuncOn = "1".Equals(_sysSettingSrv.GetSystemValByVarId("vip_proc_his_data","0"));

            if (!isFuncOn)
            {
                return false;
            }

            return true;
        }
        public bool ProcHistoryData()
        {
            bool hasSuccess = false;
            if (!IsProcHistoryFuncOn())
            {
                return hasSuccess;
            }
            try
            {
                _repository.Database.ExecuteSqlCommand(@"exec pr_vip_repurchase_plan_flow_proc");
                // The flag is reset only after the procedure returns; if the procedure throws, the
                // flag stays "1" and the next firing runs it again.
                _sysSettingSrv.UpdateSystemValByVarId("vip_proc_his_data", "0");
                hasSuccess = true;
            }
            catch (Exception ex)
            {
                hasSuccess = false;
                Logger.Debug(ex);
            }
            return hasSuccess;
        }
    }
}
