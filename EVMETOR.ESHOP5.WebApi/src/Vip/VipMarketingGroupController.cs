/*
 * Serves HTTP endpoints for VIP marketing groups on top of a generic base controller, which
 * supplies the standard insert, modify and query handling. On top of that it adds actions to list
 * group items, recalculate a group, paste labels onto it, send it an SMS, search salespeople and
 * assign a salesperson. Most actions read a JSON body and build a request object from the group
 * number plus the operator's session values read from Gvar. They pass that request to the
 * VipMarketingGroupAppService reached through fxAS. The added actions never let exceptions escape:
 * each catches them and returns a response with success false and the exception text. The two
 * overridden expression builders turn JSON filter keys into LINQ predicates that the base
 * controller uses for entity and DTO queries.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Entity;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using EVMETOR.ESHOP5.WebApi.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Linq.Expressions;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System.Data;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// VIP营销分组
    /// </summary>
    public class VipMarketingGroupController : BaseInfoController<VipMarketingGroupDTO, VipMarketingGroupDetailDTO, t_vip_marketing_group_master>
    {
        private GridCommonAppService _gridAS;
        private EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService _sys;

        /// <summary>
        /// This cast always succeeds for instances built by the constructor below, because it hands
        /// a VipMarketingGroupAppService to the base as its data service.
        /// </summary>
        protected VipMarketingGroupAppService fxAS
        {
            get { return (VipMarketingGroupAppService)this._dataAS; }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public VipMarketingGroupController()
            : base(new VipMarketingGroupAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="data">包含body传递的json参数</param>
        /// <returns>新增数据响应实体</returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override InsertResponseDTO<VipMarketingGroupDetailDTO> Insert(JObject data)
        {
            // Overridden only so the ValueAddedActionFilter attribute applies to inserts; the work
            // itself is the base insert.
            return base.Insert(data);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="data">包含body传递的json参数</param>
        /// <returns>修改数据响应实体</returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override ModifyResponseDTO<VipMarketingGroupDetailDTO> Modify(JObject data)
        {
            // Same reason as Insert: the override exists to carry the filter attribute, and
            // modification is left to the base.
            return base.Modify(data);
        }

        /// <summary>
        /// FetchMarketingGroupItems
        /// </summary>
        /// <returns>营销分组项目表返回list</returns>
        [System.Web.Http.HttpPost]
        public virtual GridResponseDTO<VipMarketingGroupItemsDTO> FetchMarketingGroupItems()
        {
            // The response is created before the try block so the catch branch can fill in and
            // return the same object.
            GridResponseDTO<VipMarketingGroupItemsDTO> response = new GridResponseDTO<VipMarketingGroupItemsDTO>();

            try
            {
                var resList = fxAS.FetchMarketingGroupItems();

                // A null or empty result is still a success, with total left at its default and no
                // rows.
                if (resList != null && resList.Any())
                {
                    // No paging is done here, so total is simply the number of items the service
                    // returned.
                    response.total = resList.Count;
                    response.rows.AddRange(resList);
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

                return response;
            }
        }

        /// <summary>
        /// Recalculate
        /// </summary>
        /// <param name="data">包含body传递的json参数</param>
        /// <returns>响应实体</returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        [System.Web.Http.HttpPost]
        public virtual BaseResponseDTO Recalculate(JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();

            try
            {
                // Missing arguments are thrown and immediately caught below, so the client gets
                // success false with the parameter name as the message rather than an HTTP error.
                if (data == null) { throw new ArgumentNullException("data"); }
                if (data["groupNo"] == null) { throw new ArgumentNullException("groupNo"); }

                // A groupNo that cannot be converted to decimal throws here and ends in the catch
                // branch in the same way.
                decimal group_no = data["groupNo"].ToObject<decimal>();

                // The request carries the group plus the session context. Boolean session flags
                // such as area login and sale flag are sent as the strings "1" or "0".
                VipMarketingGroupVipsFetchRequest request = new VipMarketingGroupVipsFetchRequest();
                request.group_no = group_no;
                request.login_branch_no = Gvar.LoginBranchNo;
                request.is_area_login = Gvar.IsAreaOper ? "1" : "0";
                request.current_branch_trade_type = Gvar.TradeType;
                request.is_vip_only = Gvar.IsVipOnly;
                request.sale_flag = Gvar.Sale_flag ? "1" : "0";
                request.sale_id = Gvar.Sale_id;
                request.oper_id = Gvar.OperId;

                bool result = fxAS.Recalculate(request);
                // Success simply mirrors the service's boolean; a false result carries no message.
                response.success = result;                

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

                return response;
            }
        }

        /// <summary>
        /// 给VIP打标签
        /// </summary>
        [System.Web.Http.HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public virtual BaseResponseDTO PasteLabel(JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();

            try
            {
                if (data == null) { throw new ArgumentNullException("data"); }
                if (data["groupNo"] == null) { throw new ArgumentNullException("groupNo"); }
                // labels is required as well, and it must deserialize into a list of VipLabelTDTO;
                // a mismatched shape throws during conversion and is reported through the catch.
                if (data["labels"] == null) { throw new ArgumentNullException("labels"); }

                decimal group_no = data["groupNo"].ToObject<decimal>();
                List<VipLabelTDTO> labels = data["labels"].ToObject<List<VipLabelTDTO>>();

                bool result = false;

                
                // Built with the same session fields as Recalculate, with the label list added.
                VipMarketingGroupPasteLabelRequest request = new VipMarketingGroupPasteLabelRequest();

                request.group_no = group_no;
                request.login_branch_no = Gvar.LoginBranchNo;
                request.is_area_login = Gvar.IsAreaOper ? "1" : "0";
                request.current_branch_trade_type = Gvar.TradeType;
                request.is_vip_only = Gvar.IsVipOnly;
                request.sale_flag = Gvar.Sale_flag ? "1" : "0";
                request.sale_id = Gvar.Sale_id;
                request.oper_id = Gvar.OperId;
                request.labels = labels;

                result = fxAS.PasteLabel(request);
                

                response.success = result;

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

                return response;
            }
        }


        /// <summary>
        /// 发送短信
        /// </summary>
        [System.Web.Http.HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public virtual BaseResponseDTO SendSMS(JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();

            try
            {
                if (data == null) { throw new ArgumentNullException("data"); }
                if (data["groupNo"] == null) { throw new ArgumentNullException("groupNo"); }
                // title and content must exist as keys. A key that is present but empty is caught
                // by the separate checks that follow.
                if (data["title"] == null) { throw new ArgumentNullException("title"); }
                if (data["content"] == null) { throw new ArgumentNullException("content"); }

                decimal group_no = data["groupNo"].ToObject<decimal>();
                string title = data["title"].ToObject<string>();
                string content = data["content"].ToObject<string>();
                string loan = data["loan"].ToObject<string>();
                string checkResult = string.Empty;

                // Blank title or content returns a readable message without calling the service.
                if (String.IsNullOrEmpty(title))
                {
                    response.success = false;
                    response.message = "发送主题不能为空！";

                    return response;
                }
                if (String.IsNullOrEmpty(content))
                {
                    response.success = false;
                    response.message = "消息内容不能为空！";

                    return response;
                }
                // The limit counts bytes of the trimmed content in the machine's default encoding,
                // not characters. For example, 100 ASCII characters are 100 bytes and pass, and
                // anything over 150 bytes is rejected. How many bytes other characters take
                // depends on the default code page. The untrimmed content is what gets sent.
                byte[] sendbytes = Encoding.Default.GetBytes(content.Trim());
                int count = sendbytes.Length;
                if (count > 150)
                {
                    response.success = false;
                    response.message = "消息内容字数过多，请删减！";

                    return response;
                }

                bool result = false;

                
                VipMarketingGroupSendSMSRequest request = new VipMarketingGroupSendSMSRequest();

                request.group_no = group_no;
                request.title = title;
                request.content = content;
                request.loan = loan;

                request.login_branch_no = Gvar.LoginBranchNo;
                request.is_area_login = Gvar.IsAreaOper ? "1" : "0";
                request.current_branch_trade_type = Gvar.TradeType;
                request.is_vip_only = Gvar.IsVipOnly;
                request.sale_flag = Gvar.Sale_flag ? "1" : "0";
                request.sale_id = Gvar.Sale_id;
                request.oper_id = Gvar.OperId;

                // The service reports through two channels: the boolean and the checkResult text.
                // Only true with an empty checkResult counts as success. True with a non-empty
                // checkResult is treated as failure with that text, and false also returns
                // checkResult as the message, even when it is empty.
                result = fxAS.SendSMS(request, out checkResult);
                if (result)
                {
                    if (String.IsNullOrEmpty(checkResult))
                    {
                        response.success = true;
                    }
                    else
                    {
                        response.success = false;
                        response.message = checkResult;
                    }
                }
                else
                {
                    response.success = false;
                    response.message = checkResult;
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

                return response;
            }
        }

        /// <summary>
        /// createQueryEntityWhereExpression
        /// </summary>
        protected override List<Expression<Func<t_vip_marketing_group_master, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            // The predicates target the stored entity, before mapping to DTOs; null data yields an
            // empty list, which adds no filters.
            var expList = new List<Expression<Func<t_vip_marketing_group_master, bool>>>();

            if (data == null) { return expList; }

            if (data["groupNo"] != null)
            {
                var groupNo = data["groupNo"].ToObject<decimal>();
                // groupNo is compared by exact equality against flow_id, so for example groupNo 12
                // matches only the row whose flow_id is 12.
                expList.Add(t => t.flow_id == groupNo);
            }

            return expList;
        }

        /// <summary>
        /// createQueryDTOWhereExpression
        /// </summary>
        protected override List<Expression<Func<VipMarketingGroupDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            // Each filter key that is present and non-blank after trimming adds one substring
            // predicate on the DTO. For example, groupName "  abc " becomes "abc" and matches any
            // group_name containing "abc". A whitespace-only value adds nothing.
            var expList = new List<Expression<Func<VipMarketingGroupDTO, bool>>>();

            if (data == null) { return expList; }

            if (data["groupName"] != null)
            {
                var groupName = data["groupName"].ToObject<string>().Trim();
                if (!String.IsNullOrEmpty(groupName))
                {
                    expList.Add(t => t.group_name.Contains(groupName));
                }
            }

            if (data["briefDesc"] != null)
            {
                var briefDesc = data["briefDesc"].ToObject<string>().Trim();
                if (!String.IsNullOrEmpty(briefDesc))
                {
                    expList.Add(t => t.brief_desc.Contains(briefDesc));
                }
            }

            if (data["groupType"] != null)
            {
                var groupType = data["groupType"].ToObject<string>().Trim();
                if (!String.IsNullOrEmpty(groupType))
                {
                    expList.Add(t => t.group_type.Contains(groupType));
                }
            }

            return expList;
        }

        /// <summary>
        ///  销售查询
        /// </summary>
        [HttpPost]
        public GridResponseDTO<VipAllocationSalesmanDTO> QuerySaleMans([FromBody]JObject data)
        {
            GridResponseDTO<VipAllocationSalesmanDTO> response = new GridResponseDTO<VipAllocationSalesmanDTO>();
            try
            {
                // Unlike the other actions, missing arguments here build a Message.ArgNull text
                // directly instead of throwing.
                if (data == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "data");

                    return response;
                }
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "rows");

                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "page");

                    return response;
                }
                // rows and page are read as nullable ints, so a JSON null becomes null instead of
                // failing.
                int? rowsNum = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();

                // 全部加载标志
                bool isAllLoad = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // 如果全部加载
                rowsNum = isAllLoad ? default(int?) : rowsNum;
                // With loadAll set, both paging values are cleared and the service receives null
                // for page and size.
                pageIndex = isAllLoad ? default(int?) : pageIndex;

                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // exceptAll removes entries whose branch_no is the literal "ALL", and a non-blank
                // branch_no keeps only exact matches after trimming.
                bool exceptAll = data["exceptAll"] != null && data["exceptAll"].ToObject<bool>();

                string branch_no = data["branch_no"] == null ? "" : data["branch_no"].ToObject<string>().Trim();

                int total_count = 0;

                // Both filters run in memory on whatever the service returns, after any paging has
                // already been applied by the service.
                var list = fxAS.QuerySaleMans(query, pageIndex, rowsNum, out total_count);

                if (exceptAll)
                {
                    list = list.Where(t => t.branch_no != "ALL").ToList();
                }
                if (!String.IsNullOrEmpty(branch_no))
                {
                    list = list.Where(t => t.branch_no.Equals(branch_no)).ToList();
                }
                // Only in load-all mode is the total recounted after the in-memory filters.
                // Otherwise total stays the count the service returned through its out parameter,
                // which was produced before those filters.
                if (isAllLoad)
                {
                    total_count = list.Count;
                }

                if (list != null && list.Count > 0)
                {
                    response.rows.AddRange(list);
                }

                // total is set even when no rows remain, so a filtered-out page can report a
                // non-zero total with empty rows.
                response.total = total_count;

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

                return response;
            }
        }

        /// <summary>
        /// AllocationSaleman
        /// </summary>
        [System.Web.Http.HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public virtual BaseResponseDTO AllocationSaleman(JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();

            try
            {
                if (data == null) { throw new ArgumentNullException("data"); }
                if (data["groupNo"] == null) { throw new ArgumentNullException("groupNo"); }
                // newSaleId names the target salesperson. It travels as new_sale_id, separate from
                // sale_id, which holds the logged-in session's own sales identity.
                if (data["newSaleId"] == null) { throw new ArgumentNullException("newSaleId"); }

                decimal group_no = data["groupNo"].ToObject<decimal>();
                string newSaleId = data["newSaleId"].ToObject<string>();

                bool result = false;


                VipMarketingGroupAllocationSalemanRequest request = new VipMarketingGroupAllocationSalemanRequest();

                request.group_no = group_no;
                request.login_branch_no = Gvar.LoginBranchNo;
                request.is_area_login = Gvar.IsAreaOper ? "1" : "0";
                request.current_branch_trade_type = Gvar.TradeType;
                request.is_vip_only = Gvar.IsVipOnly;
                request.sale_flag = Gvar.Sale_flag ? "1" : "0";
                request.sale_id = Gvar.Sale_id;
                request.oper_id = Gvar.OperId;
                // All other fields match the shared session context used by Recalculate and
                // PasteLabel.
                request.new_sale_id = newSaleId;

                result = fxAS.AllocationSaleman(request);
                // As with the other group actions, a false result from the service comes back
                // without a message.
                response.success = result;

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

                return response;
            }
        }
    }
}
