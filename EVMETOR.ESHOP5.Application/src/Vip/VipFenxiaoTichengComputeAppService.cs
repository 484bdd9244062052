/*
 * Runs the distribution-commission calculation and stores its two scheduling settings. Compute
 * passes a card type, branch, date range and cup range to the stored procedure
 * pr_vip_fa_plan_compute. SaveSetting inserts or updates the t_sys_system rows FXComputTime and
 * FXConsumeAfterDay, then commits both with one SaveChanges call. Both methods catch every
 * exception, put its full text in message and return false; on success they return true with an
 * empty message.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain;


namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 普通会员分销提成方案业务处理类 [appService]
    /// </summary>
    public class VipFenxiaoTichengComputeAppService : BaseAppService
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        public VipFenxiaoTichengComputeAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        #region 处理BaseInfoAppService

        /// <summary>
        /// 提成计算
        /// </summary>
        /// <param name="card_type"></param>
        /// <param name="branch"></param>
        /// <param name="begin_date"></param>
        /// <param name="end_date"></param>
        /// <param name="cup_range"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool Compute(string card_type, string branch, string begin_date, string end_date, string cup_range, out string message)
        {
            // message is set first so that it is empty on the success path.
            message = string.Empty;

            try
            {
                SqlParameter[] psUp = new SqlParameter[] { 
                        new SqlParameter("@card_type",System.Data.SqlDbType.VarChar), 
                        new SqlParameter("@branch_no",System.Data.SqlDbType.VarChar), 
                        new SqlParameter("@begin_date",System.Data.SqlDbType.DateTime), 
                        new SqlParameter("@end_date",System.Data.SqlDbType.DateTime),
                        new SqlParameter("@cup_range",System.Data.SqlDbType.VarChar)
                    };
                // DateTime.Parse throws on unparseable text; the catch below turns that into a
                // false result.
                DateTime b = DateTime.Parse(begin_date), e = DateTime.Parse(end_date),
                         dtMin = new DateTime(1753, 1, 1);
                // SQL Server datetime cannot hold values before 1753-01-01, so earlier dates are
                // raised to that minimum. For example, DateTime.MinValue becomes 1753-01-01.
                if (b < dtMin)
                {
                    b = dtMin;
                }
                if (e < dtMin)
                {
                    e = dtMin;
                }
                psUp[0].Value = card_type;
                psUp[1].Value = branch;
                psUp[2].Value = b;
                psUp[3].Value = e;
                psUp[4].Value = cup_range;
                // The parameter names in the command text must match the names in psUp. Any error
                // raised by the procedure reaches the catch block below.
                base.Repository.Database.ExecuteSqlCommand("exec pr_vip_fa_plan_compute @card_type,@branch_no,@begin_date,@end_date,@cup_range", psUp);
            }
            catch (Exception e)
            {
                message = e.ToString();
                return false;
            }

            return true;
        }

        public bool SaveSetting(Dictionary<string, string> data, out string message)
        {
            message = string.Empty;
            try
            {
                // data must contain both the "FXComputTime" and "FXConsumeAfterDay" keys. A
                // missing key throws KeyNotFoundException, which is caught before SaveChanges, so
                // nothing is saved.
                t_sys_system vethod = base.Repository.t_sys_system.Where(p => p.sys_var_id.Equals("FXComputTime")).FirstOrDefault();
                // When the row is missing, a new one is added with flag "1" and a description.
                // Otherwise the row from the query above gets the new value.
                if (base.Repository.t_sys_system.Where(p => p.sys_var_id.Equals("FXComputTime")).FirstOrDefault() == null)
                {
                    t_sys_system sys = new t_sys_system();
                    sys.sys_var_id = "FXComputTime";
                    sys.sys_var_value = data["FXComputTime"].ToString();
                    sys.sys_ver_flag = "1";
                    sys.sys_var_desc = "分销提成设置每天开始计算的时间";
                    base.Repository.Add<t_sys_system>(sys);
                }
                else
                {
                    vethod.sys_var_value = data["FXComputTime"].ToString();
                    base.Repository.Update<t_sys_system>(vethod);
                }

                // Same insert-or-update pattern for the number of days after which members may
                // claim commission.
                t_sys_system csceiver = base.Repository.t_sys_system.Where(p => p.sys_var_id.Equals("FXConsumeAfterDay")).FirstOrDefault();
                if (base.Repository.t_sys_system.Where(p => p.sys_var_id.Equals("FXConsumeAfterDay")).FirstOrDefault() == null)
                {
                    t_sys_system sys = new t_sys_system();
                    sys.sys_var_id = "FXConsumeAfterDay";
                    sys.sys_var_value = data["FXConsumeAfterDay"].ToString();
                    sys.sys_ver_flag = "1";
                    sys.sys_var_desc = "多少天可领取会员提成金额";
                    base.Repository.t_sys_system.Add(sys);
                }
                else
                {
                    csceiver.sys_var_value = data["FXConsumeAfterDay"].ToString();
                    base.Repository.Update<t_sys_system>(csceiver);
                }
                // Both settings are committed together; an exception on either one leaves both
                // unsaved.
                base.Repository.SaveChanges();
            }
            catch (Exception e)
            {
                message = e.ToString();
                return false;
            }
            return true;
        }
        #endregion
    }
}
