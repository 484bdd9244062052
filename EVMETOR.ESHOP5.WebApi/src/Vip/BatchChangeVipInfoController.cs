/*
 * Serves the VIP card list used for batch edits and applies changes to it. LoadData reads paging
 * and filter fields from the posted JSON and builds two filter lists: expression-tree predicates
 * and plain delegates for the consumption amount. It hands both lists, with the page values, to
 * _srv.LoadData, which returns a page and a total. ChangeSaleManExpress and BatchModify check the
 * required JSON keys and pass the trimmed or converted values, with CurrentOperId, to the same
 * service. Each endpoint catches exceptions and reports them as success = false with the exception
 * text, so a failure still returns a response body.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class BatchChangeVipInfoController : BaseController
    {
        #region fields
        private GridCommonAppService _gridAS;
        private SysSettingService _sys;
        private BatchChangeVipInfoAppService _srv;
        #endregion

        public BatchChangeVipInfoController()
            : base(new BatchChangeVipInfoAppService())
        {
            _gridAS = new GridCommonAppService();
            _sys = new SysSettingService();
            // The cast relies on BaseAS holding the BatchChangeVipInfoAppService given to the base
            // constructor just above; any other type there would throw InvalidCastException when
            // the controller is built.
            _srv = (BatchChangeVipInfoAppService)BaseAS;//我们简单使用强制类型转换
        }

        /// <summary>
        /// 获取分页数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GridResponseDTO<Application.Vip.BatchChangeVipInfoDTO> LoadData([FromBody] JObject data)
        {
            GridResponseDTO<Application.Vip.BatchChangeVipInfoDTO> response = new GridResponseDTO<Application.Vip.BatchChangeVipInfoDTO>();

            try
            {
                // Each missing required key ends the request at once, with success = false and the
                // ArgNull message naming that key; rows and page are required even when loadAll is
                // set.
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

                #region params
                // ToObject<int?> gives null for an explicit JSON null; a value that can't be
                // converted throws, and the catch below reports it.
                int? pageSize = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();
                // When loadAll is absent the request is paged.
                bool isLoadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                // loadAll overrides the page values: {rows: 20, page: 3, loadAll: true} sends null
                // for both, so the service gets no page bounds.
                pageSize = isLoadAll ? null : pageSize;
                pageIndex = isLoadAll ? null : pageIndex;

                bool? isAsc;
                Expression<Func<Application.Vip.BatchChangeVipInfoDTO, object>> orderBy = CreateOrderByExpression(data, out isAsc);
                List<Expression<Func<Application.Vip.BatchChangeVipInfoDTO, bool>>> baseWhereExp = CreateBaseWhereExpression(data);
                // The amount filters are delegates, not expression trees, so they can only run
                // against DTO objects in memory, while the base filters stay as expressions.
                List<Func<Application.Vip.BatchChangeVipInfoDTO, bool>> amtWhereExp = CreateAmtWhereExpression(data);

                #endregion

                #region exec query
                int tempTotal = 0;
                // The total arrives through the out parameter, apart from the rows in the returned
                // list.
                List<Application.Vip.BatchChangeVipInfoDTO> pageList = _srv.LoadData(baseWhereExp, amtWhereExp, pageIndex, pageSize, orderBy, isAsc, out tempTotal);
                response.total = tempTotal;
                #endregion
                #region glue res
                // A null or empty result adds nothing to rows, but the total from the service is
                // still set.
                if (pageList != null && pageList.Any())
                {
                    response.rows.AddRange(pageList);
                }
                #endregion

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
        /// 创建 字段 排序条件
        /// </summary>
        /// <param name="data"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        protected virtual Expression<Func<Application.Vip.BatchChangeVipInfoDTO, object>> CreateOrderByExpression(JObject data, out bool? asc)
        {
            asc = null;

            return null;

        }

        /// <summary>
        /// 创建数据库 搜索条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual List<Expression<Func<Application.Vip.BatchChangeVipInfoDTO, bool>>> CreateBaseWhereExpression(JObject data)
        {
            // Each filter that applies adds its own entry to the list. When data is null the list
            // stays empty, but LoadData has already rejected a null body.
            List<Expression<Func<Application.Vip.BatchChangeVipInfoDTO, bool>>> ret = new List<Expression<Func<Application.Vip.BatchChangeVipInfoDTO, bool>>>();

            if (data != null)
            {
                if (data["branch_no"] != null)
                {
                    // A JSON null becomes an empty string, and the value is trimmed, so a blank or
                    // whitespace-only field adds no filter; " 001 " becomes "001".
                    string branchNo = (data["branch_no"].ToObject<string>() ?? string.Empty).Trim();
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // Branch number, card id and mobile use Contains for partial matches,
                        // while sale_id and card_type must match exactly.
                        ret.Add(t => t.branch_no.Contains(branchNo));
                    }
                }

                #region 销售员 左连接 发卡人员
                if (data != null)
                {
                    if (data["sale_man"] != null)
                    {
                        string saleId = (data["sale_man"].ToObject<string>() ?? string.Empty).Trim();
                        //可以用简单查询
                        if (!string.IsNullOrEmpty(saleId))
                        {
                            ret.Add(t => t.sale_id == saleId);
                        }
                    }
                }
                #endregion

                if (data != null)
                {
                    if (data["card_type"] != null)
                    {
                        string cardType = (data["card_type"].ToObject<string>() ?? string.Empty).Trim();
                        if (!string.IsNullOrEmpty(cardType))
                        {
                            ret.Add(t => t.card_type == cardType);
                        }
                    }
                }

                if (data != null)
                {
                    if (data["card_id"] != null)
                    {
                        var CardId = (data["card_id"].ToObject<string>() ?? string.Empty).Trim();
                        if (!string.IsNullOrEmpty(CardId))
                        {
                            ret.Add(t => t.card_id.Contains(CardId));
                        }
                    }
                }

                if (data != null)
                {
                    if (data["mobile"] != null)
                    {
                        var mobile = (data["mobile"].ToObject<string>() ?? string.Empty).Trim();
                        if (!string.IsNullOrEmpty(mobile))
                        {
                            ret.Add(t => t.mobile.Contains(mobile));
                        }
                    }
                }

                if (data != null && data["pointGreater"] != null)
                {
                    // The bound is inclusive: pointGreater 100 keeps cards with now_acc_num equal
                    // to 100.
                    decimal? point = data["pointGreater"].ToObject<decimal?>();
                    if (point.HasValue)
                    {
                        ret.Add(t => t.now_acc_num >= point);
                    }
                }
                // Only cardAllStatus equal to "1" lifts the default restriction. An absent key, an
                // empty value or "0" all keep only cards with card_status "0" whose vip_end_date
                // is still ahead.
                if (data != null && data["cardAllStatus"] != null)
                {
                    string cardAllStatus = (data["cardAllStatus"].ToObject<string>() ?? string.Empty).Trim();
                    if (cardAllStatus != "1")
                    {
                        ret.Add(t => t.card_status == "0");
                        // DateTime.Now sits inside the expression tree, so it is read when the
                        // predicate is run or translated, not when it is added here.
                        ret.Add(t => t.vip_end_date > DateTime.Now);
                    }
                }
                else
                {
                    ret.Add(t => t.card_status == "0");
                    ret.Add(t => t.vip_end_date > DateTime.Now);
                }

            }

            return ret;
        }

        /// <summary>
        /// 创建数据库 搜索条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual List<Func<Application.Vip.BatchChangeVipInfoDTO, bool>> CreateAmtWhereExpression(JObject data)
        {
            // Both amount bounds are inclusive: amountGreater 50 with amountLess 200 keeps amounts
            // from 50 to 200, and either bound can be sent alone.
            List<Func<Application.Vip.BatchChangeVipInfoDTO, bool>> ret = new List<Func<Application.Vip.BatchChangeVipInfoDTO, bool>>();

            if (data != null && data["amountGreater"] != null)
            {
                decimal? amountGreater = data["amountGreater"].ToObject<decimal?>();
                if (amountGreater.HasValue)
                {
                    ret.Add(t =>
                    {
                        // consum_amt goes through SIConverter.TryDec, with 0 as its second
                        // argument, before the comparison; amountGreater is captured by the
                        // delegate, and .Value is reached only after HasValue was checked.
                        decimal amt = SIConverter.TryDec(t.consum_amt, 0);
                        return amt >= amountGreater.Value;
                    });
                }
            }
            if (data != null && data["amountLess"] != null)
            {
                decimal? amountLess = data["amountLess"].ToObject<decimal?>();
                if (amountLess.HasValue)
                {
                    ret.Add(t =>
                    {
                        decimal amt = SIConverter.TryDec(t.consum_amt, 0);
                        return amt <= amountLess.Value;
                    });
                }
            }
            return ret;
        }



        /// <summary>
        /// 批量更改管理员
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual BaseResponseDTO ChangeSaleManExpress([FromBody] JObject data)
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

                // Both the old and the new sale man must be present.
                if (data["oldSaleMan"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "oldSaleMan");
                    return response;
                }

                if (data["newSaleMan"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "newSaleMan");
                    return response;
                }

                #region params
                // An explicit JSON null passes the key checks above, but ToObject<string> then
                // returns null and Trim throws; the catch turns this into a failure response.
                string oldSaleMan = data["oldSaleMan"].ToObject<string>().Trim();
                string newSaleMan = data["newSaleMan"].ToObject<string>().Trim();
                #endregion

                string message;
                // The service's result and message are passed back unchanged, with CurrentOperId
                // as the operator.
                bool result = _srv.ChangeSaleManExpress(oldSaleMan, newSaleMan, CurrentOperId, out message);
                response.success = result;
                response.message = message;
            }
            catch (Exception ex)
            {
                response.success = false;
                // As in LoadData, only the exception message goes into the message.
                response.message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// 批量更改
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual BaseResponseDTO BatchModify([FromBody] JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();

            try
            {
                #region 验证
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return response;
                }

                // isAll and prop are always required. After that, cards is required when isAll is
                // false, and queryParams when it is true.
                if (data["isAll"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "isAll");
                    return response;
                }

                if (data["prop"] == null)
                {
                    response.success = false;
                    response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "prop");
                    return response;
                }
                #endregion

                #region params
                // A non-boolean isAll or a prop that isn't an object throws during conversion and
                // ends up in the catch.
                bool isAll = data["isAll"].ToObject<bool>();
                JObject changeProp = data["prop"].ToObject<JObject>();
                #endregion

                string message = string.Empty;
                if (isAll)
                {
                    if (data["queryParams"] == null)
                    {
                        response.success = false;
                        response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "queryParams");
                        return response;
                    }

                    JObject queryParams = data["queryParams"].ToObject<JObject>();

                    response.success = false;
                    message = "尚未添加根据查询条件获取修改目标的功能！";
                }
                else
                {
                    if (data["cards"] == null)
                    {
                        response.success = false;
                        response.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "cards");
                        return response;
                    }

                    // Each element of cards must convert to a string, or the conversion throws.
                    List<string> selectedCards = data["cards"].ToObject<List<string>>();

                    // The prop object is first reduced by GetChangePropDict to the keys the
                    // service understands.
                    response.success = _srv.BatchModify(selectedCards, GetChangePropDict(changeProp), CurrentOperId, out message);
                }

                // The message is copied from whichever branch ran, either the service's out value
                // or the text set in the isAll branch.
                response.message = message;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
            }

            return response;
        }



        /// <summary>
        /// Only five known keys are copied, and any other key in prop is dropped; an empty prop
        /// gives an empty dictionary. tags is stored under vip_label, and every other key keeps its
        /// name.
        /// </summary>
        protected virtual Dictionary<string, object> GetChangePropDict(JObject prop)
        {
            Dictionary<string, object> restult = new Dictionary<string, object>();

            if (prop["sale_man"] != null)
            {
                string sale_man = prop["sale_man"].ToObject<string>();
                restult.Add("sale_man", sale_man);
            }

            if (prop["guazhang"] != null)
            {
                // guazhang must convert to decimal; a null or non-numeric value throws, and
                // BatchModify's catch reports it.
                decimal gz = prop["guazhang"].ToObject<decimal>();
                restult.Add("guazhang", gz);
            }

            if (prop["tags"] != null)
            {
                List<string> tags = prop["tags"].ToObject<List<string>>();
                // The tags are stored as a List<string> under the key vip_label, so the service
                // must look them up by that name.
                restult.Add("vip_label", tags);
            }

            if (prop["endDateVip"] != null)
            {
                // Both end dates are passed on as raw strings, with no parsing or format check
                // here.
                string endDate = prop["endDateVip"].ToObject<string>();
                restult.Add("endDateVip", endDate);
            }
            if (prop["endDateSav"] != null)
            {
                string endDate = prop["endDateSav"].ToObject<string>();
                restult.Add("endDateSav", endDate);
            }

            return restult;
        }
    }
}
