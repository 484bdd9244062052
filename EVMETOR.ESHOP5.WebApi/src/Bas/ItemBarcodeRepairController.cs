/*
 * Serves the barcode repair report through the base report controller, which is built with an
 * ItemBarcodeRepairAppService that every endpoint here casts BaseAS back to. QueryNew validates
 * the paging fields and converts page and rows into an inclusive row range. It then passes that
 * range, the sort settings, the filter conditions and the current operator, branch and area
 * context to the service. Repair and Revert pass the parameter dictionary built by
 * CreateQueryParamDic to the service and echo the returned rows and total. Each endpoint turns
 * service failures and exceptions into a failed grid response with a message.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using EVMETOR.ISHOP4;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ISHOP4.WEBSERVICE;


namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class ItemBarcodeRepairController : BaseReportController<ItemBarcodeRepairDTO>
    {
        public ItemBarcodeRepairController() : base(new ItemBarcodeRepairAppService())
        {

        }

        /// <summary>
        /// 查询条码
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns></returns>
        [HttpPost, HttpGet]
        public GridResponseDTO<ItemBarcodeRepairDTO> QueryNew([FromBody]JObject data)
        {
            var response = new GridResponseDTO<ItemBarcodeRepairDTO>();

            try
            {
                // The body, rows and page are required before any parsing; sort and order are
                // optional.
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
                int pageSize = data["rows"].ToObject<int>();
                int pageIndex = data["page"].ToObject<int>();
                string sortName = (data["sort"] != null) ? data["sort"].ToObject<string>() : null;
                string sortOrder = (data["order"] != null) ? data["order"].ToObject<string>() : null;
                bool isAsc = true;
                // Sorting is descending only when a sort column is given and order is exactly
                // "desc" in lower case; "DESC" or a missing sort column keeps ascending order.
                if (!string.IsNullOrEmpty(sortName) && sortOrder == "desc")
                {
                    isAsc = false;
                }
                Dictionary<string, JToken> conditionDic = CreateDic(data);

                // Converts the page number to a 1-based inclusive range: page 3 with rows 20 gives
                // offset 41 and limit 60, and page 1 gives rows 1 to 20.
                int offset = (pageIndex - 1) * pageSize + 1;
                int limit = offset + pageSize - 1;
                // Passes the row range, sort, conditions, the login context and the current time
                // to the service in a single call.
                var result = (BaseAS as ItemBarcodeRepairAppService).QueryNew(offset, limit, sortName, isAsc, conditionDic, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, DateTime.Now);
                if (!result.IsSuccess)
                {
                    response.success = false;
                    response.message = result.Message;
                    return response;
                }
                response.success = true;
                // On success the service's own message is passed through, unlike Repair and
                // Revert, which replace it with fixed text.
                response.message = result.Message;
                response.rows = result.Rows;
                response.total = result.Total;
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
        /// 修复条码
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns></returns>
        [HttpPost, HttpGet]
        public GridResponseDTO<ItemBarcodeRepairDTO> Repair([FromBody]JObject data)
        {
            var response = new GridResponseDTO<ItemBarcodeRepairDTO>();

            try
            {
                // No body checks are made here; whatever CreateQueryParamDic builds from the body
                // goes straight to the service.
                Dictionary<string, object> parameterDic = CreateQueryParamDic(data);
                var result = (BaseAS as ItemBarcodeRepairAppService).Repair(parameterDic);
                if (!result.IsSuccess)
                {
                    response.success = false;
                    response.message = result.Message;
                    return response;
                }
                response.success = true;
                // Success replaces the service's message with a fixed confirmation; only failures
                // surface the service's text.
                response.message = "操作成功！";
                response.rows = result.Rows;
                response.total = result.Total;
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
        /// 还原已修复的条码
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns></returns>
        [HttpPost, HttpGet]
        public GridResponseDTO<ItemBarcodeRepairDTO> Revert([FromBody]JObject data)
        {
            var response = new GridResponseDTO<ItemBarcodeRepairDTO>();

            try
            {
                Dictionary<string, object> parameterDic = CreateQueryParamDic(data);
                // Mirrors Repair, calling the service's Revert with a parameter dictionary built
                // the same way.
                var result = (BaseAS as ItemBarcodeRepairAppService).Revert(parameterDic);
                if (!result.IsSuccess)
                {
                    response.success = false;
                    response.message = result.Message;
                    return response;
                }
                response.success = true;
                response.message = "操作成功！";
                response.rows = result.Rows;
                response.total = result.Total;
                return response;
            }
            catch (Exception ex)
            {
                // Exceptions from building the parameters or from the service become a failed
                // response carrying the exception message.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
