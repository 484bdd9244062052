/*
 * Exposes HTTP POST actions for setting up an approval workflow keyed by sheet_id: listing its
 * nodes and their operators, reading one node or operator, and saving node or operator changes.
 * Each action reads fields from a JObject body and checks that the required keys are present. It
 * then calls AuditBaseSetAppService through the AS property and wraps the outcome in a grid DTO, a
 * plain list or a JObject with success and message. The service instance and the current operator
 * and branch values come from the inherited base; the overridden filter builder at the end
 * restricts base queries on t_au_project_master to one sheet_id.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Adm
{
    /// <summary>
    /// Binds the generic base to AuditBaseSetDTO and t_au_project_master, so the inherited data
    /// actions work on project master rows while the actions below reach the node and operator
    /// settings.
    /// </summary>
    public class AuditBaseSetController : BaseDataController<AuditBaseSetDTO, t_au_project_master>
    {
        /// <summary>
        /// Hands a new service to the base, which stores it as BaseAS; every action below reaches
        /// it through AS.
        /// </summary>
        public AuditBaseSetController() : base(new AuditBaseSetAppService())
        {

        }

        /// <summary>
        /// The as-cast yields null if BaseAS holds any other type, and the next call would then
        /// throw; the constructor above always supplies an AuditBaseSetAppService.
        /// </summary>
        private AuditBaseSetAppService AS
        {
            get
            {
                return BaseAS as AuditBaseSetAppService;
            }
        }

        [HttpPost]
        public GridResponseDTO<AuditNodeSetDTO> LoadAuditNodeData([FromBody]JObject data)
        {
            // Grid-shaped response: total carries the node count and rows the node list.
            var result = new GridResponseDTO<AuditNodeSetDTO>();

            if (data == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "data");
                return result;
            }

            // Only the key's presence is tested, so a key sent with a JSON null passes this check
            // and reaches ToObject as a null token.
            if (data["sheet_id"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "sheet_id");
                return result;
            }

            try
            {
                // Conversion runs inside the try, so a value that cannot become a string ends up
                // as a failed response rather than an HTTP error.
                string sheet_id = data["sheet_id"].ToObject<string>();

                //获取数据
                var nodes = AS.LoadAuditNodeData(sheet_id);

                // total is the full count returned by the service, so it always equals the number
                // of rows added below.
                result.total = nodes.Count;

                if (nodes.Any())
                {
                    result.rows.AddRange(nodes);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any exception from parsing or the service is reduced to its message with success
                // set to false.
                result.message = ex.Message;
                result.success = false;
                return result;
            }
        }

        /// <summary>
        /// Lists the operators assigned to one node, which is identified by the pair sheet_id and
        /// au_id.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<AuditOperSetDTO> LoadAuditOpersData([FromBody]JObject data)
        {
            var result = new GridResponseDTO<AuditOperSetDTO>();


            if (data == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "data");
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

            try
            {
                string sheet_id = data["sheet_id"].ToObject<string>();
                // ToObject<int> accepts numeric JSON or a numeric string such as "3"; a value like
                // "abc" throws and is reported through the catch below.
                int au_id = data["au_id"].ToObject<int>();

                //获取数据
                var opers = AS.LoadAuditOpers(sheet_id, au_id);

                result.total = opers.Count;

                if (opers.Any())
                {
                    result.rows.AddRange(opers);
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
        /// Returns a bare list with no success flag, so on failure the caller receives an empty
        /// list instead of a message.
        /// </summary>
        [HttpPost]
        public List<ValidAuditOperDTO> LoadValidOpersData([FromBody]JObject data)
        {
            //返回的结果
            var result = new List<ValidAuditOperDTO>();

            try
            {
                var opers = AS.LoadValidOpers();

                if (opers.Any())
                {
                    result.AddRange(opers);
                }

                return result;
            }
            catch (Exception)
            {
                // AddRange is the last step, so the list returned here is empty whenever the
                // service call throws.
                return result;
            }
        }

        /// <summary>
        /// Builds a JObject holding the node, its operators when the node is marked pointed, and a
        /// success flag.
        /// </summary>
        [HttpPost]
        public JObject QueryNodeEntity([FromBody]JObject data)
        {
            var result = new JObject();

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

            if (data["au_id"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "au_id")));
                return result;
            }

            try
            {
                string sheet_id = data["sheet_id"].ToObject<string>();
                int au_id = data["au_id"].ToObject<int>();

                var node = AS.QueryNodeEntity(sheet_id, au_id);

                // A null node means no node exists for this sheet_id and au_id; this is reported
                // as a failure with a fixed message rather than as an empty success.
                if (node == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format("此审批环节数据缺失！")));
                    return result;
                }

                result.Add(new JProperty("node", JObject.FromObject(node)));

                // Operators are loaded only when is_pointed is exactly the string "1"; for "0",
                // null or any other value the response carries no opers property.
                if (node.is_pointed == "1")
                {
                    var opers = AS.LoadAuditOpers(sheet_id, au_id);

                    // With no operators the opers property is left out entirely rather than sent
                    // as an empty array, so clients must treat it as optional.
                    if (opers.Any())
                    {
                        result.Add(new JProperty("opers", JArray.FromObject(opers)));
                    }
                }

                result.Add(new JProperty("success", true));

                return result;
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, ex.Message)));
                return result;
            }
        }

        /// <summary>
        /// Fetches one operator, identified by the three keys sheet_id, au_id and oper_id; all
        /// three must be present.
        /// </summary>
        [HttpPost]
        public JObject QueryOper([FromBody]JObject data)
        {
            var result = new JObject();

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

            if (data["au_id"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "au_id")));
                return result;
            }
            if (data["oper_id"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "oper_id")));
                return result;
            }

            try
            {
                string sheet_id = data["sheet_id"].ToObject<string>();
                int au_id = data["au_id"].ToObject<int>();
                string oper_id = data["oper_id"].ToObject<string>();

                var oper = AS.QueryOper(sheet_id, au_id, oper_id);

                // A null result means the service found no matching operator, and the fixed
                // message reports that.
                if (oper == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format("找不到此审批人数据！")));
                    return result;
                }

                result.Add(new JProperty("oper", JObject.FromObject(oper)));

                result.Add(new JProperty("success", true));

                return result;
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, ex.Message)));
                return result;
            }
        }

        /// <summary>
        /// Saves a node together with its operator list; here the key checks sit inside the try,
        /// unlike in the query actions above.
        /// </summary>
        [HttpPost]
        public JObject ModifyAuditNode([FromBody]JObject data)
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

                if (data["node"] == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "node")));
                    return result;
                }

                // A node value that cannot map to AuditNodeSetDTO throws here and becomes a failed
                // response via the catch.
                var node = data["node"].ToObject<AuditNodeSetDTO>();

                //操作人列表
                var opers = new List<AuditOperSetDTO>();

                // opers is optional: when it is absent the service receives an empty list, not
                // null.
                if (data["opers"] != null)
                {
                    var tempOpers = data["opers"].ToObject<List<AuditOperSetDTO>>();

                    if (tempOpers.Any())
                    {
                        opers.AddRange(tempOpers);
                    }
                }

                //操作结果提示语
                string resultMsg = "";

                // The service reports failure by returning false and filling resultMsg through
                // ref; the current operator and branch are passed so the service can use them with
                // the change.
                if (!AS.ModifyAuditNode(node, opers, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref resultMsg))
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", resultMsg));
                    return result;
                }

                // The response echoes the same node and opers objects that were passed to the
                // service.
                result.Add(new JProperty("node", JObject.FromObject(node)));
                result.Add(new JProperty("opers", JArray.FromObject(opers)));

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

        [HttpPost]
        public JObject ModifyAuditOper([FromBody]JObject data)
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

                if (data["oper"] == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "oper")));
                    return result;
                }

                var oper = data["oper"].ToObject<AuditOperSetDTO>();

                //操作结果提示语
                string resultMsg = "";

                // oper is replaced by the service's return value; null signals failure, with the
                // reason placed in resultMsg.
                oper = AS.ModifyAuditOper(oper, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref resultMsg);

                if (oper == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", resultMsg));
                    return result;
                }

                result.Add(new JProperty("oper", JObject.FromObject(oper)));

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
        /// Builds the predicates the base uses to query t_au_project_master; a missing sheet_id
        /// throws ArgumentNullException instead of producing a failed response.
        /// </summary>
        protected override List<Expression<Func<t_au_project_master, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            //声明返回结果
            List<Expression<Func<t_au_project_master, bool>>> queryParamsList = new List<Expression<Func<t_au_project_master, bool>>>();


            string sheet_id = "";            //申请单号

            if (data["sheet_id"] == null)
            {
                throw new ArgumentNullException("sheet_id");
            }

            // The value is trimmed before matching, so " A001 " filters on "A001"; the lambda
            // captures this local, so the trimmed value is the one compared.
            sheet_id = data["sheet_id"].ToObject<string>().Trim();
            queryParamsList.Add(e => e.sheet_id == sheet_id);


            return queryParamsList;
        }
    }
}
