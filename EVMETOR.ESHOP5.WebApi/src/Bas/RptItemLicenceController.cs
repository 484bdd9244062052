/*
 * Serves the item licence report through the inherited report endpoints and adds two warehouse
 * lookups. Both lookups check that every required key is present in the JSON body, then read the
 * filter values. They pass these, together with the caller's branch and area context from the base
 * controller, to the report service, reaching it through the rptAs cast. Failures are reported
 * through success and message, not thrown. QueryBranchById resolves one warehouse code, while
 * QueryBranches returns a paged or full list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RptItemLicenceController : BaseReportController<RptItemLicenceDTO>
    {
        private CommonAppService ComAS;
        /// <summary>
        /// The base stores this service as ReportAS, and rptAs depends on it being this concrete
        /// type.
        /// </summary>
        public RptItemLicenceController() : base(new RptItemLicenceAppService()) {
            ComAS = new CommonAppService();
        }

        public RptItemLicenceAppService rptAs
        {
            get
            {
                // The cast holds only because the constructor passes a RptItemLicenceAppService to
                // the base.
                return (RptItemLicenceAppService)this.ReportAS;
            }
        }

        #region 仓库相关

        /// <summary>
        /// Requires id, tradeType, filterTradeType and clsNo; each missing key returns a failure
        /// naming that key before any lookup runs.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            QueryOneResponseDTO<BranchDTO> res = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["id"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id");
                    return res;
                }
                if (data["tradeType"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "tradeType");
                    return res;
                }
                if (data["filterTradeType"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "filterTradeType");
                    return res;
                }
                if (data["clsNo"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "clsNo");
                    return res;
                }

                string id = data["id"].ToObject<string>();
                // An id that is blank after trimming is rejected with a prompt to enter a
                // warehouse code.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    res.success = false;
                    res.message = string.Format("请输入仓库编码！", id);
                    return res;
                }
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                // The service returns every warehouse matching the code within the current branch
                // and area context, so more than one row can come back.
                var DtoList = this.rptAs.QueryBranchById(id, tradeType, filterTradeType, clsNo, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
               
                // With 3 matches, data is null and count is 3; with 1 match, data holds that row
                // and count is 1; with none, count is 0 and the message names the missing code,
                // while success is not set here.
                if (DtoList != null && DtoList.Count > 0)
                {
                    if (DtoList.Count > 1)
                    {
                        res.data = null;
                        res.count = DtoList.Count;
                    }
                    else
                    {
                        res.data = DtoList.First();
                        res.count = DtoList.Count;
                    }

                }
                else
                {
                    res.data = null;
                    res.count = 0;
                    res.message = string.Format("仓库【{0}】不存在！", id);
                }

                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// Requires rows, page, tradeType, filterTradeType and clsNo; query and loadAll are
        /// optional.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            GridResponseDTO<BranchDTO> res = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return res;
                }
                if (data["tradeType"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "tradeType");
                    return res;
                }
                if (data["filterTradeType"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "tradeType");
                    return res;
                }

                if (data["clsNo"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "clsNo");
                    return res;
                }

                // A JSON null in rows or page yields a null value, not an exception.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                // With loadAll true, page and rows are cleared so the service is asked for the
                // whole list rather than one page.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int records = 0;
                // records receives the total match count from the service, which can exceed the
                // number of rows returned for one page.
                var DtoList = this.rptAs.QueryBranches(CurrentBranchNo, IsAreaLogin, CurrentAreaNo,clsNo,tradeType,filterTradeType, query, page, rows, out records);
                if (loadAll)
                {
                    // When everything is loaded, the list length itself is the total.
                    records = DtoList.Count;
                }
                // Rows are appended only when the list is non-empty, so no match leaves the
                // response rows untouched.
                if (DtoList != null && DtoList.Count > 0)
                {
                    res.rows.AddRange(DtoList);
                }
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
        #endregion

    }
}
