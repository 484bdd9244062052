using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Replenishment-trace state report controller. Besides the inherited report endpoints, it adds
    /// branch lookup by code and paged branch listing.
    /// </summary>
    public class RptReplenishTraceStateController : BaseReportController<RptReplenishTraceStateDTO>
    {
        public RptReplenishTraceStateController()
            : base(new RptReplenishTraceStateAppService())
        {
        }

        /// <summary>
        /// Hides the base AppService with the concrete type so the branch queries can be called.
        /// The cast holds because the constructor always passes this type.
        /// </summary>
        public new RptReplenishTraceStateAppService AppService
        {
            get { return (RptReplenishTraceStateAppService)this.BaseAS; }
        }

        /// <summary>
        /// Looks up branches by code. Every failure, including a thrown exception, returns
        /// success=false with a message rather than an HTTP error.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody] JObject data)
        {
            QueryOneResponseDTO<BranchDTO> result = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }

                // tradeType, filterTradeType and clsNo must be present as keys, though an empty
                // string passes. chainStoreType and status are optional.
                if (data["tradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "tradeType");
                    return result;
                }

                if (data["filterTradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "filterTradeType");
                    return result;
                }


                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }

                // A JSON null id makes Trim throw; the catch below turns that into a failure
                // message.
                string id = (data["id"]).ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入仓库编码！", id);
                    return result;
                }

                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                // chainStoreType defaults to "0" when the key is absent.
                var chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();

                // status starts from the logged-in branch's trade type.
                string status = this.CurrentBranchTradeType;
                if (data["status"] != null)
                {
                    status = data["status"].ToObject<string>();
                }

                List<BranchDTO> branchs = new List<BranchDTO>();
                branchs = this.AppService.QueryBranchById(id, status, tradeType, filterTradeType, clsNo, this.CurrentBranchNo, this.IsAreaLogin, this.CurrentAreaNo, this.CurrentOperId, chainStoreType);
                // Exactly one match fills data. Several matches leave data null and give only the
                // count, so callers must read count to tell "several" from "none".
                if (branchs != null && branchs.Count > 0)
                {
                    if (branchs.Count > 1)
                    {
                        result.data = null;
                        result.count = branchs.Count;
                    }
                    else
                    {
                        result.data = branchs[0];
                        result.count = branchs.Count;
                    }
                }
                else
                {
                    // No match is still a success; only count 0 and the message signal it.
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("分店【{0}】不存在！", id);
                }

                return result;
            }
            catch (Exception ex)
            {
                // The raw exception text is passed back to the caller.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Lists branches page by page. The rows and page keys are required even when loadAll is
        /// set.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody] JObject data)
        {
            GridResponseDTO<BranchDTO> result = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }
                if (data["page"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "page");
                    return result;
                }

                if (data["tradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "tradeType");
                    return result;
                }
                if (data["filterTradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "filterTradeType");
                    return result;
                }
                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll clears paging so every branch is returned; for example, loadAll true
                // with rows 20 and page 3 still returns all rows.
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


                // Here a status sent in the request overrides the logged-in branch's trade type.
                string status = this.CurrentBranchTradeType;
                if (data["status"] != null)
                {
                    status = data["status"].ToObject<string>();
                }

                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();

                int count = 0;
                List<BranchDTO> branchs = new List<BranchDTO>();
                // count receives the service's total, which with paging can exceed the rows
                // returned, for example 20 rows of 137.
                branchs = this.AppService.QueryBranches(this.CurrentBranchNo, status, this.IsAreaLogin, this.CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, out count, this.CurrentOperId, chainStoreType);
                // With loadAll, the total is the number of rows actually returned.
                if (loadAll)
                {
                    count = branchs.Count;
                }
                if (branchs != null && branchs.Count > 0)
                {
                    result.rows.AddRange(branchs);
                }
                // total is set even when no rows come back.
                result.total = count;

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
