/*
 * HTTP POST endpoints on the partial CommonController that look up VIP types, VIPs, VIP labels,
 * coupon types, sale pay ways, base codes, POS bills and suppliers from a JObject request body.
 * Most endpoints check that required keys are present, read paging and filter values, add the
 * current operator, branch and area context from the base controller, call ComAS, and wrap the
 * result in a grid or single-item response DTO. List endpoints share one paging rule: a true
 * loadAll clears page and rows, and total is then replaced by the returned list's count.
 * Single-item lookups return data only when exactly one record matches; otherwise they report the
 * match count. Exception handling varies: most endpoints turn exceptions into success = false plus
 * the exception text, QuerySalePayWay swallows them, and QueryBaseCodeByTypeNo, GetItemProCode and
 * QueryPos have no try block.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    public partial class CommonController : BaseController
    {
        #region VIP等级相关

        /// <summary>
        /// Paged VIP type list. rows and page must be present, but a JSON null passes the check and
        /// reads as null. For example, rows 20, page 2 and no loadAll pass 2 and 20 to the service.
        /// With loadAll true both become null, and if 57 items come back, total is reported as 57.
        /// The optional isShowAllOption defaults to false and is passed through unchanged.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<VipTypeDTO> QueryVipTypes([FromBody] JObject data)
        {
            // Only the failure paths set success explicitly, so a successful reply keeps whatever
            // success value the DTO starts with.
            var r = new GridResponseDTO<VipTypeDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "data");
                    return r;
                }
                // This tests whether the key exists, not its value. Newtonsoft returns a JSON null
                // as a token rather than a C# null, so {"rows": null} gets past this check.
                if (data["rows"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "rows");
                    return r;
                }
                if (data["page"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "page");
                    return r;
                }
                #endregion
                // A value that cannot convert to int (for example "abc") throws here and is
                // returned as the message by the catch block.
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                // An absent loadAll means normal paging.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // When everything is loaded, the service receives no page or row limit, so the
                // total it reports through the out parameter is not used.
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                bool IsShowAllOption = false;
                if (data["isShowAllOption"] != null)
                {
                    IsShowAllOption = data["isShowAllOption"].ToObject<bool>();
                }
                int total = 0;
                // Area number, branch number and the IsAreaLogin flag come from the base
                // controller, so results are scoped to the logged-in user's branch or area.
                var list = ComAS.QueryVipTypes(query, page, rows, out total, CurrentAreaNo, CurrentBranchNo, IsAreaLogin, IsShowAllOption);
                // The service's total is overwritten here because no paging was applied, so the
                // number of returned items is the full count.
                if (loadAll)
                {
                    total = list.Count;
                }
                // A null or empty list leaves rows empty and still reports total.
                if (list != null && list.Count > 0)
                {
                    r.rows.AddRange(list);
                }
                r.total = total;
                return r;
            }
            catch (Exception e)
            {
                // Every exception, including conversion failures of request values, is returned as
                // the message instead of being rethrown.
                r.success = false;
                r.message = e.Message;
                return r;
            }
        }
        #endregion

        #region VIP相关

        /// <summary>
        /// 根据VIP编码查询VIP实体
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<VipInfoDTO> QueryVipById([FromBody] JObject data)
        {
            // Looks up a VIP by code. id and clsNo must both be present, and a whitespace-only id
            // is rejected after Trim. data is filled only when exactly one VIP matches. With
            // several matches, data stays null and count holds the number found. With none, count
            // is 0 and a not-found message is set, but success is not set to false.
            var r = new QueryOneResponseDTO<VipInfoDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "data");
                    return r;
                }
                if (data["id"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "id");
                    return r;
                }
                // clsNo is required as a key even though its value is later read with an
                // empty-string fallback.
                if (data["clsNo"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "clsNo");
                    return r;
                }
                #endregion

                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    r.success = false;
                    r.message = string.Format("请输入会员！", id);
                    return r;
                }
                var tradeType = data["tradeType"] != null ? data["tradeType"].ToObject<string>() : "";
                var filterTradeType = data["filterTradeType"] != null ? data["filterTradeType"].ToObject<string>() : "";
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string isVipByArea = string.Empty;
                // Any setting value other than "1" is normalized to "0", so the service only ever
                // sees "1" or "0". The default "0" applies when the setting is absent.
                isVipByArea = _sysSetting.GetSystemValByVarId("vip_manage_by_area", "0") == "1" ? "1" : "0";
                // area_no is taken from the current branch number, not from CurrentAreaNo. Both
                // values are passed to the service.
                string area_no = this.CurrentBranchNo;
                string is_vip_only = GlobalContext.Gvar.IsVipOnly;

                string menuType = data["menuType"] == null ? "" : data["menuType"].ToObject<string>();
                var card_status = data["card_status"] == null ? "" : data["card_status"].ToObject<string>();
                var filter_card_status = data["filter_card_status"] == null ? "" : data["filter_card_status"].ToObject<string>();
                // The argument order here differs from QueryVipInfos, so check the position of
                // each argument when editing either call.
                var list = ComAS.QueryVipInfoById(id, clsNo, this.CurrentBranchNo, IsAreaLogin, this.CurrentAreaNo, isVipByArea, 
                    area_no, this.CurrentOperId, menuType, is_vip_only, card_status, filter_card_status);
                if (list != null && list.Count > 0)
                {
                    // For example, three matches give data = null and count = 3, which tells the
                    // caller the code was not unique.
                    if (list.Count > 1)
                    {
                        r.data = null;
                        r.count = list.Count;
                    }
                    else
                    {
                        r.data = list[0];
                        r.count = list.Count;
                    }
                }
                else
                {
                    // A zero count with a message and no failure flag lets the caller tell "no
                    // such VIP" apart from an error.
                    r.data = null;
                    r.count = 0;
                    r.message = string.Format("会员【{0}】不存在！", id);
                }
                return r;
            }
            catch (Exception e)
            {
                r.success = false;
                r.message = e.Message;
                return r;
            }
        }

        /// <summary>
        /// Paged VIP search. Besides rows and page, this requires a clsNo key. It follows the same
        /// loadAll rule: page and rows become null, and total becomes the list count. Optional
        /// filters (query, card_status, filter_card_status, menuType) default to empty strings.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<VipInfoDTO> QueryVips([FromBody] JObject data)
        {
            var r = new GridResponseDTO<VipInfoDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "data");
                    return r;
                }
                if (data["rows"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "rows");
                    return r;
                }
                if (data["page"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "page");
                    return r;
                }
                // Unlike QueryVipTypes, this list refuses requests that have no clsNo key.
                if (data["clsNo"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "clsNo");
                    return r;
                }
                #endregion
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var tradeType = data["tradeType"] != null ? data["tradeType"].ToObject<string>() : "";
                var filterTradeType = data["filterTradeType"] != null ? data["filterTradeType"].ToObject<string>() : "";
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string isVipByArea = string.Empty;
                // Normalized to "1" or "0", the same way as in QueryVipById.
                isVipByArea = _sysSetting.GetSystemValByVarId("vip_manage_by_area", "0") == "1" ? "1" : "0";
                string area_no = this.CurrentBranchNo;
                string is_vip_only = GlobalContext.Gvar.IsVipOnly;
                var card_status = data["card_status"] == null ? "" : data["card_status"].ToObject<string>();
                var filter_card_status = data["filter_card_status"] == null ? "" : data["filter_card_status"].ToObject<string>();
                var menuType = data["menuType"] == null ? "" : data["menuType"].ToObject<string>();
                int total = 0;
                // Extra context for the service. sale_flag is sent as its string form, and a null
                // sale_id is replaced by an empty string so that JToken.FromObject always gets a
                // value.
                var dict = new Dictionary<string, JToken>();
                dict.Add("sale_flag", JToken.FromObject(GlobalContext.Gvar.Sale_flag.ToString()));
                dict.Add("sale_id", JToken.FromObject(GlobalContext.Gvar.Sale_id ?? ""));
                // The current operator, menu type and the global VIP-only setting are passed with
                // the filters, so the same query can return different rows for different operators
                // or menus.
                var list = ComAS.QueryVipInfos(this.CurrentOperId, menuType, is_vip_only, this.CurrentBranchNo, IsAreaLogin, this.CurrentAreaNo, isVipByArea,
                    clsNo, query, card_status, filter_card_status, page, rows, dict, out total);
                if (loadAll)
                {
                    total = list.Count;
                }
                if (list != null && list.Count > 0)
                {
                    r.rows.AddRange(list);
                }
                r.total = total;
                return r;
            }
            catch (Exception e)
            {
                r.success = false;
                r.message = e.Message;
                return r;
            }
        }
        #endregion

        #region VIP活动标签

        /// <summary>
        /// 根据ID查询会员标签详情
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<VipLabelDTO> QueryVipLabelById([FromBody] JObject data)
        {
            // Looks up a VIP label by id and returns it only when exactly one matches. Otherwise
            // count reports how many were found, and a not-found message is set when there are
            // none.
            var r = new QueryOneResponseDTO<VipLabelDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "data");
                    return r;
                }
                if (data["id"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "id");
                    return r;
                }
                #endregion

                var id = data["id"].ToObject<string>();
                // A whitespace-only id is rejected before the service is called.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    r.success = false;
                    r.message = string.Format("请输入等级编码！", id);
                    return r;
                }
                // The second argument is passed as null, so only the id narrows the lookup.
                var list = ComAS.QueryVipLabelById(id, null);
                if (list != null && list.Count > 0)
                {
                    // More than one match is reported through count alone, with data left null.
                    if (list.Count > 1)
                    {
                        r.data = null;
                        r.count = list.Count;
                    }
                    else
                    {
                        r.data = list[0];
                        r.count = list.Count;
                    }
                }
                else
                {
                    r.data = null;
                    r.count = 0;
                    r.message = string.Format("会员标签【{0}】不存在！", id);
                }
                return r;
            }
            catch (Exception e)
            {
                r.success = false;
                r.message = e.Message;
                return r;
            }
        }

        /// <summary>
        /// Paged VIP label list, scoped by the current area, branch and area-login flag. It follows
        /// the same loadAll rule as the other grids.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<VipLabelDTO> QueryVipLabels([FromBody] JObject data)
        {
            var r = new GridResponseDTO<VipLabelDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "data");
                    return r;
                }
                if (data["rows"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "rows");
                    return r;
                }
                if (data["page"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "page");
                    return r;
                }
                #endregion
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                // total comes from the service's out parameter unless loadAll replaces it below.
                var list = ComAS.QueryVipLabels(query, page, rows, out total, CurrentAreaNo, CurrentBranchNo, IsAreaLogin);
                if (loadAll)
                {
                    total = list.Count;
                }
                if (list != null && list.Count > 0)
                {
                    r.rows.AddRange(list);
                }
                r.total = total;
                return r;
            }
            catch (Exception e)
            {
                r.success = false;
                r.message = e.Message;
                return r;
            }
        }
        #endregion

        #region 优惠券类型

        /// <summary>
        /// 根据优惠券类型查询优惠券详情
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<CouponTypeDTO> QueryCouponTypeById([FromBody] JObject data)
        {
            // Looks up a coupon type by id. The response rules match the label lookup: data only
            // for a single match, count for zero or several, and a message when nothing is found.
            var r = new QueryOneResponseDTO<CouponTypeDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "data");
                    return r;
                }
                if (data["id"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "id");
                    return r;
                }
                #endregion

                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    r.success = false;
                    r.message = string.Format("请输入等级编码！", id);
                    return r;
                }
                // As in the label lookup, the second argument is null.
                var list = ComAS.QueryCouponTypeById(id, null);
                if (list != null && list.Count > 0)
                {
                    // Several coupon types matching one id give count > 1 and no data.
                    if (list.Count > 1)
                    {
                        r.data = null;
                        r.count = list.Count;
                    }
                    else
                    {
                        r.data = list[0];
                        r.count = list.Count;
                    }
                }
                else
                {
                    r.data = null;
                    r.count = 0;
                    r.message = string.Format("会员标签【{0}】不存在！", id);
                }
                return r;
            }
            catch (Exception e)
            {
                r.success = false;
                r.message = e.Message;
                return r;
            }
        }

        /// <summary>
        /// Paged coupon-type list. It uses a fresh CouponTypeAppService instead of ComAS, and it
        /// applies no operator, branch or area scoping.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<CouponTypeDTO> QueryCouponTypes([FromBody] JObject data)
        {
            var r = new GridResponseDTO<CouponTypeDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "data");
                    return r;
                }
                if (data["rows"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "rows");
                    return r;
                }
                if (data["page"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "page");
                    return r;
                }
                #endregion
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                // A new service instance is created on every request, so nothing is kept between
                // calls.
                CouponTypeAppService _couponTypeAppService = new CouponTypeAppService();
                // total is filled by the service for the paged case and replaced by the list count
                // when loadAll is true.
                var list = _couponTypeAppService.GetSystemGeneratesNumberOfCouponTypes(query, page, rows, out total);
                if (loadAll)
                {
                    total = list.Count;
                }
                if (list != null && list.Count > 0)
                {
                    r.rows.AddRange(list);
                }
                r.total = total;
                return r;
            }
            catch (Exception e)
            {
                r.success = false;
                r.message = e.Message;
                return r;
            }
        }
        #endregion

        #region 销售相关

        /// <summary>
        /// Returns the POS pay ways as a plain list. The Data body is not read. On any exception
        /// the method returns whatever had been copied so far, often an empty list, and gives no
        /// error message.
        /// </summary>
        [HttpPost]
        public List<SalePayWayDTO> QuerySalePayWay([FromBody] JObject Data)
        {
            List<SalePayWayDTO> _list = new List<SalePayWayDTO>();
            try
            {
                // A null or empty result from the service returns an empty list, not null.
                var r = ComAS.QueryPosPayWays();
                if (r != null && r.Count > 0)
                {
                    // Items are copied one by one into the list that the catch block also returns.
                    foreach (var item in r)
                    {
                        _list.Add(item);
                    }
                }
                return _list;
            }
            catch (Exception)
            {
                return _list;
            }
        }
        #endregion

        #region 基础属性

        /// <summary>
        /// 查询基础属性
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public List<BaseCodeDTO> QueryBaseCodeByTypeNo([FromBody] JObject data)
        {
            // This method has no try block and no null check on data, so exceptions here are not
            // turned into a response DTO. When the typeNo key is absent, "SW" is used.
            var list = new List<BaseCodeDTO>();
            // JToken.ToString on a string value gives the raw text, and a JSON null gives an empty
            // string instead of falling back to "SW".
            var typeNo = data["typeNo"] != null ? data["typeNo"].ToString() : "SW";
            var r = ComAS.QueryBaseCodeByTypeNo(typeNo);
            // The service result is copied into a new list before returning.
            list.AddRange(r);
            return list;
        }

        /// <summary>
        /// 获取商品是否必录参数配置
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public List<string>GetItemProCode([FromBody] JObject data)
        {
            // Returns three system values in a fixed order, so callers must read them by position:
            // index 0 and 1 are item_pro_code1 and item_pro_code2 (default null), and index 2 is
            // ioDaySumNoStore (default "0").
            var list = new List<string>();

            // A missing setting adds its default, null here, so the list always has three entries.
            list.Add(ComAS.GetSystemValByVarId("item_pro_code1", null));
            list.Add(ComAS.GetSystemValByVarId("item_pro_code2", null));
            list.Add(ComAS.GetSystemValByVarId("ioDaySumNoStore","0"));
            return list;
        }
        #endregion

        #region 基础代码
        
        /// <summary>
        /// 根据基础属性类型代码查询基础属性（会员等级、性别、证件等）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BaseCodeDTO> QueryByDataType([FromBody] JObject data)
        {
            // Paged base-code lookup by data type. rows, page and dataType must all be present.
            // Unlike the other grids it has no loadAll option. A null page becomes 1 and a null
            // rows becomes 100, so the service always gets concrete values. For example,
            // {"rows":null,"page":null,"dataType":"X"} queries page 1 with 100 rows.
            var r = new GridResponseDTO<BaseCodeDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "data");
                    return r;
                }
                if (data["rows"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "rows");
                    return r;
                }
                if (data["page"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "page");
                    return r;
                }
                // dataType selects which kind of base code is listed and has no fallback value.
                if (data["dataType"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "dataType");
                    return r;
                }
                #endregion
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                if (!page.HasValue)
                {
                    page = 1;
                }
                if (!rows.HasValue)
                {
                    rows = 100;
                }
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // ToString is used instead of ToObject, so a non-string token is passed as its
                // JSON text.
                var dataType = data["dataType"].ToString();
                int total = 0;
                // The current operator id is passed with the filters. page.Value and rows.Value
                // cannot fail here because both were defaulted above.
                var list = ComAS.QueryByDataType(query, dataType, this.CurrentOperId, page.Value, rows.Value, out total);
                if (list != null && list.Count > 0)
                {
                    r.rows.AddRange(list);
                }
                // total is always taken from the service.
                r.total = total;
                return r;

            }
            catch (Exception e)
            {
                r.success = false;
                r.message = e.Message;
                return r;
            }
        }


        #endregion

        #region POS查询
        /// <summary>
        /// 查询POS单
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public JObject QueryPos([FromBody] JObject data)
        {
            // Looks up a POS bill by flow number and builds the reply as a raw JObject. There is
            // no try block, so exceptions from the service reach the Web API pipeline. Error
            // replies carry success = false and message. A successful reply carries only
            // isShowDiscount and data, with no success property.
            var r = new JObject();

            #region 参数验证
            if (data == null)
            {
                r.Add(new JProperty("success", false));
                r.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return r;
            }
            if (data["flow_no"] == null)
            {
                r.Add(new JProperty("success", false));
                r.Add(new JProperty("message", string.Format(Message.ArgNull, "flow_no")));
                return r;
            }
            #endregion

            // The service fills msg through ref when it returns null. That text is sent back as
            // the message.
            string msg = "";
            var flow_no = data["flow_no"].ToObject<string>();
            // Operator, branch, branch trade type and area context are passed so the lookup is
            // limited to bills the current user may see.
            var result = ComAS.QueryPos(flow_no, this.CurrentOperId, this.CurrentBranchNo, this.CurrentBranchTradeType,
                IsAreaLogin, CurrentAreaNo, ref msg);
            if (result == null)
            {
                r.Add(new JProperty("success", false));
                r.Add(new JProperty("message", msg));
                return r;
            }

            //添加换货或销售单返回消费单折扣按钮是否显示
            var isShowDiscount = ComAS.GetSystemVal("isShowDiscount", "0").Trim() == "1" ? true : false;
            r.Add(new JProperty("isShowDiscount", isShowDiscount));
            // The whole result object is serialized into the reply with JObject.FromObject.
            r.Add(new JProperty("data", JObject.FromObject(result)));
            return r;
        }

        #endregion

        #region 供应商

        /// <summary>
        /// 根据供应商编码查询供应商实体
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<SupplyDTO> QueryPurchaseSupplyById([FromBody] JObject data)
        {
            // Looks up one supplier by code together with the branch and global context. The
            // service returns a match count and fills the supplier through an out parameter. data
            // is set only when that count takes the single-match branch.
            var r = new QueryOneResponseDTO<SupplyDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "data");
                    return r;
                }
                if (data["id"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "id");
                    return r;
                }
                #endregion

                var id = data["id"].ToObject<string>();
                // A whitespace-only code is rejected before any context is built.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    r.success = false;
                    r.message = string.Format("请输入供应商编码！");
                    return r;
                }

                // Context for supplier visibility: branch, league and header settings, trade type,
                // operator and the supplier-visibility flag. The project-role and supermarket-mode
                // flags are encoded as "1" or "0".
                var dcParam = new Dictionary<string, string>();
                dcParam.Add("branch_no", this.CurrentBranchNo);
                dcParam.Add("IsBranchLeague", GlobalContext.Gvar.IsBranchLeague.ToString());
                dcParam.Add("BranchHeader", GlobalContext.Gvar.BranchHeader);
                dcParam.Add("TradeType", this.CurrentBranchTradeType);
                dcParam.Add("OperId", this.CurrentOperId);
                dcParam.Add("IsSupVisible", this.CurrentBranchSupVisible.ToString());
                dcParam.Add("isProjectRole", GlobalContext.Gvar.IsProjectRole ? "1" : "0");
                dcParam.Add("isSupermarketMode", GlobalContext.Gvar.IsSupermarketMode ? "1" : "0");

                // The out parameter requires the service to assign this variable, so this initial
                // instance is always replaced.
                SupplyDTO list = new SupplyDTO();

                string msg = "";
                var result = ComAS.QueryPurchaseSupplyById(id, this.CurrentBranchNo, out list, ref msg, dcParam);
                // A result of 0 (none) or above 1 (several) copies the count and the service's
                // message, and data is not assigned. Every other result value takes the else
                // branch, where count is forced to 1.
                if (result == 0 || result > 1)
                {
                    r.count = result;
                    r.message = msg;
                }
                else
                {
                    r.data = list;
                    r.count = 1;
                }
                return r;
            }
            catch (Exception e)
            {
                r.success = false;
                r.message = e.Message;
                return r;
            }
        }

        /// <summary>
        /// Paged supplier list. It uses the same context dictionary as the single lookup and the
        /// same loadAll rule as the other grids. clsNo and status are optional filters that default
        /// to empty strings.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<SupplyDTO> QueryPurchaseSupplies([FromBody] JObject data)
        {
            var r = new GridResponseDTO<SupplyDTO>();
            try
            {
                #region 参数验证
                if (data == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "data");
                    return r;
                }
                if (data["rows"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "rows");
                    return r;
                }
                if (data["page"] == null)
                {
                    r.success = false;
                    r.message = string.Format(Message.ArgNull, "page");
                    return r;
                }
                #endregion
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var status = data["status"] == null ? "" : data["status"].ToObject<string>();

                // The dictionary must carry the same keys as in QueryPurchaseSupplyById so that
                // both endpoints scope suppliers the same way.
                var dcParam = new Dictionary<string, string>();
                dcParam.Add("branch_no", this.CurrentBranchNo);
                dcParam.Add("IsBranchLeague", GlobalContext.Gvar.IsBranchLeague.ToString());
                dcParam.Add("BranchHeader", GlobalContext.Gvar.BranchHeader);
                dcParam.Add("TradeType", this.CurrentBranchTradeType);
                dcParam.Add("OperId", this.CurrentOperId);
                dcParam.Add("IsSupVisible", this.CurrentBranchSupVisible.ToString());
                dcParam.Add("isProjectRole", GlobalContext.Gvar.IsProjectRole ? "1" : "0");
                dcParam.Add("isSupermarketMode", GlobalContext.Gvar.IsSupermarketMode ? "1" : "0");

                int total = 0;
                // The current branch number is passed both directly and inside dcParam.
                var list = ComAS.QueryPurchaseSupplies(clsNo, query, page, rows, status, this.CurrentBranchNo, out total, dcParam);
                if (loadAll)
                {
                    // With loadAll, total becomes the number of suppliers returned, not the
                    // service's out value.
                    total = list.Count;
                }
                if (list != null && list.Count > 0)
                {
                    r.rows.AddRange(list);
                }
                r.total = total;
                return r;
            }
            catch (Exception e)
            {
                r.success = false;
                r.message = e.Message;
                return r;
            }
        }
        #endregion
    }
}
