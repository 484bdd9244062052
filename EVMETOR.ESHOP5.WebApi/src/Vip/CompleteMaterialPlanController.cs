/*
 * Serves the complete-material plan over Web API by adding plan-specific filtering,
 * certificate-detail paging and approve/stop actions to the generic BaseInfoController flow.
 * Listing and insert go through the base class, which calls back into the two
 * CreateQuery…WhereExpression overrides to turn request JSON into predicates. The custom actions
 * check their JSON keys, then call the CompleteMaterialPlanAppService supplied in the constructor,
 * reaching it through fxAS. They pass the current operator and branch along. A false result from
 * the service, or any exception, becomes success = false with a message on the response instead of
 * an HTTP error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class CompleteMaterialPlanController : BaseInfoController<CompleteMaterialPlanDTO, CompleteMaterialPlanDetailDTO, t_vip_ws_plan_master>
    {
        /// <summary>
        /// Casts the base's _dataAS with "as", so it yields null rather than throwing if that
        /// object is not a CompleteMaterialPlanAppService.
        /// </summary>
        protected CompleteMaterialPlanAppService fxAS
        {
            get
            {
                return _dataAS as CompleteMaterialPlanAppService;
            }
        }

        /// <summary>
        /// The service created here is the one the base class holds and fxAS casts back.
        /// </summary>
        public CompleteMaterialPlanController()
            : base(new CompleteMaterialPlanAppService())
        {
        }

        /// <summary>
        /// The override adds nothing but the value-added filter attribute "vafunc_19"; the work
        /// stays in the base class.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<CompleteMaterialPlanDTO> LoadData(JObject data)
        {
            return base.LoadData(data);
        }

        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override InsertResponseDTO<CompleteMaterialPlanDetailDTO> Insert(JObject data)
        {
            return base.Insert(data);
        }

        /// <summary>
        /// Each key that is present and non-blank adds one predicate. Missing keys add none, and
        /// null data returns an empty list.
        /// </summary>
        protected override List<Expression<Func<CompleteMaterialPlanDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            List<Expression<Func<CompleteMaterialPlanDTO, bool>>> lisWhere = new List<Expression<Func<CompleteMaterialPlanDTO, bool>>>();
            if (data != null && data["beginDate"] != null && data["endDate"] != null)
            {
                // The date filter applies only when both beginDate and endDate are present; either
                // one alone is ignored.
                DateTime beginDate = data["beginDate"].ToObject<DateTime>();
                // Formatting to a short date and parsing back drops the time, so a begin value of
                // 15:30 becomes 00:00:00 that day and an end value of 09:10 becomes 23:59:59 that
                // day.
                beginDate = DateTime.Parse(beginDate.ToShortDateString() + " 00:00:00");
                DateTime endDate = data["endDate"].ToObject<DateTime>();
                endDate = DateTime.Parse(endDate.ToShortDateString() + " 23:59:59");
                lisWhere.Add(t => t.oper_date >= beginDate && t.oper_date <= endDate);
            }
            if (data != null && data["plan_no"] != null)
            {
                string plan_no = data["plan_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(plan_no))
                {
                    // Matches on a substring, while the entity filter below needs an exact
                    // plan_no.
                    lisWhere.Add(t => t.plan_no.Contains(plan_no));
                }
            }
            if (data != null && data["plan_name"] != null)
            {
                string plan_name = data["plan_name"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(plan_name))
                {
                    lisWhere.Add(t => t.plan_name.Contains(plan_name));
                }
            }
            if (data != null && data["oper_id"] != null)
            {
                string oper_id = data["oper_id"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(oper_id))
                {
                    lisWhere.Add(t => t.oper_id.Contains(oper_id));
                }
            }

            if (data != null && data["plan_status"] != null)
            {
                string plan_status = data["plan_status"].ToObject<string>().Trim();


                // Compared after ToUpper, so "stop" and "Stop" both match. "ALL" and unknown
                // values add no filter.
                switch (plan_status.ToUpper())
                {
                    case "ALL":
                        break;

                    case "TRUE":
                        // "TRUE" means approved and not stopped. "FALSE" checks only approve_flag,
                        // and "STOP" checks only stop_flag, so a stopped plan can match either of
                        // them.
                        lisWhere.Add(t => t.approve_flag == "1" && t.stop_flag != "1");
                        break;

                    case "FALSE":
                        lisWhere.Add(t => t.approve_flag == "0");
                        break;

                    case "STOP":
                        lisWhere.Add(t => t.stop_flag == "1");
                        break;
                    default:
                        break;
                }
            }



            return lisWhere;
        }

        /// <summary>
        /// Keeps the base predicates and adds an exact plan_no match when a non-blank plan_no is
        /// given.
        /// </summary>
        protected override List<Expression<Func<t_vip_ws_plan_master, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            var lisWhere = base.CreateQueryEntityWhereExpression(data);

            if (data != null && data["plan_no"] != null)
            {
                var planNo = data["plan_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(planNo))
                {
                    lisWhere.Add(t => t.plan_no == planNo);
                }
            }

            return lisWhere;
        }

        /// <summary>
        ///  加载证件明细
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<CompleteMaterialPlanCertDTO> LoadCertDetail([FromBody]JObject data)
        {
            GridResponseDTO<CompleteMaterialPlanCertDTO> response = new GridResponseDTO<CompleteMaterialPlanCertDTO>();
            try
            {
                // The keys are checked in the order data, rows, page, plan_no; the first one
                // missing is named in the ArgNull message.
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }

                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return response;
                }

                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return response;
                }

                if (data["plan_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "plan_no");
                    return response;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // A missing loadAll counts as false. rows and page must still be sent even when
                // loadAll is true.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // With loadAll set, rows and page become null, and the service receives them that
                // way.
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                string plan_no = data["plan_no"].ToObject<string>();

                int count;
                // The service fills count through the out parameter; it is reported as total even
                // when no rows come back.
                var lstData = fxAS.LoadCodeDetail(plan_no, page, rows, out count);

                response.total = count;
                if (lstData != null && lstData.Any())
                {
                    response.rows.AddRange(lstData);
                }

                return response;
            }
            catch (Exception e)
            {
                // Any exception in parsing or in the service becomes a failed response carrying
                // the exception message.
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }

        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        [HttpPost]
        public virtual BaseResponseDTO ApproveSheet([FromBody]JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }
                if (data["entity"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "entity");
                    return response;
                }

                // The entity JSON is turned into a CompleteMaterialPlanDTO.
                var entity = data["entity"].ToObject<CompleteMaterialPlanDTO>();

                String message = "";
                // The service gets the current operator and branch, and on failure it writes its
                // reason into message through the ref parameter.
                bool approved = fxAS.ApproveSheet(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref message);

                // When approved is true the response is returned untouched, so its success value is
                // whatever the DTO sets by default.
                if (!approved)
                {
                    response.success = false;
                    response.message = message;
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

        /// <summary>
        /// Follows the same steps as ApproveSheet but carries no value-added filter attribute.
        /// </summary>
        [HttpPost]
        public virtual BaseResponseDTO StopSheet([FromBody]JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }
                if (data["entity"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "entity");
                    return response;
                }

                var entity = data["entity"].ToObject<CompleteMaterialPlanDTO>();

                String message = "";
                // A false result sends back the reason the service wrote into message.
                bool stopped = fxAS.StopSheet(entity, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref message);

                if (!stopped)
                {
                    response.success = false;
                    response.message = message;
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
        
    }
}
