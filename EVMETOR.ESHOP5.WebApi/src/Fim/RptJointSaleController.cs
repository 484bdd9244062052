/*
 * Adds two branch lookups to the report handling it inherits for RptJointSaleDTO. QueryBranchById
 * resolves a single branch code. QueryBranches returns either a page of branches or the full list.
 * Both methods check the JSON body key by key, derive isSup from filterTradeType, and call
 * CommonAppService.QueryBranchesForSupplierSettlement with the current branch number and the
 * global branch header. Both methods run entirely inside try blocks, so validation failures and
 * caught exceptions come back as success = false with a message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 经销代销往来账 异动单 Controller
    /// </summary>
    public class RptJointSaleController : BaseReportController<RptJointSaleDTO>
    {
        /// <summary>
        /// This service is shared by both lookups and is created once per controller instance in
        /// the constructor.
        /// </summary>
        private CommonAppService ComAS;

        public RptJointSaleController() : base(new RptJointSaleAppService())
        {
            ComAS = new CommonAppService();
        }

        /// <summary>
        /// 查询分店信息
        /// </summary>
        /// <param name="data">{id：分店编码}</param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody] JObject data)
        {
            // Every exit path returns this object, and failures only set success and message on
            // it.
            QueryOneResponseDTO<BranchDTO> response = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                #region 参数验证

                // The presence checks run in this order: data, id, clsNo, filterTradeType. The
                // first missing key is named in the Message.ArgNull text, and nothing after it
                // runs.
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "id");
                    return response;
                }

                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "clsNo");
                    return response;
                }


                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }

                //分店编码
                string id = data["id"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                // Only the exact text "5" turns isSup off. Any other value, including "" or "1",
                // leaves it true.
                bool isSup = filterTradeType != "5";
                // A code made only of spaces, such as "  ", is rejected here. The id passed to the
                // service afterwards is the untrimmed value.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    response.success = false;
                    response.message = $"请输入分店编码！";
                    return response;
                }

                //子类编码
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                //总部Header
                string branchHeader = GlobalContext.Gvar.BranchHeader;

                int count = 0;
                // The id is passed in the search-text position, with null page and rows. Count is
                // passed by reference, but the response reports branches.Count instead.
                var branches = ComAS.QueryBranchesForSupplierSettlement(CurrentBranchNo, branchHeader, isSup, clsNo, id, null, null, ref count, null);

                if (branches != null && branches.Count > 0)
                {
                    // More than one match is treated as ambiguous. Data stays null while count
                    // carries the number of matches, for example 3, so the client can tell this
                    // case apart from a miss.
                    if (branches.Count > 1)
                    {
                        response.data = null;
                        response.count = branches.Count;
                    }
                    else
                    {
                        response.data = branches[0];
                        response.count = branches.Count;
                    }
                }
                else
                {
                    // No match gives count 0 and a not-found message that names the code. Success
                    // is not touched on this path.
                    response.data = null;
                    response.count = 0;
                    response.message = $"分店【{id}】不存在！";
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception inside the try block, for example ToObject failing on a token of
                // the wrong type, is returned as success = false carrying the exception text.
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Returns a grid of branches, paged by page and rows unless loadAll is true. It checks
        /// clsNo and filterTradeType the same way as QueryBranchById, but it requires rows and page
        /// where that method requires id.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody] JObject data)
        {
            GridResponseDTO<BranchDTO> response = new GridResponseDTO<BranchDTO>();
            try
            {
                #region 参数验证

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


                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "clsNo");
                    return response;
                }

                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }


                #endregion

                //行数
                int? rows = data["rows"].ToObject<int?>();
                //页码
                int? page = data["page"].ToObject<int?>();

                #region 根据参数设置 是否加载全部

                // loadAll is optional and defaults to false. When it is true, page and rows are
                // set to null before the service call, even though both keys still had to be
                // present to pass validation.
                bool loadAll = false;
                if (data["loadAll"] != null)
                    loadAll = data["loadAll"].ToObject<bool>();

                //加载全部
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }

                #endregion

                //查询条件
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                //子类编码
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                bool isSup = filterTradeType != "5";
                int count = 0;
                //总部Header
                string branchHeader = GlobalContext.Gvar.BranchHeader;

                // query is the free-text filter and is "" when absent. isSup follows the same "5"
                // rule as in QueryBranchById, and count is passed by reference and becomes the
                // grid total.
                var branches = ComAS.QueryBranchesForSupplierSettlement(CurrentBranchNo, branchHeader, isSup, clsNo, query, page, rows, ref count, null);



                // With loadAll the total comes from the returned list rather than from the ref
                // count. For example, 37 returned branches give a total of 37.
                if (loadAll)
                    count = branches.Count;

                // A null or empty result adds no rows, so the response carries only the total.
                if (branches != null && branches.Count > 0)
                    response.rows.AddRange(branches);

                response.total = count;
            }
            catch (Exception ex)
            {
                // Exceptions are reported the same way as in QueryBranchById.
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }
    }
}
