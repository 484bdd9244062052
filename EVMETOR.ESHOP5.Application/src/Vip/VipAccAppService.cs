using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员积分清零
    /// </summary>
    public class VipAccAppService : BaseAppService
    {
        /// <summary>
        /// 清零发卡门店(前缀)与会员类型内会员的当前积分：每个会员记一笔扣减流水(积分清零)，
        /// 扣减积分记为累计积分，两者在一个事务内完成；门店为空时不限门店，类型为空时不限类型
        /// </summary>
        public void ClearPoint(string branchNo, List<string> typeNos, VipAccClearProgressDTO progress)
        {
            progress.request_id = Guid.NewGuid().ToString("N");
            progress.running = true;
            progress.last_time = DateTime.Now;
            List<SqlParameter> paras = new List<SqlParameter>
            {
                new SqlParameter("@flow_no", "JFQL" + DateTime.Now.ToString("yyyyMMddHHmmss")),
                new SqlParameter("@oper_id", progress.oper_id ?? string.Empty),
                new SqlParameter("@oper_date", DateTime.Now)
            };
            string where = " where isnull(acc_num,0)-isnull(dec_num,0)<>0";
            if (!string.IsNullOrEmpty(branchNo))
            {
                where += " and branch_no like @branch_no";
                paras.Add(new SqlParameter("@branch_no", branchNo + "%"));
            }
            if (typeNos != null && typeNos.Count > 0)
            {
                where += " and card_type in (" + string.Join(",", typeNos.Select((t, i) => "@type" + i)) + ")";
                paras.AddRange(typeNos.Select((t, i) => new SqlParameter("@type" + i, t)));
            }
            try
            {
                progress.total_num = Repository.Database.SqlQuery<int>("select count(1) from t_rm_vip_info" + where,
                    paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).FirstOrDefault();
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    Repository.Database.ExecuteSqlCommand("insert into t_rm_vip_acclist(flow_no, card_id, card_no, card_type, branch_no, db_flag, acc_num, remain_acc, oper_des, oper_type, oper_id, ope_date, memo)"
                        + " select @flow_no, card_id, card_no, card_type, branch_no, 1, -(isnull(acc_num,0)-isnull(dec_num,0)), 0, '积分清零', '1', @oper_id, @oper_date, '' from t_rm_vip_info" + where,
                        paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray());
                    progress.progress_val = Repository.Database.ExecuteSqlCommand("update t_rm_vip_info set dec_num=isnull(acc_num,0), modify_oper=@oper_id, modify_date=@oper_date" + where,
                        paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray());
                    transaction.Commit();
                }
                progress.success = true;
                progress.message = string.Format("积分清零完成，共处理{0}个会员！", progress.progress_val);
            }
            catch (Exception ex)
            {
                progress.success = false;
                progress.message = "积分清零失败：" + ex.Message;
            }
            finally
            {
                progress.running = false;
                progress.last_time = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// 积分清零的处理进度(同一时刻只有一个操作员在处理)
    /// </summary>
    public class VipAccClearProgressDTO
    {
        public string request_id { get; set; }
        public string oper_id { get; set; }
        public string login_branch { get; set; }
        public string computer_name { get; set; }
        public bool running { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public int progress_val { get; set; }
        public int total_num { get; set; }
        public DateTime last_time { get; set; }

        /// <summary>
        /// 回到空闲状态
        /// </summary>
        public void Reset()
        {
            request_id = null;
            oper_id = null;
            login_branch = null;
            computer_name = null;
            running = false;
            success = false;
            message = null;
            progress_val = 0;
            total_num = 0;
            last_time = DateTime.MinValue;
        }
    }
}
