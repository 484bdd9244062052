/*
 * Exposes the replenishment trace report through BaseReportController and adds two branch lookup
 * endpoints. Both read trade type, filter trade type and class number from the JSON body and add
 * the session's branch, area login flag, area number and operator id. They pass everything to
 * RptReplenishTraceAppService through the AppService property. QueryBranchById resolves one branch
 * and reports how many matched; QueryBranches returns a paged or full list with a total. Missing
 * keys and exceptions come back as success false with a message.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class RptReplenishTraceController : BaseReportController<RptReplenishTraceDTO>
    {
        /// <summary>
        /// The service handed to the base here is the one AppService later casts back out of
        /// BaseAS.
        /// </summary>
        public RptReplenishTraceController()
            : base(new RptReplenishTraceAppService())
        {
        }

        /// <summary>
        /// Gives a typed view of BaseAS; the cast throws InvalidCastException if the base holds a
        /// different service type.
        /// </summary>
        public RptReplenishTraceAppService AppService
        {
            get
            {
                return (RptReplenishTraceAppService)this.BaseAS;
            }
        }
  

#region   自定义

        /// <summary>
        /// 查询单个门店
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            // The required keys (data, id, tradeType, filterTradeType, clsNo) are checked for
            // presence first, in that order, and the message names the first one missing.
            // chainStoreType is optional.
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

                string id = data["id"].ToObject<string>();
                // A present id that is empty or only whitespace is rejected, but the id passed to
                // the service is not trimmed.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入仓库编码！", id);
                    return result;
                }

                string sheetTradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                //增加连锁门店类型查询
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();

                // The caller's own branch trade type comes from the session and is passed along
                // with the sheet trade type read from the body.
                string branchTradeType = this.CurrentBranchTradeType;
                string status = null;
                if (data["status"] != null)
                {
                    status = data["status"].ToObject<string>();
                }
                List<BranchDTO> branchDTOs = new List<BranchDTO>();
                // The lookup is scoped by the session's branch number, area login flag, area
                // number and operator id, plus the chain store type.
                branchDTOs = this.AppService.QueryBranchById(id, branchTradeType, sheetTradeType, filterTradeType, clsNo, this.CurrentBranchNo, this.IsAreaLogin, this.CurrentAreaNo, this.CurrentOperId, chainStoreType);
                if (branchDTOs != null && branchDTOs.Count > 0)
                {
                    // With more than one match, data stays null and only the count is returned.
                    // For example, id "01" matching three branches gives count 3 and no branch.
                    // Exactly one match returns that branch with count 1.
                    if (branchDTOs.Count > 1)
                    {
                        result.data = null;
                        result.count = branchDTOs.Count;
                    }
                    else
                    {
                        result.data = branchDTOs[0];
                        result.count = branchDTOs.Count;
                    }
                }
                else
                {
                    // When nothing matches, count is set to 0 and the message names the id, but
                    // success is not set to false, so callers must check count.
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("分店【{0}】不存在！", id);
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
        /// 查询多个门店
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            // The keys rows, page, tradeType, filterTradeType and clsNo are required and checked
            // in that order. query, loadAll and chainStoreType are optional, with query defaulting
            // to "" and chainStoreType to "0".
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
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // With loadAll, the service gets null page and rows, and the returned total is
                // later replaced by the list length; 120 branches loaded give a total of 120.
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string sheetTradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string status = null;
                if (data["status"] != null)
                {
                    status = data["status"].ToObject<string>();
                }
                //增加连锁门店类型查询
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();

                string branchTradeType = this.CurrentBranchTradeType;
                int totalCount = 0;
                List<BranchDTO> branchDtos = new List<BranchDTO>();
                // Uses the same session scoping as QueryBranchById, plus the free-text query and
                // the paging values.
                branchDtos = this.AppService.QueryBranches(this.CurrentBranchNo, branchTradeType, this.IsAreaLogin, this.CurrentAreaNo, clsNo, sheetTradeType, filterTradeType, query, page, rows, out totalCount, this.CurrentOperId, chainStoreType);
                if (loadAll)
                {
                    totalCount = branchDtos.Count;
                }
                if (branchDtos != null && branchDtos.Count > 0)
                {
                    result.rows.AddRange(branchDtos);
                }
                // The total is set even when no rows come back, so an empty page still reports the
                // service's count.
                result.total = totalCount;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
        #endregion 
    }
}
