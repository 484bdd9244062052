/*
 * Exposes the web endpoints for the clothing return sheet (TN) on top of the shared business
 * controller base. The base does the generic grid, export and detail work and calls back into the
 * overrides here for master filters, sort columns, item price completion and page settings. Every
 * master query is pinned to trans_no "TN", and the sort column comes from a fixed whitelist. The
 * three extra POST actions (sheet numbers, branch list, branch by id) check for required JSON keys
 * and report any failure or exception in the response instead of throwing. Branch results are cut
 * to codes that start with the current branch code.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// 服装退货单
    /// </summary>
    public class TNController : BaseBusinessController<TNMasterDTO, TNDetailDTO, TNOrderDTO, TNItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// The base stores this service as BaseAS, and TNAS later casts it back, so the instance
        /// passed here must stay a TNAppService.
        /// </summary>
        public TNController()
            : base(new TNAppService())
        {
        }

        #region Private Property

        /// <summary>
        /// The as-cast gives null if BaseAS holds another type, and BuildSubOrderSystemSetting
        /// would then throw on its first call.
        /// </summary>
        protected TNAppService TNAS
        {
            get
            {
                return this.BaseAS as TNAppService;
            }
        }

        #endregion

        #region inherit方法

        /// <summary>
        /// 完整商品的价格信息
        /// </summary>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        protected override List<TNDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Each item number gets a bare detail with only item_no set, so CompletePriceInfo can
            // fill the price fields into these same objects; duplicates in itemNos give duplicate
            // rows, and an empty list returns an empty list.
            var retDTO = new List<TNDetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new TNDetailDTO() { item_no = p }));
            // The result is the list built above, changed in place by the service, so its order
            // follows itemNos.
            base.BusAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        /// <summary>
        /// 创建对主表的LambdaExpression
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Extends the base filters instead of replacing them, so any criteria the base reads
            // from data still apply.
            var retList = base.CreateWhereExpression(data);
            // Added unconditionally, so no request can list sheets of another transaction type
            // through this controller.
            retList.Add(m => m.trans_no == "TN");

            // A missing key, a JSON null or an empty string all skip the filter; only a non-empty
            // value limits branch_no.
            if (data["branchNo"] != null)
            {
                // The value is copied into a local so the lambda captures a plain string rather
                // than reading the JObject when the query runs.
                string branchNo = data["branchNo"].ToObject<string>();
                if (!String.IsNullOrEmpty(branchNo))
                    retList.Add(m => m.branch_no == branchNo);
            }
            if (data["d_branchNo"] != null)
            {
                string d_branchNo = data["d_branchNo"].ToObject<string>();
                if (!String.IsNullOrEmpty(d_branchNo))
                    retList.Add(m => m.d_branch_no == d_branchNo);
            }

            return retList;
        }

        /// <summary>
        /// 创建OrderBy LambdaExpression
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override System.Linq.Expressions.Expression<Func<TNOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Stays null when sort is missing or not one of the cases below, and null is what the
            // caller then receives.
            System.Linq.Expressions.Expression<Func<TNOrderDTO, object>> expr = null;
            var sortName = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact lowercase "asc" gives ascending; "ASC", "desc" or a missing order all
            // give descending.
            asc = order == "asc";

            if (!String.IsNullOrEmpty(sortName))
            {
                switch (sortName)
                {
                    case "sheet_no":
                        expr = e => e.sheet_no;
                        break;
                    case "approved":
                        // Value-typed columns are wrapped in an anonymous object, so the
                        // expression returns object without a boxing conversion, while string
                        // columns are returned directly.
                        expr = e => new { e.approved };
                        break;
                    case "branch_name":
                        expr = e => e.branch_name;
                        break;
                    case "d_branch_name":
                        expr = e => e.d_branch_name;
                        break;
                    case "oper_date":
                        expr = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        expr = e => new { e.sheet_amt };//排序时使用Nullable
                        break;
                }
            }

            return expr;
        }

        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // The key is added only when absent because JObject.Add throws on a duplicate name; a
            // caller-supplied gridFlag wins, otherwise the export uses the "TNGrid" layout.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "TNGrid");
            }
            return base.ExportDetail(data);
        }

        #endregion

        #region overlode方法

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The try-stock lookup runs before the base settings are built, so if it throws,
            // setting is left unchanged.
            var tryStockDTO = TNAS.GetCurrentTryStock(this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, this.CurrentOperId);
            base.BuildSubOrderSystemSetting(setting);
            // JObject.Add throws on a duplicate property name, so these three keys must not
            // already be added by the base method.
            setting.Add(new JProperty("queryDayRange", TNAS.QueryDayRange));
            // tryStockDTO must not be null here, or reading id throws and the exception leaves
            // this method.
            setting.Add(new JProperty("currentTryStockNo", tryStockDTO.id));
            setting.Add(new JProperty("currentTryStockName", tryStockDTO.name));
        }

        #endregion

        #region Csla WebApi 方法

        /// <summary>
        /// 查询单号列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<Object> QuerySheetNoList([FromBody]JObject data)
        {
            GridResponseDTO<Object> response = new GridResponseDTO<Object>();
            try
            {

                int? rows, page;
                // The keys are checked in a fixed order and only the first one missing is
                // reported, e.g. a body without rows and page reports only rows.
                if (data == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "rows");
                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "page");
                    return response;
                }
                if (data["sheetType"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "sheetType");
                    return response;
                }
                // A JSON null for rows or page converts to a null int and is passed on as is.
                rows = data["rows"].ToObject<Int32?>();
                page = data["page"].ToObject<Int32?>();

                //关键字
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();

                //去掉单号中的"-"，以适应扫描枪扫描
                query = query.Replace("-", "");


                //单据类型,为了兼容原有测试代码中的输入参数，暂时不使用这个参数
                string sheetType = data["sheetType"] == null ? "TA" : data["sheetType"].ToObject<string>();

                //----------------where----------------
                var filter = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, bool>>>();

                //仅查询当前中心以及下级中心退单
                if (IsAreaLogin)
                {
                    // Area logins filter by the branches granted to the voucher, while other
                    // logins use a plain code prefix.
                    filter.Add(CreateGrantBranchForVoucher());
                }
                else
                {
                    // Prefix match on the branch code: current branch "01" sees sheets of "01",
                    // "0101" and "0102", which keeps the current branch and its lower branches.
                    filter.Add(m => m.branch_no.StartsWith(this.CurrentBranchNo));
                }

                //单号
                if (!String.IsNullOrEmpty(query))
                {
                    // query has had its hyphens removed by now, so scanned input "TN-0001"
                    // searches for "TN0001".
                    filter.Add(m => m.sheet_no.Contains(query));
                }

                //增加审批过滤
                if (CurrentBranchTradeType != "8")
                //非仓库，需要增加是否直营、加盟过滤
                {
                    // The head-office approval switch is read from the transfer (TA) service and
                    // decides which of the approval filters below is added.
                    var appSrv = new TAAppService();
                    if (!(appSrv.TransApprHQ))
                    {
                        //简单控制，非仓库账户只能看到审批通过的退单,
                        filter.Add(m => m.other_appr_flag != "4");
                    }
                    else
                    {
                        if (IsAreaLogin)
                        {
                            //审批标记为1的单据，或商店编码前4位属于仓库的单据
                            var _rep = new EvmetorRepository();
                            // Runs as a subquery: a sheet passes if it is approved ("1") or if the
                            // first four characters of its branch_no match a branch whose trimmed
                            // trade_type is "8".
                            filter.Add(m =>
                                m.other_appr_flag == "1" ||
                                _rep.t_bd_branch_info
                                .Where(t1 => t1.trade_type.Trim() == "8")
                                .Select(t1 => t1.branch_no)
                                .Contains(m.branch_no.Substring(0, 4))
                            );
                        }
                        else
                        {
                            //非总部能看到自己直营的单据OR加盟单据
                            filter.Add(m => m.other_appr_flag == "1");
                        }
                    }
                }


                //----------------get data----------------

                var data1 = TNAS.QuerySheetNoList(
                    "TA",
                    this.CurrentBranchTradeType,
                    filter,
                    page,
                    rows,
                    out int total);

                // Rows are added only when the service returns a non-empty list, but total is
                // always copied, so an empty page still reports the service count.
                if (data1 != null && data1.Count > 0)
                {
                    response.rows.AddRange(data1);
                }

                response.total = total;

                return response;
            }
            catch (Exception e)
            {
                // Any exception, including failed JSON conversions, comes back as success false
                // with the exception text instead of an HTTP error.
                response.success = false;
                response.message = e.Message;

                return response;
            }
        }

        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            var response = new GridResponseDTO<BranchDTO>();
            try
            {
                // tradeType, filterTradeType and clsNo must be present even though the reads below
                // accept them as empty.
                if (data == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "rows");
                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "page");
                    return response;
                }
                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "tradeType");
                    return response;
                }
                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }
                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "clsNo");
                    return response;
                }

                int? rows = data["rows"].ToObject<Int32?>();
                int? page = data["page"].ToObject<Int32?>();
                // With loadAll true, page and rows are nulled so the service is asked for every
                // matching branch instead of one page.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = !loadAll ? rows : null;
                page = !loadAll ? page : null;

                //关键字
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();//过滤商店类型，传入此参数时tradeType无效
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();//统计级别编码，传入此参数时，商店用于查询的id按统计级别过滤

                //----------------get data----------------
                var commonAS = new CommonAppService();
                var branchTradeType = CurrentBranchTradeType;
                // The service gets the current login context along with the request filters, and
                // total comes back through the out parameter.
                var records = commonAS.QueryBranches(
                    CurrentBranchNo,
                    branchTradeType,
                    IsAreaLogin,
                    CurrentAreaNo,
                    clsNo,
                    tradeType,
                    filterTradeType,
                    query,
                    page,
                    rows,
                    out int total,
                    CurrentOperId,
                    "0",
                    "0",
                    "");

                //----------------增加过滤，仅能看到当前登录商店下级商店退单（这是退单的规则，调拨是调上级），且能搜索到自己----------------
                records = records.Where(t => t.id.StartsWith(CurrentBranchNo)).ToList();

                // In loadAll mode total is recounted after the prefix filter: current "01" and
                // records "01", "0101", "02" leave two rows and a total of 2; in paged mode total
                // stays as the service reported.
                if (loadAll)
                {
                    total = records.Count();
                }

                //----------------合并响应包----------------

                if (records != null && records.Count > 0)
                {
                    response.rows.AddRange(records);
                }
                response.total = total;
                return response;
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }

        /// <summary>
        /// Resolves one branch code typed by the user and reports whether it matches none, one or
        /// several branches visible to the current login.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            var response = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["id"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "id");
                    return response;
                }
                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "tradeType");
                    return response;
                }
                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }
                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "clsNo");
                    return response;
                }

                // A JSON null id converts to null, and id.Trim() then throws; the catch block
                // reports that as a failed response.
                string id = data["id"].ToObject<string>();
                //此版本要求必须输入仓库，因此添加此段
                if (String.IsNullOrEmpty(id.Trim()))
                {
                    response.success = false;
                    response.message = String.Format("请输入仓库编码！", id);
                    return response;
                }

                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();//过滤商店类型，传入此参数时tradeType无效
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();//统计级别编码，传入此参数时，商店用于查询的id按统计级别过滤

                //----------------get data----------------
                var commonAS = new CommonAppService();
                var branchTradeType = CurrentBranchTradeType;
                // The same prefix rule as QueryBranches is applied to this lookup next, so a valid
                // code outside the current branch tree counts as not found.
                var data1 = commonAS.QueryBranchById(
                    id,
                    branchTradeType,
                    tradeType,
                    filterTradeType,
                    clsNo, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId, "0", "0", "");

                //----------------增加过滤，仅能看到当前登录商店下级商店退单（这是退单的规则，调拨是调上级），且能搜索到自己----------------
                data1 = data1.Where(t => t.id.StartsWith(CurrentBranchNo)).ToList();

                //----------------合并响应包----------------
                if (data1 != null && data1.Count > 0)
                {
                    // Several matches return only the count with data left null, so the caller can
                    // tell an ambiguous code from a single hit: id "01" under login "01" may match
                    // "01" and "0101", giving count 2.
                    if (data1.Count > 1)
                    {
                        response.data = null;
                        response.count = data1.Count;
                    }
                    else
                    {
                        // Exactly one match fills data and sets count to 1.
                        response.data = data1[0];
                        response.count = data1.Count;
                    }
                }
                else
                {
                    // No match sets count 0 and a not-found message naming the id, without
                    // touching success.
                    response.data = null;
                    response.count = 0;
                    response.message = String.Format("仓库【{0}】不存在！", id);
                }

                return response;
            }
            catch (Exception e)
            {
                // Exceptions from validation, conversion or the service come back as success false
                // with the exception message.
                response.success = false;
                response.message = e.Message;
                return response;
            }
        }

        #endregion
    }
}
