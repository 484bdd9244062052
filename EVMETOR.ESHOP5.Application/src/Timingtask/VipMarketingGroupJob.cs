/*
 * Quartz job that, when a system setting allows it, refreshes the member count of every marketing
 * group. Execute calls AutoCompute, which loads all group master rows, runs the fetch procedure
 * once per group and passes the returned rows to UpdateVipCount. UpdateVipCount inserts or updates
 * one count row per group and saves it. The repository and settings service are created in the
 * constructor and shared by these methods for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Quartz;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    /// <summary>
    /// 营销贵宾分类
    /// </summary>
    [DisallowConcurrentExecution]
    public partial class VipMarketingGroupJob:IJob
    {
        private EvmetorRepository _repository;
        private ISysSettingService _sysSettingSrv;

        public VipMarketingGroupJob()
        {
            _repository = new EvmetorRepository();
            _sysSettingSrv = new SysSettingService();
        }

        /// <summary>
        /// Any error is logged and swallowed so the trigger keeps firing.
        /// </summary>
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            Logger.Debug("Qrartz: Execute VipMarketingGroupJob.");
            try
            {
                AutoCompute();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
            }
        }

        /// <summary>
        /// 会员营销贵宾分类功能是否开启
        /// </summary>
        public bool IsVipFuncOn()
        {
            // Any value other than "0" counts as switched on, unlike the exact "1" check in the
            // repurchase job.
            bool isFuncOn = !("0").Equals(_sysSettingSrv.GetSystemValByVarId("vafunc_19","0"));

            if (!isFuncOn)
            {
                return false;
            }

            return true;
        }
        public bool AutoCompute()
        {
            // Stays false when the function is off or when any group throws; it becomes true only
            // after the loop finishes every group.
            bool hasSuccess = false;

            // This check runs outside the try below, so an error while reading the setting reaches
            // Execute's catch instead of the one in this method.
            if (!IsVipFuncOn())
            {
                return hasSuccess;
            }

            // One command text is shared by all groups; only the parameter values change per
            // group.
            StringBuilder sb = new StringBuilder();
            sb.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sb.Append("  @group_no=@group_no");
            sb.Append(" ,@login_branch_no=@login_branch_no");
            sb.Append(" ,@is_area_login=@is_area_login");
            sb.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sb.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            sb.Append(" ,@is_vip_only=@is_vip_only");
            sb.Append(" ,@sale_flag=@sale_flag");
            sb.Append(" ,@sale_id=@sale_id");
            sb.Append(" ,@oper_id=@oper_id");
            sb.Append(" ,@flag=@flag");
            try
            {
                //获取全部营销贵宾分类流水信息
                List<t_vip_marketing_group_master> lgtMasters = _repository.t_vip_marketing_group_master.ToList();
                //获取是否按区域管理
                string isManageByArea = _sysSettingSrv.GetSystemValByVarId("vip_manage_by_area", "0");

                // A failure in one group ends the loop. Groups handled before it keep their saved
                // counts, and later groups are not refreshed on this run.
                foreach (var lgtMaster in lgtMasters)
                {
                    List<SqlParameter> parameters = new List<SqlParameter>();

                    // A fresh parameter list is built per group because a SqlParameter cannot
                    // belong to two commands.
                    parameters.Add(new SqlParameter("@group_no", lgtMaster.flow_id));
                    // Every group gets the same fixed login, operator and flag arguments. Only
                    // @group_no and @is_vip_manage_by_area vary with the data.
                    parameters.Add(new SqlParameter("@login_branch_no", "0000"));
                    parameters.Add(new SqlParameter("@is_area_login", "0"));
                    // Passed as read, with "0" used when the setting is missing.
                    parameters.Add(new SqlParameter("@is_vip_manage_by_area", isManageByArea));
                    parameters.Add(new SqlParameter("@current_branch_trade_type", "0"));
                    parameters.Add(new SqlParameter("@is_vip_only", "0"));
                    parameters.Add(new SqlParameter("@sale_flag", "0"));
                    parameters.Add(new SqlParameter("@sale_id", string.Empty));
                    parameters.Add(new SqlParameter("@oper_id", "1001"));
                    parameters.Add(new SqlParameter("@flag", "1"));

                    var result = _repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(sb.ToString(), parameters.ToArray());

                    // ToList runs the procedure now, so the vip list is complete before
                    // UpdateVipCount is called.
                    List<VipMarketingGroupVipsFetchResponse> vips = result.ToList();

                    // Only the number of returned rows is stored; the rows themselves are not
                    // kept.
                    UpdateVipCount(lgtMaster.flow_id, vips);
                }
                hasSuccess = true;
            }
            catch (Exception ex)
            {
                hasSuccess = false;
                // The error is logged here and not rethrown, so Execute's own catch does not see
                // it.
                Logger.Debug(ex);
            }

            return hasSuccess;
        }

        /// <summary>
        /// 刷新营销贵宾分类的会员数
        /// </summary>
        private void UpdateVipCount(decimal groupNo, List<VipMarketingGroupVipsFetchResponse> vips)
        {
            // SingleOrDefault throws if two count rows share a group_no. Through AutoCompute's
            // catch, that stops the remaining groups.
            var count = _repository.t_vip_marketing_group_vip.Where(c => c.group_no == groupNo).SingleOrDefault();
            // On the first run for a group a count row is inserted; later runs overwrite vip_count
            // and task_date.
            if (count == null)
            {
                count = new t_vip_marketing_group_vip();
                count.group_no = groupNo;
                count.task_date = DateTime.Now;
                count.vip_count = vips.Count();
                _repository.Add(count);
            }
            else
            {
                count.vip_count = vips.Count();
                count.task_date = DateTime.Now;
                _repository.Update(count);
            }
            // Save runs once per group, so each count is committed before the procedure runs for
            // the next group.
            _repository.Save();
        }
    }
}
