/*
 * Serves the approval center: listing projects for a transaction type, listing a sheet's audit
 * flows for the current operator, reading one flow step, saving an approval, and prechecking
 * whether approval is allowed. Each action parses a JObject body, checks its required keys and
 * calls AuditCenterAppService through ACAS. The current operator, branch and, for flow listing,
 * area values are inherited from the base controller. Rejections from the service come back as a
 * message through a ref string; caught exceptions set success to false and carry ex.Message.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Adm
{
    /// <summary>
    /// Derives from BaseController, which takes the service in its constructor and exposes it as
    /// BaseAS.
    /// </summary>
    public class AuditCenterController : BaseController
    {
        public AuditCenterController() : base(new AuditCenterAppService())
        { }

        /// <summary>
        /// Public as-cast view of BaseAS; it is non-null because the constructor always passes an
        /// AuditCenterAppService.
        /// </summary>
        public AuditCenterAppService ACAS
        {
            get
            {
                return BaseAS as AuditCenterAppService;
            }
        }

        /// <summary>
        /// Lists projects for the transType given in the body; an empty or null service result
        /// still returns the response with no data added.
        /// </summary>
        [HttpPost]
        public QueryListResponseDTO<ProjectDTO> LoadProjects([FromBody]JObject data)
        {
            //声明返回结果
            var result = new QueryListResponseDTO<ProjectDTO>();

            try
            {

                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["transType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "transType");
                    return result;
                }

                //交易类型
                var transType = data["transType"].ToObject<string>();

                //调用查询
                var projects = ACAS.LoadProjects(transType);

                // Both null and empty results are tolerated here, so callers cannot tell them
                // apart.
                if (projects != null && projects.Any())
                {
                    result.data.AddRange(projects);
                }

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Returns a grid-shaped JObject with rows, total and success, filtered by sheet, operator,
        /// branch, area and the is_audited and sheet_no values.
        /// </summary>
        [HttpPost]
        public JObject LoadAuditFlows([FromBody]JObject data)
        {
            var result = new JObject();

            try
            {

                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                if (data["sheet_id"] == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "sheet_id")));
                    return result;
                }

                string sheet_id = data["sheet_id"].ToObject<string>();


                // These values are read without a presence check, unlike sheet_id above.
                string is_audited = data["is_audited"].ToObject<string>();
                string sheet_no = data["sheet_no"].ToObject<string>();

                //调用查询
                var flows = ACAS.LoadAuditFlows(sheet_id, this.CurrentOperId, CurrentBranchNo, is_audited, sheet_no, CurrentAreaNo);

                // total is taken from flows.Count, so it always matches the number of rows sent.
                result.Add(new JProperty("rows", flows));
                result.Add(new JProperty("total", flows.Count));

                result.Add(new JProperty("success", true));

                return result;
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", ex.Message));
                return result;
            }
        }

        /// <summary>
        /// Reads one flow step, identified by sheet_no and au_id, as seen by the current operator
        /// and branch.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<AuditFlowDTO> QueryFlow([FromBody]JObject data)
        {
            var result = new QueryOneResponseDTO<AuditFlowDTO>();

            try
            {

                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["sheet_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sheet_no");
                    return result;
                }

                if (data["au_id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "au_id");
                    return result;
                }

                string sheet_no = data["sheet_no"].ToObject<string>();
                int au_id = data["au_id"].ToObject<int>();

                string resultMeg = "";

                var flow = ACAS.QueryFlow(sheet_no, au_id, this.CurrentOperId, CurrentBranchNo, ref resultMeg);

                // A null flow means the service declined to return the step; resultMeg holds the
                // reason it set.
                if (flow == null)
                {
                    result.success = false;
                    result.message = resultMeg;
                    return result;
                }

                // data is set only on success; failure paths leave it at its default.
                result.data = flow;

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Submits an approval decision; entity carries the AuditFlowDTO fields mapped from the
        /// body's entity object.
        /// </summary>
        [HttpPost]
        public SaveResponseDTO<AuditFlowDTO> AuditSave([FromBody]JObject data)
        {
            SaveResponseDTO<AuditFlowDTO> result = new SaveResponseDTO<AuditFlowDTO>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["entity"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "entity");
                    return result;
                }

                AuditFlowDTO entity = data["entity"].ToObject<AuditFlowDTO>();

                string resultMeg = "";

                // The service returns false with a reason in resultMeg when it refuses the save;
                // on true the response carries no data and no message.
                if (!ACAS.AuditSave(entity, CurrentOperId, CurrentBranchNo, ref resultMeg))
                {
                    result.success = false;
                    result.message = resultMeg;
                    return result;
                }

                return result;
            }
            catch (Exception ex)
            {

                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 给标准业务动作调用，先校验在业务动作提交
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<bool> CheckIsValidToAudit([FromBody]JObject data)
        {
            // A rejected check sets data to false with a reason but leaves success untouched;
            // success is set to false only when an exception is caught, so callers must read both
            // fields.
            QueryOneResponseDTO<bool> result = new QueryOneResponseDTO<bool>();

            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["sheet_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sheet_no");
                    return result;
                }
                if (data["sheet_id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sheet_id");
                    return result;
                }
                if (data["au_id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "au_id");
                    return result;
                }

                string sheet_no = data["sheet_no"].ToObject<string>();
                string sheet_id = data["sheet_id"].ToObject<string>();
                int au_id = data["au_id"].ToObject<int>();

                //非必填
                string buyer_number = "";

                //非必填
                if (data["supcust_no"] != null)
                {
                    // The body field supcust_no is passed to the service as buyer_number.
                    buyer_number = data["supcust_no"].ToObject<string>();
                }

                //非必填
                string supcust_flag = "";

                //非必填
                if (data["supcust_flag"] != null)
                {
                    // Both optional fields fall back to empty strings rather than null when
                    // absent.
                    supcust_flag = data["supcust_flag"].ToObject<string>();
                }

                string resultMeg = "";

                // The current operator and branch take part in the check together with the sheet,
                // node and customer values.
                if (!ACAS.CheckIsValidToAudit(sheet_id, au_id, sheet_no, buyer_number, supcust_flag, CurrentOperId, CurrentBranchNo, ref resultMeg))
                {
                    result.data = false;
                    result.message = resultMeg;
                    return result;
                }

                result.data = true;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
    }
}
