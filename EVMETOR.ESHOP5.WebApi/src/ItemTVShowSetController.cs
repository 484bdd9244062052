/*
 * Serves the maintenance screens for the items shown on the TV display. Items are grouped, and the
 * screen also holds two system settings: the VIP display price id and the TV fetch time. Each
 * action reads its parameters from a JObject body and calls the ItemTVShowSetAppService that the
 * constructor hands to the base controller. Most actions wrap the result, or the caught exception
 * message, in a response DTO with success and message fields. The four setting actions have no try
 * block and return raw strings or booleans. CreateQueryDTOWhereExpression plugs into the base
 * controller's query hook and turns a clsNo value into a group_id filter.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi
{
    public class ItemTVShowSetController : BaseInfoController<ItemShowListDTO, ItemShowDTO, t_bd_tv_show_item>
    {
        #region 公共访问属性
        /// <summary>
        /// Reads the base class's _dataAS as ItemTVShowSetAppService. The constructor passes
        /// exactly that type to the base. If _dataAS held another type, the as cast would yield
        /// null.
        /// </summary>
        private ItemTVShowSetAppService CurrentAppService
        {
            get
            {
                return this._dataAS as ItemTVShowSetAppService;
            }
        }

        /// <summary>
        /// Creates a new CommonAppService on every access, so no instance or state is kept between
        /// calls.
        /// </summary>
        private CommonAppService ComAS
        {
            get
            {
                return new CommonAppService();
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// The service created here becomes _dataAS in the base class, which is where
        /// CurrentAppService reads it from.
        /// </summary>
        public ItemTVShowSetController()
            : base(new ItemTVShowSetAppService())
        {

        }
        #endregion

        #region 根据查询条件构建“查询EF格式字符串”，子类待扩展使用
        /// <summary>
        /// 根据查询条件构建“查询EF格式字符串”，子类待扩展使用
        /// </summary>
        /// <param name="data">Json数据对象，用于传递查询参数</param>
        /// <returns></returns>
        protected override List<Expression<Func<ItemShowListDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            // An empty list means this override adds no filter.
            List<Expression<Func<ItemShowListDTO, bool>>> predicates = new List<Expression<Func<ItemShowListDTO, bool>>>();
            #region 根据传入的快速定位参数，构建WHERE条件
            // clsNo is the selected group. For example, "12" adds group_id == 12, while "-1", an
            // empty string or a missing key add nothing. A non-numeric value makes
            // Convert.ToDecimal throw before the "-1" test is reached.
            if (data != null && data["clsNo"] != null)
            {
                string strClsNo = data["clsNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(strClsNo))
                {
                    var group_id = Convert.ToDecimal(strClsNo);//分组id
                    if (strClsNo != "-1")
                    {
                        predicates.Add(m => m.group_id == group_id);
                    }
                }

            }
            #endregion

            return predicates;
        }
        #endregion

        /// <summary>
        /// Returns the children of node pid for a tree that loads lazily. pid is empty when absent,
        /// and the service also receives the current operator id. Exceptions are reported through
        /// success and message instead of being thrown.
        /// </summary>
        [HttpPost]
        public TreeResponseDTO<ItemClassDTO> QueryGroups([FromBody]JObject data)
        {
            TreeResponseDTO<ItemClassDTO> dto = new TreeResponseDTO<ItemClassDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }
                string strPID = string.Empty;
                if (data["pid"] != null)
                {
                    strPID = data["pid"].ToObject<string>();
                }


                var list = this.CurrentAppService.QueryGroups(strPID, CurrentOperId);
                // pid is echoed back so the client can attach the returned nodes under the right
                // parent, even when the list is empty.
                dto.pid = strPID;
                if (list != null && list.Count > 0)
                {
                    // Each group becomes a node in state "closed", so the client asks for its
                    // children only when the node is expanded.
                    var dtolist = list.Select(a => TreeNode<ItemClassDTO>.NewNode(a.id, a.name, "closed", a)).ToList();
                    dto.nodes.AddRange(dtolist);
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }


        /// <summary>
        /// Saves the rows posted under data["data"]. The service writes its message into alterMess
        /// and may fill focus with a key and field. That message is returned whether the save
        /// succeeds or fails.
        /// </summary>
        [HttpPost]
        public SaveResponseDTO<object> Save([FromBody]JObject data)
        {
            SaveResponseDTO<object> response = new SaveResponseDTO<object>();
            try
            {
                if (data == null || data["data"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                var list_model = data["data"].ToObject<List<ItemShowListDTO>>(); //获取数据
                string alterMess = "";
                var focus = new FocusHelper();
                bool flag = CurrentAppService.Save(list_model, ref alterMess, focus);
                if (!flag)
                {

                    // focus is sent back only when both key and field are set, so the client can
                    // move the cursor to the failing cell.
                    if (focus.key != null && !string.IsNullOrEmpty(focus.field))
                    {
                        response.focus = focus;
                    }
                    response.success = false;
                    response.message = alterMess;
                    return response;
                }
                response.message = alterMess;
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
        /// Returns the raw vip_price_show setting. With no try block here, a service exception
        /// reaches Web API's own error handling.
        /// </summary>
        [HttpGet]
        public string QueryVipPriceId()
        {
            //获取vip显示价格
            var vip_priceid = CurrentAppService.GetSystemValue("vip_price_show");
            return vip_priceid;
        }
        /// <summary>
        /// Returns the raw tv_get_time setting, with no response wrapper and no try block.
        /// </summary>
        [HttpGet]
        public string QueryTvTime()
        {
            //获取TV取数时间
            var tv_time = CurrentAppService.GetSystemValue("tv_get_time");
            return tv_time;
        }
        /// <summary>
        /// Only the first posted row's vip_priceid is stored, and any other rows are ignored. An
        /// empty list returns false without writing anything.
        /// </summary>
        [HttpPost]
        public bool SaveVipPriceId([FromBody]JObject data)
        {
            bool type = false;
            var list_model = data["data"].ToObject<List<ItemShowListDTO>>(); //获取价格类型
            if (list_model != null && list_model.Count > 0)
            {

                var vip_price_show = list_model.FirstOrDefault().vip_priceid; //获取vip显示价格
                type = CurrentAppService.SetSystemValue("vip_price_show", vip_price_show);
            }
            return type;
        }
        [HttpPost]
        public bool SaveTvTime([FromBody]JObject data)
        {
            bool type = false;
            // The request key is "tv_tiem", and the client must send exactly that key. The value
            // goes unchanged into the tv_get_time setting.
            var tv_time = data["tv_tiem"].ToObject<string>(); //获取TV取数时间
            type = CurrentAppService.SetSystemValue("tv_get_time", tv_time);
            return type;
        }
        /// <summary>
        /// 查询销售平台列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public QueryListResponseDTO<BranchDTO> QueryBranchs([FromBody]JObject data)
        {
            QueryListResponseDTO<BranchDTO> dto = new QueryListResponseDTO<BranchDTO>();
            try
            {
                var dtoList = CurrentAppService.QueryBranchs();
                // When the service returns null or an empty list, dto.data keeps the DTO's default
                // value.
                if (dtoList != null && dtoList.Count > 0)
                {
                    dto.data = dtoList;
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
        /// <summary>
        /// 按分组查询商品列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public QueryListResponseDTO<ItemShowListDTO> QueryItemsByGroup([FromBody]JObject data)
        {
            QueryListResponseDTO<ItemShowListDTO> dto = new QueryListResponseDTO<ItemShowListDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }
                // group_id defaults to 0 and branch_no to the caller's current branch. Either can
                // be overridden by a key in the body.
                decimal group_id = 0;
                string branch_no = CurrentBranchNo;
                if (data["group_id"] != null)
                {
                    group_id = data["group_id"].ToObject<decimal>();
                }
                if (data["branch_no"] != null)
                {
                    branch_no = data["branch_no"].ToObject<string>();
                }
                var dtoList = CurrentAppService.QueryItems(group_id, branch_no);
                if (dtoList != null && dtoList.Count > 0)
                {
                    dto.data = dtoList;
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        /// <summary>
        /// 加载可选商品列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<BaseItemDTO> LoadSelectItems([FromBody]JObject data)
        {
            GridResponseDTO<BaseItemDTO> dto = new GridResponseDTO<BaseItemDTO>();
            try
            {
                #region 检查前台传入参数数据
                // rows, page, id, type and branchNo must all be present, even when loadAll is
                // true. The first missing key is named in the message.
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }

                if (data["rows"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "rows");
                    return dto;
                }
                if (data["page"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "page");
                    return dto;
                }

                if (data["id"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "id");
                    return dto;
                }


                if (data["type"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "type");
                    return dto;
                }

                if (data["branchNo"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "branchNo");
                    return dto;
                }
                #endregion
                //每页记录数
                int? rows = data["rows"].ToObject<int?>();
                //查询页码
                int? page = data["page"].ToObject<int?>();

                //是否取所有数据，传 true=是，默认为否，如果是true，则忽略rows和pages
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                // loadAll passes null page and rows so the service returns every match without
                // paging.
                if (loadAll) //取所有
                {
                    rows = null;
                    page = null;
                }
                //id
                string id = data["id"].ToObject<string>();

                string type = data["type"].ToObject<string>();
                //门店号
                string branchNo = data["branchNo"].ToObject<string>();
                //传入的过滤参数也可能来源于前台的参数，branchNoParam是参数的名称
                string branchNoParam = data["branchNoParam"] != null ? data["branchNoParam"].ToObject<string>() : "";
                // branchNoParam names another key whose value replaces branchNo. For example,
                // {branchNoParam:"d_no", d_no:"002"} queries branch 002. If the named key is
                // absent, the resulting exception ends in the catch.
                if (!string.IsNullOrEmpty(branchNoParam))
                    branchNo = data[branchNoParam].ToObject<string>();
                //参数集合
                var paramDic = this.CreateQueryParamDic(data);
                //查询结果总数量
                int totalCount = 0;
                //查询
                var list = this.CurrentAppService.LoadSelectItems(type, id, branchNo, paramDic, this.CurrentOperId, CurrentBranchNo, page, rows, out totalCount);
                // With loadAll the service's out count is replaced by the number of rows actually
                // returned.
                if (loadAll)
                    totalCount = list.Count;

                // total is set only when rows exist; otherwise rows stays empty and total keeps
                // the DTO default.
                if (list != null && list.Count > 0)
                {
                    dto.rows.AddRange(list);
                    dto.total = totalCount;
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
    }
}
