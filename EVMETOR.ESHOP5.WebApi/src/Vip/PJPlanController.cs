/*
 * Serves plan sheets (t_vip_pj_plan_master with PJPlanDTO rows and PJPlanDetailDTO details)
 * through BaseInfoController and adds actions for code-detail paging, approval and stopping
 * through PJPlanAppService. Search conditions are built at two levels.
 * CreateQueryDTOWhereExpression filters PJPlanDTO rows by date range, text fields and approval
 * state, while CreateQueryEntityWhereExpression adds an exact plan_no match on the entity to what
 * the base returns. The custom actions validate their JSON, call the service with the current
 * operator and branch, and turn a false result or an exception into success = false with a
 * message.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using System.Web.Http.Controllers;
using Newtonsoft.Json.Linq;



namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 年度计划项目单
    /// </summary>
    public class PJPlanController : BaseInfoController<PJPlanDTO, PJPlanDetailDTO, t_vip_pj_plan_master>
    {
        private EVMETOR.ESHOP5.Application.GridCommonAppService _gridAS;
        private EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService _sys;
        /// <summary>
        /// Casts the base _dataAS to PJPlanAppService so the custom actions can call
        /// LoadCodeDetail, ApproveSheet and StopSheet.
        /// </summary>
        protected PJPlanAppService Service { get { return (PJPlanAppService)this._dataAS; } }
        public PJPlanController() : base(new PJPlanAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();

        }

        /// <summary>
        /// Adds ValueAddedActionFilter with key vafunc_19 around the base LoadData; the request
        /// itself is passed on unchanged.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<PJPlanDTO> LoadData(JObject data)
        {
            return base.LoadData(data);
        }

        /// <summary>
        /// 创建查询条件(非"与数据库无关"的部分)
        /// </summary>
        /// <param name="data">查询条件数据</param>
        /// <returns>查询条件集合</returns>
        ///  需要继承的业务方法有：LoadData、Query、Export、PrintData
        protected override List<Expression<Func<PJPlanDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            // Each recognised key adds at most one condition, and absent or blank keys add none,
            // so an empty request yields an empty list.
            List<Expression<Func<PJPlanDTO, bool>>> queryWhereExpressions = new List<Expression<Func<PJPlanDTO, bool>>>();
            #region " 查询条件（有限） "

            //时间范围
            if (data != null && data["beginDate"] != null && data["endDate"] != null)
            {
                // Both beginDate and endDate are needed; either one alone adds no date condition.
                // Each value is cut to its day by formatting the short date and parsing it again
                // with a fixed time. The range therefore runs from 00:00:00 of the first day to
                // 23:59:59 of the last, so a begin value at 14:30 starts at that day's midnight.
                var beginDate = data["beginDate"].ToObject<DateTime>();
                beginDate = DateTime.Parse(beginDate.ToShortDateString() + " 00:00:00");
                var endDate = data["endDate"].ToObject<DateTime>();
                endDate = DateTime.Parse(endDate.ToShortDateString() + " 23:59:59");
                queryWhereExpressions.Add(t => t.oper_date >= beginDate && t.oper_date <= endDate);
            }
            //单号
            if (data != null && data["plan_no"] != null)
            {
                // At this level plan_no is a substring match, unlike the exact match in
                // CreateQueryEntityWhereExpression. A value that is blank after Trim adds no
                // condition.
                string planNo = data["plan_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(planNo))
                {
                    queryWhereExpressions.Add(t => t.plan_no.Contains(planNo));
                }
            }
            //计划名称
            if (data != null && data["plan_name"] != null)
            {
                // plan_name, plan_memo and oper_man below follow the same rule: trim, skip when
                // blank, otherwise add a Contains match on the field of the same name.
                string plan_name = data["plan_name"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(plan_name))
                {
                    queryWhereExpressions.Add(t => t.plan_name.Contains(plan_name));
                }
            }
            //计划说明
            if (data != null && data["plan_memo"] != null)
            {
                string plan_memo = data["plan_memo"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(plan_memo))
                {
                    queryWhereExpressions.Add(t => t.plan_memo.Contains(plan_memo));
                }
            }
            //操作人
            if (data != null && data["oper_man"] != null)
            {
                string oper_man = data["oper_man"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(oper_man))
                {
                    queryWhereExpressions.Add(t => t.oper_man.Contains(oper_man));
                }
            }
            //审核
            if (data != null && data["approve_flag"] != null)
            {
                // The flag is compared after ToUpper, so "true" and "TRUE" both match. ALL and any
                // unknown value add no filter.
                string approve_flag = data["approve_flag"].ToObject<string>().Trim();
                switch (approve_flag.ToUpper())
                {
                    case "ALL":
                        break;
                    case "TRUE":
                        // The approved and unapproved cases both exclude stopped plans, so a
                        // stopped sheet shows only under STOP, whatever its approval state.
                        queryWhereExpressions.Add(t => t.is_approve == true && t.is_stop == false);
                        break;
                    case "FALSE":
                        queryWhereExpressions.Add(t => t.is_approve == false && t.is_stop == false);
                        break;
                    case "STOP":
                        queryWhereExpressions.Add(t => t.is_stop == true);
                        break;
                    default: break;
                }
            }


            #endregion
            return queryWhereExpressions;
        }

        #region " 实体对象、动作条件 "

        /// <summary>
        /// 创建查询条件(与数据库有关的部分)
        /// </summary>
        /// <param name="data">查询条件数据</param>
        /// <returns>查询条件集合</returns>
        ///  需要继承的业务方法有：LoadData、Query、Export、PrintData
        protected override List<Expression<Func<t_vip_pj_plan_master, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // Starts from the base conditions and appends an exact plan_no equality. The entity
            // query thus narrows to one plan number, while the DTO filter still matches parts of
            // it.
            var queryEntityWhereExpressions = base.CreateQueryEntityWhereExpression(data);
            #region " 查询条件（有限） "

            //单号
            if (data != null && data["plan_no"] != null)
            {
                string planNo = data["plan_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(planNo))
                {
                    queryEntityWhereExpressions.Add(t => t.plan_no == planNo);
                }
            }

            #endregion
            return queryEntityWhereExpressions;
        }

        #endregion

        /// <summary>
        /// 装在单据明细类别明细数据
        /// </summary>
        /// <param name="data">参数表</param>
        /// <returns>单据明细响应数据</returns>
        [System.Web.Http.HttpPost]
        public GridResponseDTO<PJPlanDetailCodeDTO> LoadCodeDetail([FromBody]JObject data)
        {
            // rows, page and plan_no are all required, even when loadAll is set.
            var response = new GridResponseDTO<PJPlanDetailCodeDTO>();
            try
            {
                #region " 参数验证 "

                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "rows");
                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "page");
                    return response;
                }
                if (data["plan_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "plan_no");
                    return response;
                }

                #endregion
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                // loadAll true clears both paging values to null, so rows 20 and page 2 become
                // null and null and the service receives no page or size. A missing loadAll keeps
                // the given paging.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var planNo = data["plan_no"].ToObject<string>();
                // total comes back through the out parameter and is set even when no rows are
                // returned; rows are appended only for a non-empty list.
                var listT = this.Service.LoadCodeDetail(planNo, page, rows, out var total);
                response.total = total;
                if (listT != null && listT.Any())
                {
                    response.rows.AddRange(listT);
                }
                return response;
            }
            catch (Exception e)
            {

                // Conversion errors, such as a non-numeric rows value, end up here as an
                // unsuccessful response with the exception message.
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }
        /// <summary>
        /// Wrapped by the same ValueAddedActionFilter key as LoadData; the insert itself is the
        /// base logic.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override InsertResponseDTO<PJPlanDetailDTO> Insert(JObject data)
        {
            return base.Insert(data);
        }

        #region " 审核/反审/中止  "

        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="data">单据表头ID</param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public virtual BaseResponseDTO ApproveSheet([FromBody]JObject data)
        {
            // Only entity is required. The current operator id and name and the branch number and
            // name from the base controller are passed to the service with it.
            var response = new BaseResponseDTO();
            try
            {
                #region " 参数检查 "

                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["entity"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "entity");
                    return response;
                }

                #endregion

                var entity = data["entity"].ToObject<VipFenxiaoTichengDTO>();
                string errMsg = "";
                // The service signals refusal by returning false and filling errMsg, which becomes
                // the message. On true the response is returned as it was constructed.
                var ret = this.Service.ApproveSheet(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref errMsg);
                if (!ret)
                {
                    response.success = false;
                    response.message = errMsg;
                    return response;
                }
                return response;
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }




        [System.Web.Http.HttpPost]

        public virtual BaseResponseDTO StopSheet([FromBody]JObject data)
        {
            // Uses the same checks and error handling as ApproveSheet but converts entity to
            // PJPlanDTO and calls Service.StopSheet.
            var response = new BaseResponseDTO();
            try
            {
                #region " 参数检查 "

                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["entity"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "entity");
                    return response;
                }

                #endregion

                var entity = data["entity"].ToObject<PJPlanDTO>();
                string errMsg = "";
                var ret = this.Service.StopSheet(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref errMsg);
                if (!ret)
                {
                    response.success = false;
                    response.message = errMsg;
                    return response;
                }
                return response;
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }
        #endregion
    }
}
