using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class LsPlanAppService : BaseReportAppService<VipLsPlanMasterDTO>
    {
        #region 变量
        private ISheetNoService _sheetNoSrv;
        #endregion

        #region 构造方法
        public LsPlanAppService()
        {
            _sheetNoSrv = new SheetNoService();
        }
        #endregion
        #region 重写方法
        /// <summary>
        /// 获取sql语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>获取sql语句</returns>
        protected override String GetSqlString(Dictionary<String, JToken> conditions, String currentOperId, String currentBranchNo, String currentBranchTradeType, Boolean isAreaLogin, String currentAreaNo)
        {
            // The list reports approve_flag as '0' when null or '0' and '1' otherwise, so a
            // stopped plan ('2') shows approve_flag '1' together with stop_flag '1'.
            var mysql = @" select 
								a.plan_no, a.plan_name, a.plan_memo, a.begin_date, a.end_date, 
								a.vip_type, dbo.fn_get_card_type_name(a.vip_type) as vip_type_name,  
								a.usedcert_num, 
								approve_flag = (case when a.approve_flag is null or a.approve_flag = '0' then '0' else '1' end), 
								stop_flag = (case when a.approve_flag = '2' then '1' else '0' end), 
								a.branch_flag,
								a.oper_date, a.oper_man, dbo.fn_get_oper_name(a.oper_man) as oper_man_name, 
								a.confirm_date, a.confirm_man, dbo.fn_get_oper_name(a.confirm_man) as confirm_man_name, 
								a.stop_date, a.stop_man, dbo.fn_get_oper_name(a.stop_man) as stop_man_name   
							from t_vip_ls_plan_master as a 
							where (1=1) 
								{0} ";
            var queryString = new StringBuilder();

            // Each filter clause is appended only when its key is present and not blank; GetParams
            // applies the same test, so every placeholder added here gets exactly one parameter.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim())) queryString.Append(" AND a.oper_date >= @beginDate ");
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim())) queryString.Append(" AND a.oper_date <= @endDate ");
            if (conditions.ContainsKey("plan_no") && !String.IsNullOrEmpty(conditions["plan_no"].ToObject<String>().Trim())) queryString.Append(" AND a.plan_no LIKE @plan_no");
            if (conditions.ContainsKey("plan_name") && !String.IsNullOrEmpty(conditions["plan_name"].ToObject<String>().Trim())) queryString.Append(" AND a.plan_name LIKE @plan_name");
            if (conditions.ContainsKey("oper_man") && !String.IsNullOrEmpty(conditions["oper_man"].ToObject<String>().Trim())) queryString.Append(" AND a.oper_man LIKE @oper_man");
            // approve_flag is matched with LIKE so that the value "all", turned into "%" in
            // GetParams, matches every non-null status.
            if (conditions.ContainsKey("approve_flag") && !String.IsNullOrEmpty(conditions["approve_flag"].ToObject<String>().Trim())) queryString.Append(" AND a.approve_flag LIKE @approve_flag");

            var branchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Operator "1001" skips branch filtering and sees every plan; other operators are
            // limited by the first four characters of branch_flag.
            if (currentOperId != "1001")
            {
                // An area login at branch "0000" is filtered only when GetGrantBranch returns
                // something; with an empty result no branch clause is added.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!String.IsNullOrEmpty(branchs)) queryString.Append(" AND left(a.branch_flag,4) IN(" + branchs + ")");
                }
                else if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(branchs))
                    {
                        // For a branch header, the granted value is put straight into the SQL
                        // text, so it has to be a single literal that fits both "branch_header ="
                        // and "branch_no =".
                        if (IsBranchHeader(currentBranchNo)) queryString.Append(" AND left(a.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = "+ branchs + " or (trade_type = '1' and branch_no ="+ branchs +") )");
                        else queryString.Append(" AND left(a.branch_flag,4) IN(" + branchs + ")");
                    }
                    else
                    {
                        // A non-"0000" branch with no granted branches gets a condition that is
                        // always false, so the list comes back empty.
                        queryString.Append(" AND 1=2");
                    }
                }
            }

            string strWhere = queryString.ToString();

            string strSql = string.Format(mysql, strWhere);
            return strSql;
        }

        /// <summary>
        /// Returning null means this report has no totals row.
        /// </summary>
        protected override String GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="time">当前时间</param>
        /// <returns>参数值</returns>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, Nullable<DateTime> time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            // An empty or unparseable begin date becomes 1900-01-01, so the lower bound still
            // holds.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                Nullable<DateTime> beginDate = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                DateTime dateTimeBegin = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate.HasValue) dateTimeBegin = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", dateTimeBegin));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                Nullable<DateTime> endDate = conditions["endDate"].ToObject<Nullable<DateTime>>();
                DateTime dateTimeEnd = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate.HasValue)
                {
                    // An end date of today or later is capped at the supplied time when one is
                    // given; an earlier end date is pushed to 23:59:59 so that whole day is
                    // included, e.g. 2020-03-05 becomes 2020-03-05 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue) dateTimeEnd = time.Value;
                    else dateTimeEnd = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                list.Add(new SqlParameter("@endDate", dateTimeEnd));
            }
            if (conditions.ContainsKey("plan_no") && !String.IsNullOrEmpty(conditions["plan_no"].ToObject<String>().Trim()))
            {
                // Plan number is a prefix match ("LS01" becomes "LS01%"), while plan name below
                // matches anywhere in the text.
                list.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<String>().Trim() + "%" ));
            }
            if (conditions.ContainsKey("plan_name") && !String.IsNullOrEmpty(conditions["plan_name"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@plan_name", '%' + conditions["plan_name"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_man") && !String.IsNullOrEmpty(conditions["oper_man"].ToObject<String>().Trim()))
            {
                // No wildcard is added, so LIKE on oper_man acts as an exact match unless the
                // caller sends % or _.
                list.Add(new SqlParameter("@oper_man", conditions["oper_man"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("approve_flag") && !String.IsNullOrEmpty(conditions["approve_flag"].ToObject<String>().Trim()))
            {
                String approve_flag = conditions["approve_flag"].ToObject<String>().Trim();
                if (approve_flag == "all") approve_flag = "%";
                list.Add(new SqlParameter("@approve_flag", approve_flag));
            }

            return list;
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns>排序字段</returns>
        protected override String GetDefaultSort()
        {
            // This is the default ORDER BY column list, handed over as raw column names of the
            // query above.
            return "plan_no,plan_name";
        }
        #endregion

        #region 插入
        /// <summary>
        /// 录入
        /// </summary>
        /// <param name="master">录入DTO对象</param>
        /// <returns>返回实体实例</returns>
        public VipLsPlanMasterDTO Insert(VipLsPlanMasterDTO master, Dictionary<string, object> dicQueryParams, 
            String currentOperId, String currentBranchNo, ref String error)
        {
            VipLsPlanMasterDTO resDto = new VipLsPlanMasterDTO();
            try
            {

                var entity = CreateDtoToEntity(master);
                var branchs = CreateDtoToEntityBranchs(master);
                var statistics_certs = CreateDtoToEntityStatistics(master);
                var send_certs = CreateDtoToEntitySend(master);

                using (var t = Repository.Database.BeginTransaction())
                {
                    //业务数据校验前
                    BeforeInsert(entity, branchs, statistics_certs, send_certs, currentOperId, currentBranchNo);

                    //业务数据校验
                    if (!ValidateBeforeInsert(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error))
                    {
                        t.Rollback();
                        return null;
                    }

                    //插入数据

                    if (branchs != null && branchs.Count > 0) branchs.ForEach(v => { this.Repository.t_vip_ls_plan_branch.Add(v); this.Repository.Save(); });
                    if (statistics_certs != null && statistics_certs.Count > 0) statistics_certs.ForEach(v => { this.Repository.t_vip_ls_statistics_cert.Add(v); this.Repository.Save(); });
                    if (send_certs != null && send_certs.Count > 0) send_certs.ForEach(v => { this.Repository.t_vip_ls_send_cert.Add(v); this.Repository.Save(); });

                    this.Repository.Add(entity);
                    this.Repository.Save();

                    t.Commit();
                }
                resDto = ConvertEntityToDto(entity);
                return resDto;
            }
            catch (Exception ex)
            {
                // "throw ex" resets the stack trace to this line.
                throw ex;
            }
        }

        private List<t_vip_ls_plan_branch> CreateDtoToEntityBranchs(VipLsPlanMasterDTO master)
        {
            List<t_vip_ls_plan_branch> lstEntity = new List<t_vip_ls_plan_branch>();
            if (master.branchs != null)
            {
                foreach (VipLsPlanBranchDTO dto in master.branchs)
                {
                    var entity = new t_vip_ls_plan_branch
                    {
                        plan_no = dto.plan_no,
                        branch_no = dto.branch_no
                    };
                    lstEntity.Add(entity);
                }
            }
            return lstEntity;
        }

        /// <summary>
        /// DTO转换为Entity
        /// </summary>
        /// <param name="dto">DTO对象</param>
        /// <returns>返回实体实例</returns>
        public t_vip_ls_plan_master CreateDtoToEntity(VipLsPlanMasterDTO dto)
        {
            t_vip_ls_plan_master entity = new t_vip_ls_plan_master();

            entity = new t_vip_ls_plan_master
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                vip_type = dto.vip_type,
                usedcert_num = dto.usedcert_num,
                approve_flag = dto.approve_flag,
                oper_date = dto.oper_date,
                oper_man = dto.oper_man,
                confirm_date = dto.confirm_date,
                confirm_man = dto.confirm_man,
                stop_date = dto.stop_date,
                stop_man = dto.stop_man,
                branch_flag = dto.branch_flag
                
            };

            return entity;
        }

        /// <summary>
        /// 业务数据校验前
        /// </summary>
        /// <param name="master">校验实体</param>
        protected void BeforeInsert(
            t_vip_ls_plan_master master, List<t_vip_ls_plan_branch> branchs, 
            List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs,
            String currentOperId, String currentBranchNo)
        {
            // Creation fields are always set on the server; any oper_man, approve_flag, plan_no or
            // branch_flag sent in the DTO is overwritten.
            master.oper_date = DateTime.Now;
            master.oper_man = currentOperId;
            master.approve_flag = "0";
            // The plan number comes from the sheet-number service with prefix "LS" for the current
            // branch.
            master.plan_no = _sheetNoSrv.GetSheetNo("LS", currentBranchNo);
            // branch_flag records the branch that created the plan, and the list's branch-rights
            // filter reads it.
            master.branch_flag = currentBranchNo; //经办机构赋值
            branchs.ForEach(v => { v.plan_no = master.plan_no; });
            statistics_certs.ForEach(v => { v.plan_no = master.plan_no; });
            send_certs.ForEach(v => { v.plan_no = master.plan_no; });
        }

        /// <summary>
        /// 业务数据校验
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <param name="error">错误信息</param>
        protected Boolean ValidateBeforeInsert(
            t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs, 
            List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, 
            String currentBranchNo, ref String error)
        {
            return ValidateEntity(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error);
        }
        #endregion

        #region 编辑
        /// <summary>
        /// Gives every child row the master's plan number, so rows built from a DTO carrying
        /// another or an empty number still join to the master.
        /// </summary>
        private void BeforeModify(
            t_vip_ls_plan_master master, List<t_vip_ls_plan_branch> branchs,
            List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs)
        {
            branchs.ForEach(v => { v.plan_no = master.plan_no; });
            statistics_certs.ForEach(v => { v.plan_no = master.plan_no; });
            send_certs.ForEach(v => { v.plan_no = master.plan_no; });
        }

        /// <summary>
        /// 业务数据校验
        /// </summary>
        /// <param name="entity">实体对象</param>
        /// <param name="error">错误信息</param>
        private Boolean ValidateBeforeModify(
            t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs,
            List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs,
            String currentBranchNo, ref String error)
        {
            return ValidateEntity(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error);
        }
        #endregion

        private List<t_vip_ls_send_cert> CreateDtoToEntitySend(VipLsPlanMasterDTO master)
        {
            List<t_vip_ls_send_cert> lstEntity = new List<t_vip_ls_send_cert>();
            if (master.send_certs != null)
            {
                foreach (VipLsSendCertDTO dto in master.send_certs)
                {
                    var entity = new t_vip_ls_send_cert
                    {
                        plan_no = dto.plan_no,
                        cert_code = dto.cert_code,
                        send_num = dto.send_num
                    };
                    lstEntity.Add(entity);
                }
            }
            return lstEntity;
        }

        private List<t_vip_ls_statistics_cert> CreateDtoToEntityStatistics(VipLsPlanMasterDTO master)
        {
            List<t_vip_ls_statistics_cert> lstEntity = new List<t_vip_ls_statistics_cert>();
            if (master.statistics_certs != null)
            {
                foreach (VipLsStatisticsCertDTO dto in master.statistics_certs)
                {
                    var entity = new t_vip_ls_statistics_cert
                    {
                        plan_no = dto.plan_no,
                        cert_code = dto.cert_code
                    };
                    lstEntity.Add(entity);
                }
            }
            return lstEntity;
        }

        #region 审核
        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="dtos">方案列表</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>是否成功</returns>
        public Boolean Approve(List<VipLsPlanMasterDTO> dtos, Dictionary<string,object> dicQueryParams, 
            String currentOperId, String currentBranchNo, ref String error)
        { 
            try
            {
                var entities = dtos.ConvertAll<t_vip_ls_plan_master>(v => CreateDtoToEntity(v));
                
                using (var t = Repository.Database.BeginTransaction())
                {
                    foreach (t_vip_ls_plan_master entity in entities)
                    {
                        //业务数据校验前
                        BeforeApprove(entity, currentOperId, currentBranchNo);

                        //业务数据校验
                        if (!ValidateBeforeApprove(entity, currentBranchNo, ref error))
                        {
                            t.Rollback();
                            return false;
                        }
                        //审核

                        var lstProperties = new List<Expression<Func<t_vip_ls_plan_master, Object>>>();
                        lstProperties.Add(e => e.confirm_date);
                        lstProperties.Add(e => e.confirm_man);

                        lstProperties.Add(e => e.approve_flag);

                        Repository.UpdateProperties(entity, lstProperties);
                        Repository.Save();
                    }
                    t.Commit();
                    
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown here, unlike Insert; the message goes back through
                // error.
                error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 业务数据校验前
        /// </summary>
        /// <param name="master">校验实体</param>
        private void BeforeApprove(t_vip_ls_plan_master master, String currentOperId, String currentBranchNo)
        {
            // "1" marks the plan approved; Stop later sets "2".
            master.approve_flag = "1";
            master.confirm_date = DateTime.Now;
            master.confirm_man = currentOperId;
        }
        #endregion
        #region 停用
        /// <summary>
        /// 停用
        /// </summary>
        /// <param name="dtos">方案列表</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>是否成功</returns>
        public Boolean Stop(List<VipLsPlanMasterDTO> dtos, Dictionary<string, object> dicQueryParams,
            String currentOperId, String currentBranchNo, ref String error)
        {
            try
            {
                var entities = dtos.ConvertAll<t_vip_ls_plan_master>(v => CreateDtoToEntity(v));

                using (var t = Repository.Database.BeginTransaction())
                {
                    foreach (t_vip_ls_plan_master entity in entities)
                    {
                        //业务数据校验前
                        BeforeStop(entity, currentOperId, currentBranchNo);

                        //业务数据校验
                        if (!ValidateBeforeStop(entity, ref error))
                        {
                            t.Rollback();
                            return false;
                        }
                        //停用

                        var lstProperties = new List<Expression<Func<t_vip_ls_plan_master, Object>>>();
                        lstProperties.Add(e => e.stop_date);
                        lstProperties.Add(e => e.stop_man);

                        lstProperties.Add(e => e.approve_flag);

                        Repository.UpdateProperties(entity, lstProperties);
                        Repository.Save();
                    }
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 业务数据校验前
        /// </summary>
        /// <param name="master">校验实体</param>
        private void BeforeStop(t_vip_ls_plan_master master, String currentOperId, String currentBranchNo)
        {
            // "2" is the stopped state; the list query shows it as stop_flag '1'.
            master.approve_flag = "2";
            master.stop_date = DateTime.Now;
            master.stop_man = currentOperId;
        }
        #endregion
    }
}
