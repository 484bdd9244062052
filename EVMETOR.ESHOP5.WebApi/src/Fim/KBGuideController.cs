/*
 * Serves two POST endpoints that take a JSON body, check it for required keys and read the paging
 * values. Each endpoint then passes a parameter dictionary from CreateQueryParamDic, together with
 * the caller's area, branch and login context, to the KBGuideAppService held by the base
 * controller. Results come back in a GridResponseDTO. Validation failures and exceptions are
 * reported through success=false and message rather than HTTP errors. total is set to the number
 * of rows returned by this call.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;

using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    public class KBGuideController : BaseController
    {
        /// <summary>
        /// The service passed to the base constructor is what AppService later recovers by casting
        /// BaseAS, so the two must stay the same type.
        /// </summary>
        public KBGuideController() : base(new KBGuideAppService())
        {

        }


        private KBGuideAppService AppService
        {
            get
            {
                return (KBGuideAppService)this.BaseAS;
            }
        }

        [HttpPost]
        public GridResponseDTO<KBGuideItemDTO> QueryGuideItemData([FromBody]JObject data)
        {
            GridResponseDTO<KBGuideItemDTO> result = new GridResponseDTO<KBGuideItemDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return result;
                }
                // Checks run in order data, rows, page, so only the first missing key is reported.
                // A key sent as JSON null passes, because the indexer returns a null JValue rather
                // than C# null, and ToObject then yields a null int?.
                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return result;
                }
                if (data["page"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return result;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll is false when absent. When true, both paging values are dropped, so
                // rows=20, page=3 become null, null.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? (int?)null : rows;
                page = loadAll ? (int?)null : page;

                // Stays 0 when the service returns null or an empty list, and the response still
                // reports success.
                Int32 recordCount2 = 0;
                var dicParams = CreateQueryParamDic(data);
                List<KBGuideItemDTO> list = AppService.QueryGuideItemData(dicParams, page, rows,CurrentAreaNo, CurrentBranchNo, IsAreaLogin);
                if (list != null && list.Count > 0)
                {
                    result.rows.AddRange(list);
                    recordCount2 = list.Count;
                }

                result.total = recordCount2;

                return result;
            }
            catch (Exception ex)
            {
                // Any exception, such as a conversion failure from ToObject on "rows":"abc", is
                // returned as a failed response carrying the exception text.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        [HttpPost]
        public GridResponseDTO<KBGuideOrderDTO> QueryGuideBuildKB([FromBody]JObject data)
        {
            GridResponseDTO<KBGuideOrderDTO> result = new GridResponseDTO<KBGuideOrderDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return result;
                }
                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return result;
                }
                if (data["page"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return result;
                }
                // voucher_no, branch_list and list are only checked for presence here. Their
                // values reach the service, if at all, through dicParams.
                if (data["voucher_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "voucher_no");
                    return result;
                }
                if (data["branch_list"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "branch_list");
                    return result;
                }
                if (data["list"] == null)
                {
                    result.success = false;
                    result.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "list");
                    return result;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // Unlike QueryGuideItemData, loadAll sets rows to 0 here instead of null, while
                // page still becomes null.
                rows = loadAll ? 0 : rows;
                page = loadAll ? (int?)null : page;

                Int32 recordCount2 = 0;
                var dicParams = CreateQueryParamDic(data);
                string message = "";
                // message and focusHelper are outputs filled by the service. A null list is how
                // the service signals failure.
                FocusHelper focusHelper = new FocusHelper();
                List<KBGuideOrderDTO> list = AppService.QueryGuideBuildKB(dicParams, page, rows, CurrentOperId, CurrentAreaNo, CurrentBranchNo, IsAreaLogin, ref message, focusHelper);
                if (list == null)
                {
                    // focus is attached only when the helper has both a key and a non-empty field;
                    // otherwise the caller gets just the message.
                    if (focusHelper.key != null && !string.IsNullOrEmpty(focusHelper.field))
                    {
                        result.focus = focusHelper;
                    }
                    result.success = false;
                    result.message = message;
                    return result;
                }
                if (list != null && list.Count > 0)
                {
                    result.rows.AddRange(list);
                    recordCount2 = list.Count;
                }

                // Counts only the rows returned, so with loadAll off this is at most one page's
                // worth.
                result.total = recordCount2;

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
