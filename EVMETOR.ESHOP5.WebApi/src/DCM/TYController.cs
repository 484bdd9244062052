/*
 * A Web API controller for one sheet type stored in t_im_sheet_master, built on
 * BaseBusinessController. It overrides the base class hooks: price completion for item number
 * lists, the filter and sort expressions for the sheet list, the extra client settings, and the
 * default export grid. It also serves four branch lookup endpoints. Work goes to the TYAppService
 * held by the base class, or to a new CommonAppService. The four lookup endpoints check their
 * input keys and catch exceptions, and they report problems through the success and message fields
 * of the response.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// 退货
    /// </summary>
    public class TYController : BaseBusinessController<TYMasterDTO, TYDetailDTO, TYOrderDTO, TYItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Passes a new TYAppService to the base class, which keeps it as BaseAS. Every TYAS call
        /// in this controller uses that one instance.
        /// </summary>
        public TYController()
            : base(new TYAppService())
        {

        }
        #region properties

        /// <summary>
        /// Casts the base class service back to TYAppService. The cast matches the instance that
        /// the constructor supplies.
        /// </summary>
        protected TYAppService TYAS
        {
            get
            {
                return (TYAppService)this.BaseAS;
            }
        }
        #endregion

        #region "提供相关查询商品信息基类方法重写"

        /// <summary>
        /// 查询补充指定商品详情列表中数据的各个单价信息(子类需要重写方法)
        /// </summary>
        /// <param name="branchNo">机构编码(一般单位机构、可配送单位、或业务往来对象的机构编码)</param>
        /// <param name="itemNos">商品信息编码列表</param>
        /// <returns>
        /// 核价后的商品信息列表
        /// </returns>
        protected override List<TYDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Builds one detail DTO per item number, in input order, with only item_no set.
            // Duplicate numbers give duplicate rows, and an empty list gives an empty result.
            List<TYDetailDTO> retDTO = new List<TYDetailDTO>();
            itemNos.ForEach(p=>
                {
                    retDTO.Add(new TYDetailDTO() { item_no=p});
                });
            // The list is passed to CompletePriceInfo and the same list object is returned. Any
            // price values must come from that call changing these DTOs.
            TYAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        #endregion

        #region 重写基类List Action方法

        /// <summary>
        /// 列表查询功能相关查询条件的组装
        /// </summary>
        /// <param name="data">参数信息JObject对象</param>
        /// <returns>组装后的查询条件</returns>
        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Each entry is one condition on the master row. A key that is absent, JSON null or
            // empty adds no condition.
            var funcWhere = new List<Expression<Func<t_im_sheet_master, bool>>>();

            #region 大数据之前组装的过滤条件
            // A key that is present with a JSON null value passes this check. ToObject<DateTime?>
            // then yields null and HasValue is false, so no condition is added.
            if (data["beginDate"] != null)
            {
                var bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                {
                    // The lower bound is inclusive and compares the full oper_date, including its
                    // time part.
                    funcWhere.Add(m => m.oper_date >= bDate);
                }
            }
            if (data["endDate"] != null)
            {
                var eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // Moves the end of the range to 23:59:59. A bare date such as D 00:00:00
                    // becomes D 23:59:59, so rows from all of day D are kept. If the value already
                    // has a time, such as D 12:00, the bound becomes D+1 11:59:59.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    funcWhere.Add(m => m.oper_date <= eDate);
                }
            }
            if (data["memo"] != null)
            {
                var memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    // Substring match on memo, so the value "abc" also keeps memos such as
                    // "xabcx".
                    funcWhere.Add(m => m.memo.Contains(memo));
                }
            }
            if (data["sheetNo"] != null)
            {
                var sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    // Substring match, so part of a sheet number is enough to find the sheet.
                    funcWhere.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            if (data["operId"] != null)
            {
                var operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    // Exact match on the operator id, not a pattern.
                    funcWhere.Add(m => m.oper_id == operId); // 经办人，不匹配经办人姓名，模糊查询，性能太差
                }
            }

            if (data["approved"] != null)
            {
                // Uppercasing makes "true", "True" and "TRUE" all equal. Any value other than ALL
                // or TRUE, such as "false", selects the other branch.
                var approved = data["approved"].ToObject<string>().ToUpper();
                if (approved != "ALL")
                {
                    if (approved == "TRUE")
                    {
                        // Rows whose approve_flag is null are left out by both this condition and
                        // the one below.
                        funcWhere.Add(x => x.approve_flag != null && x.approve_flag == "1"); // 模糊查询已审核单据时，则以参数为主
                    }
                    else
                    {
                        // Keeps rows whose approve_flag is not null and is not "1".
                        funcWhere.Add(x => x.approve_flag != null && x.approve_flag != "1"); // 模糊查询未审核单据时，则以参数为主
                    }
                }
            }

            if (data["orderStatus"] != null)
            {
                // The parameter is uppercased and trimmed, but the column is only trimmed before
                // the comparison. Rows with a null order_status never match.
                var orderStatus = data["orderStatus"].ToObject<string>().ToUpper();
                if (orderStatus != "ALL")
                {
                    funcWhere.Add(t => t.order_status != null && t.order_status.Trim() == orderStatus.Trim());
                }
            }
            #endregion
            #region 权限

            // Only for this one operator id are both branch conditions below skipped. The trans_no
            // condition after this block is still added for every caller.
            if (this.CurrentOperId != "1001")// 如果是系统管理员不需要做下面的过滤
            {
                if (IsAreaLogin)
                {
                    /// 区域登陆查看授权机构的单据
                    var instance = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();
                    // Gets the branch codes this operator may see, for the current branch and
                    // area.
                    var grantBra = instance.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    var grantBraList = grantBra.GrantBranchNoList();
                    // Compares the first four characters of d_branch_no with the granted list. For
                    // example, "0102" in the list keeps every row whose d_branch_no begins with
                    // "0102".
                    funcWhere.Add(m => grantBraList.Contains(m.d_branch_no.Substring(0, 4)));
                }
                else
                {
                    // Compares exactly four leading characters of branch_flag with the whole
                    // CurrentBranchNo. Rows can match only when CurrentBranchNo is four characters
                    // long.
                    funcWhere.Add(m => m.branch_flag.Substring(0, 4) == this.CurrentBranchNo); // 当前账套中的机构过滤条件
                }
            }
            // The enum string is computed here, so the expression captures a plain string value
            // rather than a method call.
            string transNo = AppEnum.TY.GetStringValue();
            funcWhere.Add(m => m.trans_no == transNo); // 退货过滤
            #endregion
            #region 精职查询

            if(data["branchNo"] != null)
            {
                var branchNo = data["branchNo"].ToObject<string>();
                if (! string.IsNullOrEmpty(branchNo))
                {
                    // The prefix filter is added alongside the permission conditions and does not
                    // replace them. A branchNo outside the granted branches therefore returns no
                    // rows.
                    funcWhere.Add(m => m.d_branch_no.StartsWith(branchNo)); // 按照机构编码进行查询
                }
            }


            #endregion
            return funcWhere;
        }

        /// <summary>
        /// 创建列表查询功能中存在的排序表达式
        /// </summary>
        /// <param name="data">参数信息JObject对象</param>
        /// <param name="asc">是否升序</param>
        /// <returns>排序表达式</returns>
        protected override Expression<Func<TYOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Stays null when sort is empty or is not one of the six listed names.
            Expression<Func<TYOrderDTO, object>> orderBy = null;
            #region 从请求中取得具体数据
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact lowercase "asc" gives ascending order. "ASC", "desc" or a missing
            // order all give descending.
            asc = (order == "asc");
            #endregion

            if (!string.IsNullOrEmpty(sort))
            {
                // approved, oper_date and sheet_amt are each wrapped in a single-member anonymous
                // object, while the string columns are returned directly as the key.
                switch (sort)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "approved":
                        orderBy = e => new { approved = e.approved };
                        break;
                    case "branch_name":
                        orderBy = e => e.branch_name;
                        break;
                    case "d_branch_name":
                        orderBy = e => e.d_branch_name;
                        break;
                    case "oper_date":
                        orderBy = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        orderBy = e => new { sheet_amt = e.sheet_amt };
                        break;
                }
            }
            return orderBy;
        }

        /// <summary>
        /// 配置子单据功能的系统参数信息
        /// </summary>
        /// <param name="setting">参数信息的JObject对象，通过该对象设定相关配置信息给客户端</param>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // Fetched before the base settings are written. If this call throws, setting is left
            // untouched.
            var tryStock = TYAS.GetCurrentTryStock(CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, CurrentOperId);

            // Base settings are added first. JObject.Add throws on a duplicate property name, so
            // the base class must not already add the three names below.
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("queryDayRange", TYAS.QueryDayRange));
            setting.Add(new JProperty("currentTryStockNo", tryStock.id));
            setting.Add(new JProperty("currentTryStockName", tryStock.name));
        }

        #endregion

        /// <summary>
        /// 导出单据相关表格详细信息
        /// </summary>
        /// <param name="data">查询条件JObject对象</param>
        /// <returns>导出Excel列信息</returns>
        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            ///出库默认导出枚举
            if (data["gridFlag"] == null)
            {
                // Applies only when the key is absent. A gridFlag sent as JSON null is present and
                // is passed on unchanged.
                data.Add("gridFlag", "TYGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 获取全部仓库信息
        /// </summary>
        /// <param name="data">查询条件数据</param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            // Each check below returns on the first missing key. Required keys are rows, page,
            // tradeType, filterTradeType and clsNo, while query and loadAll are optional.
            GridResponseDTO<BranchDTO> queryRes = new GridResponseDTO<BranchDTO>() { };
            try
            {
                if (data == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return queryRes;
                }
                if (data["rows"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return queryRes;
                }
                if (data["page"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return queryRes;
                }
                if (data["tradeType"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "tradeType");
                    return queryRes;
                }
                if (data["filterTradeType"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "filterTradeType");
                    return queryRes;
                }

                if (data["clsNo"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "clsNo");
                    return queryRes;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll defaults to false. When it is true, page and rows are set to null so the
                // service receives no paging.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int total = 0;

                List<BranchDTO> branchList = new List<BranchDTO>();
                // The service sets total through the out parameter.
                branchList = TYAS.GetFromBranches(clsNo, tradeType, filterTradeType, query, page, rows, out total, CurrentOperId);
                // With loadAll the service's total is replaced by the number of rows returned,
                // because no paging was asked for.
                if (loadAll)
                {
                    total = branchList.Count;
                }
                // A null or empty list leaves rows empty, but total is still reported.
                if (branchList != null && branchList.Count > 0)
                {
                    queryRes.rows.AddRange(branchList);
                }
                queryRes.total = total;
                return queryRes;
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while reading the JSON, is turned into
                // success false with the exception text as the message.
                queryRes.success = false;
                queryRes.message = ex.Message;
                return queryRes;
            }
        }

        /// <summary>
        /// 获取全部仓库信息By门店编码
        /// </summary>
        /// <param name="data">查询条件数据</param>
        /// <returns></returns>
        [HttpPost]
        public override QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            // Needs id, tradeType, filterTradeType and clsNo. The first one missing decides the
            // error message.
            QueryOneResponseDTO<BranchDTO> queryRes = new QueryOneResponseDTO<BranchDTO>() { };
            try
            {
                if (data == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return queryRes;
                }
                if (data["id"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id");
                    return queryRes;
                }
                if (data["tradeType"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "tradeType");
                    return queryRes;
                }
                if (data["filterTradeType"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "filterTradeType");
                    return queryRes;
                }
                if (data["clsNo"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "clsNo");
                    return queryRes;
                }
                var id = data["id"].ToObject<string>();
                // An id made only of spaces is treated as empty, but the untrimmed id is passed to
                // the service.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    queryRes.success = false;
                    queryRes.message = string.Format("请输入仓库编码！", id);
                    return queryRes;
                }
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                // The lookup is done by TYAppService with the current operator, unlike
                // QueryDBranchById, which uses CommonAppService.
                List<BranchDTO> branchList = TYAS.GetFromBranchById(id, tradeType, filterTradeType, clsNo, CurrentOperId);
                if (branchList != null && branchList.Count > 0)
                {
                    // If more than one branch matches, data is left null and count tells the
                    // caller how many matched. The caller can then tell an ambiguous code from an
                    // unknown one.
                    if (branchList.Count > 1)
                    {
                        queryRes.data = null;
                        queryRes.count = branchList.Count;
                    }
                    else
                    {
                        queryRes.data = branchList[0];
                        queryRes.count = branchList.Count;
                    }
                }
                else
                {
                    // When nothing matches, count is 0 and a message is set, but success is not
                    // changed here.
                    queryRes.data = null;
                    queryRes.count = 0;
                    queryRes.message = string.Format("仓库【{0}】不存在！", id);
                }
                return queryRes;
            }
            catch (Exception ex)
            {
                // An exception gives success false, with its text as the message.
                queryRes.success = false;
                queryRes.message = ex.Message;
                return queryRes;
            }
        }


        /// <summary>
        /// 查询销售机构
        /// </summary>
        /// <param name="data">查询条件数据</param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryDBranches([FromBody]JObject data)
        {
            // Input checks match QueryBranches. The branch data comes from CommonAppService, using
            // the caller's branch, trade type and area context.
            GridResponseDTO<BranchDTO> queryRes = new GridResponseDTO<BranchDTO>() { };
            try
            {
                if (data == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return queryRes;
                }
                if (data["rows"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return queryRes;
                }
                if (data["page"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return queryRes;
                }
                if (data["tradeType"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "tradeType");
                    return queryRes;
                }
                if (data["filterTradeType"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "filterTradeType");
                    return queryRes;
                }

                if (data["clsNo"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "clsNo");
                    return queryRes;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int total = 0;
                // A new service instance is created for each request.
                CommonAppService srv = new CommonAppService();
                var clientInfoTradeType = this.CurrentBranchTradeType;
                // The trailing "0", "0" and "" are passed as they stand. Outside area login the
                // service returns every row, and paging is done here after the branch filter.
                List<BranchDTO> branchList = srv.QueryBranches(CurrentBranchNo, clientInfoTradeType, this.IsAreaLogin, this.CurrentAreaNo, clsNo, tradeType, filterTradeType, query, this.IsAreaLogin ? page : null, this.IsAreaLogin ? rows : null, out total, CurrentOperId,"0","0","");
                if (!this.IsAreaLogin)
                {
                    // Outside area login only branches whose id starts with the current branch
                    // number are kept. Total counts the kept rows, and the requested page is
                    // taken from them in branch number order, as the service pages.
                    branchList = branchList.Where(t => t.id.StartsWith(CurrentBranchNo)).ToList();
                    total = branchList.Count;
                    // For example, page 2 with rows 20 skips 20 rows and takes rows 21 to 40 of
                    // the filtered list. A page of 0 or less gives a negative skip, which LINQ to
                    // Objects treats as zero.
                    if (page.HasValue && rows.HasValue)
                    {
                        branchList = branchList.OrderBy(t => t.id).Skip((page.Value - 1) * rows.Value).Take(rows.Value).ToList();
                    }
                }
                // With loadAll, page and rows are null, so no paging happened and total equals the
                // rows returned. In area login this replaces the service's total.
                if (loadAll)
                {
                    total = branchList.Count;
                }
                if (branchList != null && branchList.Count > 0)
                {
                    queryRes.rows.AddRange(branchList);
                }
                // Outside area login without loadAll, total is the filtered count before paging.
                // The client therefore sees the full size, not just the page.
                queryRes.total = total;
                return queryRes;
            }
            catch (Exception ex)
            {
                queryRes.success = false;
                queryRes.message = ex.Message;
                return queryRes;
            }
        }


        /// <summary>
        /// 获取全部仓库信息By销售门店编码
        /// </summary>
        /// <param name="data">查询条件数据</param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryDBranchById([FromBody]JObject data)
        {
            // Input checks match QueryBranchById. The lookup uses CommonAppService with the
            // caller's branch, trade type and area context.
            QueryOneResponseDTO<BranchDTO> queryRes = new QueryOneResponseDTO<BranchDTO>() { };
            try
            {
                if (data == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return queryRes;
                }
                if (data["id"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id");
                    return queryRes;
                }
                if (data["tradeType"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "tradeType");
                    return queryRes;
                }
                if (data["filterTradeType"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "filterTradeType");
                    return queryRes;
                }
                if (data["clsNo"] == null)
                {
                    queryRes.success = false;
                    queryRes.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "clsNo");
                    return queryRes;
                }
                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    queryRes.success = false;
                    queryRes.message = string.Format("请输入仓库编码！", id);
                    return queryRes;
                }
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                CommonAppService srv = new CommonAppService();
                var clientInfoTradeType = this.CurrentBranchTradeType;
                // The trailing "0", "0" and "" are passed as they stand, matching the call in
                // QueryDBranches.
                List<BranchDTO> branchList = srv.QueryBranchById(id, clientInfoTradeType, tradeType, filterTradeType, clsNo,CurrentBranchNo,this.IsAreaLogin,this.CurrentAreaNo, CurrentOperId, "0", "0", "");
                if (!this.IsAreaLogin)
                {
                    // The filter runs before counting. A branch whose id does not start with
                    // CurrentBranchNo is reported as not existing, not as a match.
                    branchList = branchList.Where(t => t.id.StartsWith(CurrentBranchNo)).ToList();
                }
                if (branchList != null && branchList.Count > 0)
                {
                    // More than one match leaves data null with count set, and exactly one match
                    // fills data.
                    if (branchList.Count > 1)
                    {
                        queryRes.data = null;
                        queryRes.count = branchList.Count;
                    }
                    else
                    {
                        queryRes.data = branchList[0];
                        queryRes.count = branchList.Count;
                    }
                }
                else
                {
                    // Nothing found gives count 0 and a message, while success keeps its default
                    // value.
                    queryRes.data = null;
                    queryRes.count = 0;
                    queryRes.message = string.Format("仓库【{0}】不存在！", id);
                }
                return queryRes;
            }
            catch (Exception ex)
            {
                // Exceptions, including a null id value failing at Trim, end here and are returned
                // as success false with the exception text.
                queryRes.success = false;
                queryRes.message = ex.Message;
                return queryRes;
            }
        }
    }
}
