/*
 * Serves phone HTTP POST endpoints for SO sheets: a list of sheet masters, the detail lines of one
 * sheet, and a list of branches. MQueryOrders builds its filter with CreateWhereExpression and its
 * sort with CreateOrderByExpression, then asks the shared sheet service for the rows. The filter
 * stacks the base conditions, the SO transaction type, approval and text search, and branch
 * visibility rules that depend on the logged-in operator. QueryDetails gets lines from the shared
 * sheet service, or from SOAppService when a branch is given, and merges them per item before
 * adding footers and barcode data. Each endpoint reports errors through success and message
 * instead of throwing.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone.Wsm
{
    /// <summary>
    /// 采购单接口
    /// </summary>
    public class MSOController : BaseBusinessController<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Each controller instance gets its own settings service. CreateWhereExpression uses it to
        /// read the "hq_wholesale" and "adm_customer_type" values.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        #region 引用


        #region 采购应用服务接口SOSRV
        /// <summary>
        /// 商品应用服务的对象
        /// </summary>
        private SOAppService SOSRV
        {
            // Casts the base service back to its concrete type. This works because the constructor
            // hands the base an SOAppService.
            get { return (SOAppService)BaseAS; }
        }
        #endregion

        /// <summary>
        /// The SOAppService passed here is the object that SOSRV later reads back through BaseAS.
        /// </summary>
        public MSOController()
            : base(new SOAppService())
        { }

        #endregion

        #region 自有方法

        #region 获取条码商品数据
        /// <summary>
        /// 单据查询明细数据中解析条码商品数据
        /// </summary>
        /// <param name="detDTOs">单据查询的明细数据</param>
        /// <returns>条码商品数据</returns>
        public override List<object> GetDetailOfBarodesQty(List<SODetailDTO> detDTOs, string isVoucher = "0")
        {
            // Hands the work straight to the app service. isVoucher defaults to "0" when the
            // caller leaves it out.
            return SOSRV.GetDetailOfBarodesQty(detDTOs, isVoucher);
        }
        #endregion

        #region 构造查询排序条件
        /// <summary>
        /// 构造查询排序条件 采购单查询主表需要关联查询多个数据表
        /// </summary>
        /// <param name="data">查询条件所需数据JObject</param>
        /// <returns>查询表达式</returns>
        protected override Expression<Func<SOOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Stays null when sort is missing, empty or not one of the six known columns. That
            // null is what MQueryOrders passes on as its order expression.
            Expression<Func<SOOrderDTO, object>> order = null;
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order2 = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only an exact "asc" gives ascending order, so a missing or unknown order value sorts
            // descending. QueryDetails handles this the other way round.
            asc = order2 == "asc";
            if (!String.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        order = e => e.sheet_no;
                        break;
                    case "approved":
                        // approved, oper_date and sheet_amt are wrapped in an anonymous object.
                        // The string columns sheet_no, branch_name and sup_name are returned as
                        // they are.
                        order = e => new { e.approved };
                        break;
                    case "branch_name":
                        order = e => e.branch_name;
                        break;
                    case "sup_name":
                        order = e => e.sup_name;
                        break;
                    case "oper_date":
                        order = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        order = e => new { e.sheet_amt };
                        break;
                }
            }
            return order;
        }
        #endregion

        #region 构造查询条件
        /// <summary>
        /// 构造查询条件 采购单查询主表需要关联查询多个数据表
        /// </summary>
        /// <param name="data">查询条件所需数据JObject</param>
        /// <returns>查询表达式</returns>
        protected override List<Expression<Func<t_wm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Read before any branch rule is applied. A value of "1" enables the two wholesale
            // branches further down, and the default is "0".
            var isSelfBranch = sysSetSrv.GetSystemValByVarId("hq_wholesale", "0");
            EvmetorRepository rep = new EvmetorRepository();


            // The base conditions come first, and every rule below only adds to this list.
            var whereList = base.CreateWhereExpression(data);

            // Each query, whatever the other filters, is limited to masters whose trans_no is
            // "SO".
            whereList.Add(m => m.trans_no == "SO");

            if (data["approved"] != null)
            {
                // The value is upper-cased, so "all", "True" and similar spellings match. "ALL"
                // adds no approval filter, "TRUE" keeps approve_flag "1", and any other text keeps
                // the rest.
                var approveFlag = data["approved"].ToObject<string>().ToUpper();

                if (approveFlag != "ALL")
                {
                    if (approveFlag == "TRUE")
                    {
                        whereList.Add(m => m.approve_flag == "1");
                    }
                    else
                    {
                        whereList.Add(m => m.approve_flag != "1");
                    }
                }
            }
            if (data["searchVal"] != null)
            {
                string sheetNo = data["searchVal"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    // Looks up supcust numbers, flag "C", whose sup_name contains the search text.
                    // The list is built before the filter is added, so the sheet query checks
                    // membership against these numbers.
                    List<string> lstSupNo = rep.t_bd_supcust_info
                        .Where(a => a.sup_name.Contains(sheetNo) && a.supcust_flag == "C")
                        .Select(a => a.supcust_no).ToList();
                    // A sheet matches if the text appears in its sheet_no or supcust_no, or if its
                    // supcust_no belongs to a matched name. For example, "12" finds sheet numbers
                    // that contain 12 and customers whose name contains 12.
                    whereList.Add(m => m.sheet_no.Contains(sheetNo) || m.supcust_no.Contains(sheetNo) ||
                        lstSupNo.Contains(m.supcust_no));
                }
            }

            //当前操作员不是超级管理员
            if (CurrentOperId != "1001")
            {
                //根据操作员管理的机构，筛选
                var lstParent = new List<string>();
                var lstChild = new List<string>();

                // Self-join that pairs each branch a with every branch b whose first four
                // branch_no characters equal a.branch_no. Only a with trade_type "1" is kept, so
                // the result is every branch number under a trade_type "1" branch, including that
                // branch itself.
                var parent = rep.t_bd_branch_info.Join(
                    rep.t_bd_branch_info,
                    a => a.branch_no,
                    b => b.branch_no.Substring(0, 4),
                    (a, b) => new { a, b })
                      .Where(a => a.a.trade_type == "1")
                      .Select(a => a.b.branch_no);

                //当前操作员所在机构是连锁总部的情况下，获取连锁总部下所有的连锁门店
                if (CurrentBranchTradeType == "1")
                {
                    // For an operator whose own branch has trade_type "1", parent is cut to
                    // numbers starting with CurrentBranchNo, so it covers only that branch's own
                    // tree.
                    parent = parent.Where(a => a.StartsWith(CurrentBranchNo));
                }

                if (parent.Any())
                {
                    // lstParent stays empty when nothing matches. The Contains checks below then
                    // exclude or include nothing on its account.
                    lstParent = parent.ToList();
                }

                //子机构立即查询上级管理的机构
                var child = rep.t_bd_branch_info.Where(a => (a.trade_type != "5") &&
                    (lstParent.Contains(a.branch_header)))
                    .Select(a => a.branch_no);

                // union is child alone, so lastSelect comes only from the child branches.
                var union = child;

                // Expands each child number to every branch whose first four characters equal it.
                // This adds the sub-branches of each child to lstChild.
                var lastSelect = union.Join(
                      rep.t_bd_branch_info,
                    a => a,
                    b => b.branch_no.Substring(0, 4),
                    (a, b) => b.branch_no);


                if (lastSelect.Any())
                {
                    lstChild = lastSelect.ToList();
                }
                //如果当前操作员的管理区域，不为空，则加入查询筛选条件
                if (this.IsAreaLogin)
                {

                    // Area-login operators are limited to their granted branches. Those are
                    // compared with the first four characters of the sheet's branch_no.
                    IOperGrantService grantService = new OperGrantService();
                    GrantBranch grantBranch = grantService.GetGrantBranchForSheet(this.CurrentOperId, this.CurrentBranchNo, this.IsAreaLogin, this.CurrentAreaNo);
                    var grantBraList = grantBranch.GrantBranchNoList();

                    // Besides the grant filter, the next condition drops sheets of any branch in
                    // lstChild or lstParent.
                    whereList.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                    whereList.Add(m => lstChild.Contains(m.branch_no) == false && lstParent.Contains(m.branch_no) == false);
                }

                else if (CurrentBranchNo == "0000" && isSelfBranch == "1")
                {
                    var adm_customer_type = sysSetSrv.GetSystemValByVarId("adm_customer_type", "3");
                    // Branch "0000" with hq_wholesale "1" sees every sheet except those of the
                    // chain branches gathered above. adm_customer_type is read here but no
                    // condition depends on it.
                    whereList.Add(m => lstChild.Contains(m.branch_no) == false && lstParent.Contains(m.branch_no) == false);
                }
                else if (CurrentBranchTradeType == "1" && isSelfBranch == "1")
                {
                    // The opposite of the case above: a trade_type "1" branch with hq_wholesale
                    // "1" sees only sheets from its own chain tree.
                    whereList.Add(m => lstChild.Contains(m.branch_no) || lstParent.Contains(m.branch_no));
                }
                else
                {
                    //非区域模式下，当前门店生成的单据可以看到
                    //不是当前门店生成的单据的话，需要审核通过才能看到
                    whereList.Add(m => (m.branch_flag.Substring(0, 4) == this.CurrentBranchNo) ||
                        ((m.sheet_no.Substring(2, 4) != this.CurrentBranchNo) &&
                        (m.branch_no.Substring(0, 4) == this.CurrentBranchNo) &&
                        (m.approve_flag == "1")));
                }

            }
            // Every condition in the list applies, and CurrentOperId "1001" skips the whole branch
            // block.
            return whereList;

        }

        #endregion

        #region 查询订单
        /// <summary>
        /// 查询采购单列表
        /// </summary>
        /// <param name="data">参数JObject</param>
        /// <returns>数据REST模型</returns>
        [HttpPost]
        public QueryListResponseDTO<SOOrderDTO> MQueryOrders([FromBody]JObject data)
        {
            // The response is always returned; its success and message carry any failure.
            var response = new QueryListResponseDTO<SOOrderDTO>();
            try
            {
                // A null body stops here with an ArgNull message and no query.
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                //构造查询条件
                var whereList = CreateWhereExpression(data);
                //构造排序条件
                bool asc;
                // asc is set even when orderExpression is null, and both are passed on.
                var orderExpression = CreateOrderByExpression(data, out asc);
                //获取订单
                int count;
                // Both nulls go into the arguments after the filters. The filter list and sort
                // built above decide which rows come back and in what order.
                var orders = _sheetAS.GetOrders(whereList, null, null, orderExpression, asc, out count);
                // The count from the service is not copied to this response; the caller gets only
                // the rows.
                response.data.AddRange(orders);
                return response;
            }
            catch (Exception ex)
            {
                // Any exception, from parsing or the query, becomes the message of a failed
                // response.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        #endregion

        #region 查询明细
        /// <summary>
        /// 查询采购单详细数据列表
        /// </summary>
        /// <param name="data">参数JObject</param>
        /// <returns>数据REST模型</returns>
        [HttpPost]
        public override GridResponseDTO<SODetailDTO> QueryDetails([FromBody]JObject data)
        {
            // rows and footer are filled only after every required key is present.
            var response = new GridResponseDTO<SODetailDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // sheetNo, rows and page must all be present, even when loadAll is true.
                if (data["sheetNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "sheetNo");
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
                // 门店盘查门店
                string branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    // A non-empty branchNo makes the query go through SOAppService below.
                    branchNo = data["branchNo"].ToObject<string>();
                }

                var sheetNo = data["sheetNo"].ToObject<string>();
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll clears paging, so each line of the sheet is fetched.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                if (loadAll)
                {
                    // Null page and rows are passed to both GetDetails calls to mean no paging.
                    rows = null;
                    page = null;
                }

                //排序字段
                var sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                //排序规则 升降
                var order = data["order"] != null ? data["order"].ToObject<string>() : null;
                // asc defaults to true and becomes false only when a sort column is given and
                // order is exactly "desc".
                var asc = true;
                if (!string.IsNullOrEmpty(sort) && order == "desc")
                {
                    asc = false;
                }

                var sheetList = new List<SODetailDTO>();
                int total = 0;
                if (string.IsNullOrEmpty(branchNo))
                {
                    // With no branch, the shared sheet service supplies the lines. With a branch,
                    // SOSRV also takes branchNo.
                    sheetList = _sheetAS.GetDetails(sheetNo, page, rows, sort, asc, out total);
                }
                else // 查找门店库存相关数据
                {
                    sheetList = SOSRV.GetDetails(sheetNo, branchNo, page, rows, sort, asc, out total);
                }

                if (loadAll)
                {
                    // With loadAll, total is the line count before merging by item_no, so it can
                    // be larger than the rows returned.
                    total = sheetList.Count;
                }

                //将明细数据返回客户端 根据item_no分组
                if (sheetList.Count > 0)
                {
                    // Lines of the same item_no are merged into one. real_qty, large_qty, send_qty
                    // and sub_amt are summed. Every other field comes from the first line of the
                    // group. For example, two lines of 3 and 5 give real_qty 8.
                    var count = from o in sheetList
                                group o by o.item_no into g
                                select new
                                {
                                    // FirstOrDefault is never null here, because each group holds
                                    // at least one line.
                                    item_no = g.FirstOrDefault().item_no,
                                    real_qty = g.Sum(o => o.real_qty),
                                    valid_price = g.FirstOrDefault().valid_price,
                                    item_name = g.FirstOrDefault().item_name,
                                    sale_price = g.FirstOrDefault().sale_price,
                                    package_ratio = g.FirstOrDefault().package_ratio,
                                    spec = g.FirstOrDefault().spec,
                                    stock_qty = g.FirstOrDefault().stock_qty,
                                    tax = g.FirstOrDefault().tax,
                                    cost_price = g.FirstOrDefault().cost_price,
                                    item_price = g.FirstOrDefault().item_price,
                                    sheet_no = g.FirstOrDefault().sheet_no,
                                    flow_id = g.FirstOrDefault().flow_id,
                                    row_id = g.FirstOrDefault().row_id,
                                    large_qty = g.Sum(o => o.large_qty),
                                    memo = g.FirstOrDefault().memo,
                                    send_qty = g.Sum(o => o.send_qty),
                                    sub_amt = g.Sum(o => o.sub_amt),
                                    orgi_price = g.FirstOrDefault().orgi_price,
                                    num1 = g.FirstOrDefault().num1,
                                    produce_date = g.FirstOrDefault().produce_date,
                                    valid_date = g.FirstOrDefault().valid_date,
                                    item_subno = g.FirstOrDefault().item_subno,
                                };

                    // This projection is deferred. AddRange and the ToList for barcode data each
                    // run it, so each builds its own SODetailDTO objects.
                    var details = from c in count
                                  select new SODetailDTO()
                                  {
                                      item_no = c.item_no,
                                      real_qty = c.real_qty,
                                      valid_price = c.valid_price,
                                      item_name = c.item_name,
                                      sale_price = c.sale_price,
                                      package_ratio = c.package_ratio,
                                      spec = c.spec,
                                      stock_qty = c.stock_qty,
                                      tax = c.tax,
                                      cost_price = c.cost_price,
                                      item_price = c.item_price,
                                      sheet_no = c.sheet_no,
                                      flow_id = c.flow_id,
                                      row_id = c.row_id,
                                      large_qty = c.large_qty,
                                      memo = c.memo,
                                      send_qty = c.send_qty,
                                      sub_amt = c.sub_amt,
                                      orgi_price = c.orgi_price,
                                      num1 = c.num1,
                                      produce_date = c.produce_date,
                                      valid_date = c.valid_date,
                                      item_subno = c.item_subno,
                                  };

                    //检查是否生成条码数据
                    response.rows.AddRange(details);

                    // Barcode data is added only when systype, after trimming, is exactly "MP" and
                    // the result is non-empty.
                    if (data["systype"] != null)
                    {
                        if (data["systype"].ToString().Trim() == "MP")
                        {
                            // The merged lines go in with isVoucher at its default "0".
                            var otherInfo = this.GetDetailOfBarodesQty(details.ToList());
                            if (otherInfo != null && otherInfo.Count > 0)
                            {
                                response.otherInfo = otherInfo;
                            }
                        }
                    }

                }
                // total is set even when there are no lines, and is then whatever the service
                // reported.
                response.total = total;
                //获取汇总行
                var footers = _sheetAS.GetFooterDTO(sheetList);
                response.footer.AddRange(footers);
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        #endregion

        #region 查询单店或连锁门店数据
        /// <summary>
        /// 查询单店或连锁门店数据
        /// </summary>
        /// <param name="data">查询条件JObject</param>
        /// <returns>单店或连锁门店数据REST响应模型</returns>
        [HttpPost]
        public QueryListResponseDTO<BranchDTO> MoQueryBranches([FromBody]JObject data)
        {
            // Like the other endpoints, this one reports errors in the response instead of
            // throwing.
            var response = new QueryListResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // tradeType and filterTradeType must be present keys, or the call fails before any
                // query runs.
                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
                    return response;
                }
                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }
                int count;
                // The login branch number, the login trade type and Gvar.BranchHeader are added on
                // top of the request parameters.
                var queryParams = CreateQueryParamDic(data);
                queryParams.Add("loginBranchNo", CurrentBranchNo);
                queryParams.Add("loginTradeType", CurrentBranchTradeType);
                queryParams.Add("branchHeader", Gvar.BranchHeader);

                // These values are read from the request, but only queryParams, the area flag and
                // the area number go to the service.
                var clsNo = data["clsNo"] != null ? data["clsNo"].ToObject<string>() : null;
                var tradeType = data["tradeType"] != null ? data["tradeType"].ToObject<string>() : null;
                var filterTradeType = data["filterTradeType"] != null ? data["filterTradeType"].ToObject<string>() : null;
                var query = data["query"] != null ? data["query"].ToObject<string>() : null;
                var chainStoreType = data["chainStoreType"] != null ? data["chainStoreType"].ToObject<string>() : null;

                var result = new List<BranchDTO>();
                // The empty list made above is replaced by whatever the service returns.
                result = SOSRV.MoQueryBranches(this.IsAreaLogin, this.CurrentAreaNo, queryParams, null, null, out count);
                if (result != null && result.Count > 0)
                {
                    // Results are sorted by id before they go out. A null or empty result leaves
                    // data empty and success unchanged.
                    result = result.OrderBy(t => t.id).ToList();
                    response.data.AddRange(result);
                }
                return response;
            }
            catch (Exception ex)
            {
                // Any exception, such as one from the parameter building or the service, becomes
                // the message of a failed response.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        #endregion

        #endregion
    }
}
