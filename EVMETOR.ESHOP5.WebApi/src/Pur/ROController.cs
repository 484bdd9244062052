/*
 * Serves purchase-return ("RO") sheets over Web API by extending the generic purchase business
 * controller and overriding its hooks for filtering, sorting, front-end settings, detail
 * recalculation and export shaping. It also adds endpoints that look up source vouchers (PI, RT or
 * DI sheets), import their details, pay after approval, and fetch a single master or supplier.
 * Every query goes through the return service created in the constructor, which the ROAS property
 * casts back from the base service, and through per-instance purchase settings. QueryOrders shows
 * the usual order of calls: CreateWhereExpression and CreateOrderByExpression build the predicates
 * and sort key first, and the sheet service then pages the result.
 */
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using System.Data.SqlClient;
using System.Data.Entity;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    ///     进货退出单服务 API 控制器
    /// </summary>
    public class ROController : PurchaseBusinessController<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO,
        t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Purchase settings object that supplies the ignoreItemBatch, roQtyLimitByOrder and
        /// purtaxinput values sent to the client in BuildSubOrderSystemSetting.
        /// </summary>
        private IPOSetting _poSet;
        public ROController()
            : base(new ROAppService())
        {
            // Created once per controller instance, so every request handled by this instance
            // reads settings through the same object.
            _poSet = new POSetting();
        }
        /// <summary>
        /// 进销退Bll类
        /// </summary>
        protected ROAppService ROAS { get { return (ROAppService)BaseAS; } }

        /// <summary>
        ///     补全指定商品的明细价格信息
        /// </summary>
        /// <param name="branchNo">门店编号</param>
        /// <param name="curOperId">当前操作的ID</param>
        /// <param name="curBranchNo">当前操作的门店</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="itemNos">商品编号列表</param>
        /// <returns>已补全价格信息的明细列表</returns>
        protected override List<RODetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo,
            Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Builds one detail row per requested item number, in input order; a repeated item
            // number yields a repeated row, and an empty list returns an empty result without
            // adding rows.
            var retDTO = new List<RODetailDTO>();

            // 初始化明细列表
            itemNos.ForEach(p => retDTO.Add(new RODetailDTO { item_no = p }));

            // 补全商品的门店价格信息
            ROAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            // The rows were filled in place by CompletePriceInfo, so the same list objects created
            // above are returned.
            return retDTO;
        }

        /// <summary>
        ///     根据查询参数创建 LINQ 查询条件表达式
        /// </summary>
        /// <param name="data">查询参数</param>
        /// <returns>返回 LINQ 表达式树列表</returns>
        protected override List<Expression<Func<t_pm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base filters and appends the return-specific ones, so the base
            // conditions always apply as well.
            var whereExpList = base.CreateWhereExpression(data);

            // Restricts every query from this controller to sheets whose transaction number is
            // "RO".
            whereExpList.Add(m => m.trans_no == "RO");
            var sysSetSvr = new SysSettingService();
            // The setting defaults to "0", so the unapproved-visibility branch only runs when the
            // variable is explicitly "1".
            var look_noApprove = sysSetSvr.GetSystemValByVarId("look_noapprove", "0") == "1";
            if (look_noApprove)//是否允许查看未审核的
            {
                // The check compares trade type strings only; for any other trade type, the base
                // filters are left untouched.
                if (CurrentBranchTradeType == "3" || CurrentBranchTradeType == "8")
                {
                    //如果是门店登录，查看：审核过的数据 + 审核没通过 + 当前操作员可审核的数据
                    var whereExpression2 = (Expression<Func<t_pm_sheet_master, bool>>)(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo ||
                    (m.sheet_no.Substring(2, 4) != CurrentBranchNo && m.branch_no.Substring(0, 4) == CurrentBranchNo && m.approve_flag == "1"));
                    // Searches the base list for a filter identical to whereExpression2 by
                    // comparing the string form of each expression body. Only the first match is
                    // replaced, and the loop stops right after the list is modified, so the index
                    // never runs past a removed entry.
                    for (var i = 0; i < whereExpList.Count; i++)
                    {
                        if (whereExpList[i].Body.ToString() == whereExpression2.Body.ToString())
                        {
                            whereExpList.RemoveAt(i);
                            // The replacement is wider than the removed filter: it matches on a
                            // branch_no or branch_flag prefix equal to the current branch, without
                            // the approve_flag or sheet_no conditions.
                            whereExpList.Add(m => m.branch_no.Substring(0, 4) == CurrentBranchNo || m.branch_flag.Substring(0, 4) == CurrentBranchNo);
                            break;
                        }
                    }
                }
            }

            //审核总金额
            if (data["sheetAmt"] != null && !String.IsNullOrEmpty(data["sheetAmt"].ToObject<string>().Trim()))
            {
                // A value that is not blank but cannot become a decimal makes ToObject throw, and
                // the caller's catch reports that as a failed response.
                var sheetAmt = data["sheetAmt"].ToObject<decimal?>();
                if (sheetAmt.HasValue)
                {
                    // Strict comparison: with sheetAmt 100, a sheet whose amount is exactly 100 is
                    // excluded.
                    whereExpList.Add(e => e.sheet_amt > sheetAmt);
                }
            }

            //供应商ID
            if (data["supplyNo"] != null)
            {
                // An empty supplier number adds no filter, so the query is not narrowed to sheets
                // with a blank supcust_no.
                var supplyNo = data["supplyNo"].ToObject<string>();
                if (!String.IsNullOrEmpty(supplyNo))
                {
                    whereExpList.Add(m => m.supcust_no == supplyNo);
                }
            }

            //门店编号
            if (data["branchNo"] != null)
            {
                // Same rule as the supplier filter: an empty branch number adds no condition.
                var branchNo = data["branchNo"].ToObject<string>();
                if (!String.IsNullOrEmpty(branchNo))
                {
                    whereExpList.Add(m => m.branch_no == branchNo);
                }
            }

            // The base league filter is appended unconditionally after all request-driven filters.
            whereExpList.Add(JiaMengWhereExpression());
            // A null or empty supplier list from the base adds no supplier restriction; otherwise
            // only sheets whose supplier is in that list remain.
            IList<string> suppplierNo = SupermarketWhereExpression();
            if (suppplierNo != null && suppplierNo.Count > 0)
            {
                whereExpList.Add(p => suppplierNo.Contains(p.supcust_no));
            }

            return whereExpList;
        }

        /// <summary>
        ///     创建订单视图查询排序表达式
        /// </summary>
        /// <param name="data">查询参数</param>
        /// <param name="asc">是否为正序</param>
        /// <returns>返回订单视图查询排序表达式</returns>
        protected override Expression<Func<ROOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Stays null when sort is empty or names a column not listed below, so callers must
            // accept a null sort key.
            Expression<Func<ROOrderDTO, object>> orderExp = null;
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Any order value other than "asc", including a missing one, gives descending order.
            asc = order == "asc";
            if (!String.IsNullOrEmpty(sort))
            {
                //订单视图
                switch (sort)
                {
                    // sheet_no, branch_name and sup_name are returned directly; the cases that
                    // follow wrap their member in a one-property anonymous type, so the lambda
                    // body is an object creation rather than a conversion to object.
                    case "sheet_no":
                        orderExp = e => e.sheet_no;
                        break;
                    //解决有审核没有审核排序混
                    case "approved":
                        orderExp = e => new { e.approved };
                        break;
                    case "branch_name":
                        orderExp = e => e.branch_name;
                        break;
                    case "sup_name":
                        orderExp = e => e.sup_name;
                        break;
                    case "oper_date":
                        orderExp = e => new { e.oper_date };
                        break;
                    case "sheet_amt"://根据含税金额排序，解决有审核没有审核排序混
                        orderExp = e => new { e.sheet_amt };
                        break;
                }
            }
            // Returned through the out parameter and result pair that QueryOrders passes to
            // GetOrders.
            return orderExp;
        }

        /// <summary>
        ///     构建子单据系统配置信息
        /// </summary>
        /// <param name="setting">配置信息</param>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // Base settings are added first; JObject.Add throws when a property name already
            // exists, so any new key added here must not clash with a key set by the base.
            base.BuildSubOrderSystemSetting(setting);

            // Each setting is copied from the return service at call time, so the client receives
            // whatever the service reports for this request.
            setting.Add(new JProperty("payValidDay", ROAS.PayValidDay));

            // 使用主供应商
            setting.Add(new JProperty("useMainSupply", ROAS.UseMainSupply));

            // 单据逐行退货
            setting.Add(new JProperty("returnBySheet", ROAS.ReturnBySheet));
            // 单据逐行退货 - 只有一个单据退完
            setting.Add(new JProperty("returnBySheetOnlyOne", ROAS.ReturnBySheetOnlyOne));

            // 提示审核后付款
            setting.Add(new JProperty("promptPayAfterApprove", ROAS.PromptPayAfterApprove));

            // 提示退价低于成本价
            setting.Add(new JProperty("promptReturnPriceLowerCost", ROAS.PromptReturnPriceLowerCost));
            //选择调出门店：门店配送中心
            setting.Add(new JProperty("branchInOutByCenter", ROAS.BranchInOutByCenter));
            //忽略商品批号
            setting.Add(new JProperty("ignoreItemBatch", _poSet.IgnoreItemBatch()));
            //订单退货数量限制
            setting.Add(new JProperty("roQtyLimitByOrder", _poSet.RoQtyLimitByOrder()));
            // Loads the current branch row to decide the league flag sent to the client.
            t_bd_branch_info info = ROAS.GetBranchInfo(CurrentBranchNo);
            bool isBranchLeague = false;
            if (info != null)
            {
                // A branch counts as league when its trade type is "1" or its header is not
                // "0000"; if the branch row is missing, the flag stays false.
                isBranchLeague = info.trade_type == "1" || info.branch_header != "0000";
            }
            setting.Add(new JProperty("isBranchLeague", isBranchLeague));
            setting.Add(new JProperty("purtaxinput", _poSet.PurTaxInput()));
            AuditBaseSetAppService auAc = new AuditBaseSetAppService();
            // Audit grant status is looked up for the "RO" sheet id.
            setting.Add(new JProperty("isOpenAuditGrant", auAc.GetAuGrantBySheetId("RO")));
            //单据审核选择门店获取业务伙伴时按供应商设置执行
            var sysSetSvr = new SysSettingService();
            // The variable defaults to "1", so getItemsFirstBySupply is true unless the setting is
            // explicitly something else.
            var isGetBiByS = sysSetSvr.GetSystemValByVarId("get_items_first_bySupply", "1");
            setting.Add(new JProperty("getItemsFirstBySupply", isGetBiByS == "1"));
        }
        
        /// <summary>
        /// 导出明细数据
        /// </summary>
        /// <param name="data">查询参数</param>
        /// <returns>单据明细数据集</returns>
        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody] JObject data)
        {
            // Fills in the "ROGrid" layout only when the caller sent no gridFlag, so an explicit
            // flag from the client is kept.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "ROGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 过滤导出前的数据（备份转成几个包装单位后的数据）
        /// </summary>
        /// <param name="data">查询参数</param>
        /// <param name="sheetNo">单据编号.</param>
        /// <param name="dt">导出的数据</param>
        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
          
            //进退货备份转换后的单位
            if (dt.Columns.Contains("package_ratio"))
            {
                // The column is removed before the base filtering runs, so the base never sees
                // package_ratio in this table.
                dt.Columns.Remove("package_ratio");
            }
                
            // The base filter still runs on every export after the column removal above.
            base.FilterExportCols(data, sheetNo, dt);

           
        }

        /// <summary>
        /// 加盟查询单据(分门店加载)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<Object> QuerySheetNoList([FromBody] JObject data)
        {
            // Every validation failure and every exception returns this same object with success
            // set to false and a message, not an HTTP error.
            GridResponseDTO<Object> dto = new GridResponseDTO<Object>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["rows"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "rows");
                    return dto;
                }
                if (data["page"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "page");
                    return dto;
                }
                // Only the presence of rows and page is checked; their values are passed to the
                // service as read.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                // Defaults to sorting by sheet_no in descending order when the client sends no
                // sort or order.
                var sort = (data["sort"] != null) ? data["sort"].ToObject<string>() : "sheet_no";
                var order = (data["order"] != null) ? data["order"].ToObject<string>() : "desc";
                // A missing query becomes an empty string; the next line strips every hyphen, so
                // "A-01" is matched as "A01".
                var query = (data["query"] == null) ? "" : data["query"].ToObject<string>();
                //处理门店号传过来的有横岗
                query = query.Replace("-", "");
                // Stays 0 if no branch below runs, for example an unknown voucherType or DI
                // without d_branch, giving an empty grid with total 0.
                var recordCounts = 0;

                // PI is the default source voucher type when the request omits voucherType.
                var voucherType = "PI";
                if (data["voucherType"] != null)
                {
                    voucherType = data["voucherType"].ToObject<string>();
                }

                // PI and RT sources are queried from sheet masters with filters built here; DI
                // goes through a dedicated service query.
                if (voucherType == "PI" || voucherType == "RT")
                {
                    var whereExpList = new List<Expression<Func<t_pm_sheet_master, bool>>>();

                    // The grant filter from the base is always the first condition for PI and RT
                    // lookups.
                    whereExpList.Add(CreateGrantBranchForVoucher());
                    if (!string.IsNullOrEmpty(query))
                    {
                        //门店模糊查询转对应的门店集合
                        EvmetorRepository repository = new EvmetorRepository();
                        // Turns the free-text query into the numbers of branches whose name
                        // contains it, so one text box searches both sheet numbers and branch
                        // names.
                        List<string> listBranchNo = repository.t_bd_branch_info.Where(b => b.branch_name.Contains(query)).Select(b => b.branch_no).ToList();
                        List<string> listSupNo = new List<string>();
                        // Supplier name matching only happens when the database setting
                        // sel_order_by_sup is "1", and only over records flagged "S".
                        string selOrderBySup = ConfigManager.GetDBConfig<string>("sel_order_by_sup", null);
                        if (selOrderBySup == "1")//进货用途“选货”
                        {
                            //供应商模糊查询转对应的供应商集合
                            listSupNo = repository.t_bd_supcust_info.Where(x => x.supcust_flag.Trim().Equals("S") && x.sup_name.Trim().Contains(query)).Select(x => x.supcust_no).ToList();
                        }

                        //模糊匹配单据编号，对应的门店和供应商匹配
                        if (listBranchNo.Count > 0 && listSupNo.Count > 0)
                        {
                            // For example, query "01" matches a sheet whose number contains "01",
                            // or any sheet belonging to one of the matched branches or suppliers;
                            // the four branches only differ in which lists are non-empty.
                            whereExpList.Add(t => t.sheet_no.Contains(query) || listBranchNo.Contains(t.branch_no) || listSupNo.Contains(t.supcust_no));
                        }
                        else if (listBranchNo.Count > 0)
                        {
                            whereExpList.Add(t => t.sheet_no.Contains(query) || listBranchNo.Contains(t.branch_no));
                        }
                        else if (listSupNo.Count > 0)
                        {
                            whereExpList.Add(t => t.sheet_no.Contains(query) || listSupNo.Contains(t.supcust_no));
                        }
                        else
                        {
                            //只匹配单据编号(下面几个门店将查询不到任何记录，因为查询时没有用到门店和主供应商查询过滤)
                            whereExpList.Add(t => t.sheet_no.Contains(query));
                        }

                    }

                    // When return service branch in/out by center is off, the current branch is
                    // "0000" and the login is not by area, only sheets whose branch number starts
                    // with the current branch are kept.
                    if (ROAS.BranchInOutByCenter == false && CurrentBranchNo == "0000" && IsAreaLogin == false)
                    {
                        //用配送中心作为门店进出的
                        //总部非总加盟商的单据不让看到
                        whereExpList.Add(t => t.branch_no.Trim().StartsWith(CurrentBranchNo.Trim()));
                    }

                    // Operator "1001" skips this branch-list restriction; every other operator is
                    // limited to the branches gathered below.
                    if (CurrentOperId != "1001")
                    {
                        //判断是否是门店
                        t_bd_branch_info info = ROAS.GetBranchInfo(CurrentBranchNo);
                        bool isBranchLeague = false;
                        List<string> lstBranchs = new List<string>();
                        if (info != null)
                        {
                            isBranchLeague = info.trade_type == "1" || info.branch_header != "0000";
                            EvmetorRepository repository = new EvmetorRepository();
                            IQueryable<t_bd_branch_info> branchQuery = repository.t_bd_branch_info.AsQueryable();
                            List<string> pranchNo = new List<string>();
                            if (isBranchLeague)
                            {
                                // League branches see their own branch and every branch whose
                                // number or header starts with the current branch number.
                                pranchNo = branchQuery.Where(x => x.branch_no.Trim().StartsWith(CurrentBranchNo.Trim()) || x.branch_header.Trim().StartsWith(CurrentBranchNo.Trim())).Select(x => x.branch_no).ToList();
                            }
                            else if (IsAreaLogin)
                            {
                                // Area logins see branches whose class number starts with the area
                                // number and whose header is "0000".
                                pranchNo = branchQuery.Where(x => x.branch_clsno.Trim().StartsWith(CurrentAreaNo) && x.branch_header == "0000").Select(x => x.branch_no).ToList();
                            }
                            else
                            {
                                // Otherwise, the visible branches are those with header "0000" and
                                // a trade type other than "1".
                                pranchNo = branchQuery.Where(x => x.branch_header == "0000" && x.trade_type != "1").Select(x => x.branch_no).ToList();
                            }
                            // DefaultIfEmpty("") leaves a single empty string when no branch
                            // matched. If the current branch row is missing, the list stays empty,
                            // so the Contains filter below matches no sheet.
                            lstBranchs = pranchNo != null ? pranchNo.DefaultIfEmpty("").ToList() : new List<string>();
                        }
                        //门店单
                        whereExpList.Add(t => lstBranchs.Contains(t.branch_no));
                    }
                    if (voucherType == "RT")
                    {
                        EvmetorRepository repository = new EvmetorRepository();
                        // Collects RT numbers already used as the voucher of an unapproved RO
                        // sheet (approve_flag "0"); those RT sheets are then hidden, so one return
                        // notice is not picked by two pending returns.
                        var refNos = repository.t_pm_sheet_master.Where(t => t.trans_no == "RO" && t.approve_flag == "0" && t.voucher_no.StartsWith("RT")).Select(t => t.voucher_no).ToList();
                        whereExpList.Add(t => !refNos.Contains(t.sheet_no));
                    }

                    bool asc = order == "asc";
                    // Sorting, paging and the record count all come from the service; recordCounts
                    // is filled through the out parameter.
                    var list = ROAS.QuerySheetNoList(voucherType, CurrentBranchTradeType, whereExpList, sort, asc, page, rows, out recordCounts, false);
                    if (list != null && list.Count > 0)
                    {
                        dto.rows.AddRange(list);
                    }
                }
                else if (voucherType == "DI" && data["d_branch"] != null)
                {
                    // DI lookups need the delivering branch; branch, area and query filtering are
                    // all done by the service using the values passed here.
                    var deliveryBranch = data["d_branch"].ToObject<string>();

                    var enumerable = ROAS.QueryDISheetNoList(deliveryBranch, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType,
                        IsAreaLogin, CurrentAreaNo, query, data, page, rows, out recordCounts);
                    if (enumerable != null && enumerable.Count > 0)
                    {
                        dto.rows.AddRange(enumerable);
                    }
                }


                // The total is the service count for the whole filtered set, not the number of
                // rows on this page.
                dto.total = recordCounts;
                return dto;
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed response carrying only the exception message.
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }
      

        /// <summary>
        ///     导入凭证明细供应商商品列表
        /// </summary>
        /// <param name="data">请求数据对象，包含要导入的明细列表</param>
        /// <returns></returns>
        [HttpPost]
        public override QueryListResponseDTO<RODetailDTO> ImportVoucherOrderDetails([FromBody] JObject data)
        {
            QueryListResponseDTO<RODetailDTO> dto = new QueryListResponseDTO<RODetailDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["voucherNo"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "voucherNo");
                    return dto;
                }
                if (data["gridPattern"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "gridPattern");
                    return dto;
                }

                // voucherNo must be present; gridPattern is only used for the DI conversion below.
                var voucherNo = data["voucherNo"].ToObject<string>();

                var recordCouts = 0;
                // The first two characters select the source type. A voucher number shorter than
                // two characters makes Substring throw, and the catch returns that as a failed
                // response.
                var sheetPrefix = voucherNo.Substring(0, 2);
                var gridPattern = data["gridPattern"].ToObject<string>();
                if (sheetPrefix == "PI" || sheetPrefix == "RT")
                {
                    // PI and RT vouchers use the base import unchanged.
                    dto = base.ImportVoucherOrderDetails(data);
                }
                else if (sheetPrefix == "DI" && data["supplyNo"] != null && data["branchNo"] != null)
                {
                    var supplyNo = data["supplyNo"].ToObject<string>();
                    var branchNo = data["branchNo"].ToObject<string>();
                    // DI import needs both supplyNo and branchNo; without them, or for any other
                    // prefix, the response keeps an empty data list.
                    var diorders = ROAS.ImportVoucherDIOrderDetails(voucherNo, supplyNo, branchNo, null, null, out recordCouts);
                    // Converts the imported rows to the layout the requested grid pattern expects
                    // before they are added to the response.
                    diorders = CovertDetailDTOsForGridPattern(diorders, gridPattern, false);
                    if (diorders.Count > 0)
                    {
                        dto.data.AddRange(diorders);
                    }
                }
                //退货通知处理
                if (sheetPrefix == "RT" && dto != null && dto.data != null)
                {
                    // Iterates backwards so that RemoveAt does not shift the entries still to be
                    // checked.
                    for (int i = dto.data.Count - 1; i >= 0; i--)
                    {
                        // Only rows whose real_qty is exactly zero are dropped; rows with a null
                        // quantity stay, since a null fails the second test.
                        if (dto.data[i].real_qty == 0 && dto.data[i].real_qty != null)
                        {
                            dto.data.RemoveAt(i);
                        }
                    }
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        /// <summary>
        ///     审核通过后付款
        /// </summary>
        /// <param name="data">查询参数</param>
        /// <returns>数据集</returns>
        [HttpPost]
        public QueryOneResponseDTO<object> PayAfterApprove([FromBody] JObject data)
        {
            QueryOneResponseDTO<object> dto = new QueryOneResponseDTO<object>();
            try
            {
                if (data["sheet_no"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "sheet_no");
                    return dto;
                }
                if (data["pay_type"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "pay_type");
                    return dto;
                }
                if (data["pay_money"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "pay_money");
                    return dto;
                }

                // sheet_no, pay_type and pay_money are checked above; pay_way is read without a
                // presence check.
                string sheetNo = data["sheet_no"].ToObject<string>();
                string payType = data["pay_type"].ToObject<string>();
                string payWay = data["pay_way"].ToObject<string>();
                // pay_money is parsed from its string form, so a non-numeric value throws and ends
                // in the catch with the parse message.
                decimal payMoney = decimal.Parse(data["pay_money"].ToObject<string>());
                string operId = CurrentOperId;

                string errMsg = string.Empty;
                decimal balanceValue = 0;
                // The service returns false with errMsg set on a refused payment, and gives the
                // remaining balance through balanceValue on success.
                if (ROAS.PayMoneyAfterApprove(sheetNo, payType, payWay, payMoney, operId, ref errMsg, out balanceValue))
                {
                    dto.success = true;
                    // On success, the response carries the balance together with the sheet master
                    // reloaded after the payment.
                    dto.data = new { 金钱 = balanceValue, 单据信息 = ROAS.GetMaster(sheetNo)};
                }
                else
                {
                    dto.success = false;
                    dto.message = errMsg;
                    // Failure paths set data to 0 instead of leaving it null.
                    dto.data = 0;
                }
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                dto.data = 0;
                return dto;
            }
        }

        /// <summary>
        ///     恢复明细信息
        /// </summary>
        /// <param name="item">明细信息</param>
        protected override void ResumDetailDTO(ref RODetailDTO item)
        {
            base.ResumDetailDTO(ref item);
            // Missing price or quantity counts as zero, so sale_total always has a value after
            // this line.
            item.sale_total = (item.sale_price ?? 0) * (item.real_qty ?? 0);
            // Margin over the line total, with a zero guard against division by zero; for example,
            // sale_price 10 and real_qty 3 give sale_total 30, and with sub_amt 24 avg_rate is (30
            // - 24) / 30 = 0.2.
            item.avg_rate = (item.sale_total == 0 && item.sale_total != null)
                ? 0
                : ((item.sale_total - (item.sub_amt ?? 0)) / item.sale_total);
        }

        /// <summary>
        ///     查询单据订单信息
        /// </summary>
        /// <returns>返回 Bill 对象</returns>
        [HttpPost]
        public override GridResponseDTO<ROOrderDTO> QueryOrders([FromBody] JObject data)
        {
            GridResponseDTO<ROOrderDTO> dto = new GridResponseDTO<ROOrderDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["rows"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "rows");
                    return dto;
                }
                if (data["page"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "page");
                    return dto;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll defaults to false when absent; a non-boolean value makes ToObject throw
                // into the catch.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                int recordCounts;

                //按全部数据加载解决金额排序问题
                if (loadAll)
                {
                    // Null page and rows are passed to GetOrders so that the whole filtered set is
                    // loaded in one call.
                    rows = null;
                    page = null;
                }

                // The overridden filter and sort hooks above are used here, so this endpoint
                // always includes the RO-only and request-driven conditions.
                var whereExpList = CreateWhereExpression(data);
                bool asc;
                var orderExp = CreateOrderByExpression(data, out asc);

                // Sheet service from the base controller; recordCounts comes back through the out
                // parameter.
                List<ROOrderDTO> orders = _sheetAS.GetOrders(whereExpList, page, rows, orderExp, asc, out recordCounts);

                //统计全部记录数时会在统计的sql文后加上全部数据下的order by语句，导致报错。
                if (loadAll)
                {
                    // With everything loaded, the loaded count equals the total, so it replaces
                    // the service count.
                    recordCounts = orders.Count;
                }

                if (orders != null && orders.Count > 0)
                {
                    dto.rows.AddRange(orders);
                }
                dto.total = recordCounts;
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        /// <summary>
        /// 查询单据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override QueryMasterResponseDTO<ROMasterDTO> QueryMaster([FromBody] JObject data)
        {
            QueryMasterResponseDTO<ROMasterDTO> dto = new QueryMasterResponseDTO<ROMasterDTO>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["sheetNo"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "sheetNo");
                    return dto;
                }
                var SnNo = data["sheetNo"].ToObject<string>();
                // The master is returned as the service gives it; a sheet number that does not
                // exist is not reported as an error here.
                var master = _sheetAS.GetMaster(SnNo);
                dto.master = master;
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                return dto;
            }
        }

        /// <summary>
        /// 查询供应商主信息（编号、名称、联系人等）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<t_bd_supcust_info> QuerySupply([FromBody] JObject data)
        {
            QueryOneResponseDTO<t_bd_supcust_info> dto = new QueryOneResponseDTO<t_bd_supcust_info>();
            try
            {
                if (data == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "data");
                    return dto;
                }
                if (data["supcust_no"] == null)
                {
                    dto.success = false;
                    dto.message = string.Format(Message.ArgNull, "supcust_no");
                    return dto;
                }
                ISupplyService supplyService = new SupplyService();
                // The supplier number is passed to the supply service unchanged, with no trimming.
                string supplyNo = data["supcust_no"].ToObject<string>();
                dto.data = supplyService.GetSupply(supplyNo);
                
                return dto;
            }
            catch (Exception ex)
            {
                dto.success = false;
                dto.message = ex.Message;
                dto.data = null;
                return dto;
            }
        }

        /// <summary>
        /// 压缩表格数据
        /// </summary>
        /// <param name="table">压缩前数据</param>
        /// <returns>压缩后数据</returns>
        public override DataTable RebuildTable(DataTable table)
        {
            // The name column is added and filled only when the table lacks it, so a table that
            // already has item_name keeps its values.
            if (!table.Columns.Contains("item_name"))
            {
                DataColumn item_name = new DataColumn()
                {
                    Caption = "品名",
                    ColumnName = "item_name",
                    DefaultValue = ""
                };
                table.Columns.Add(item_name);
                // Moves the new column to the second position.
                table.Columns["item_name"].SetOrdinal(1);
                EvmetorRepository _repository = new EvmetorRepository();
                // Caches names by trimmed item number, so each distinct item is queried once; rows
                // for items A, A, B cause two lookups.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (DataRow row in table.Rows)
                {
                    string item_no = row["item_no"].ToString().Trim();
                    if (!dic.ContainsKey(item_no))
                    {
                        // Builds the name query for one item number; it runs when FirstOrDefault
                        // is called on the next line.
                        var all = _repository.t_bd_item_info.Where(m => m.item_no == item_no).Select(m => m.item_name);
                        var value = all.FirstOrDefault().Trim();
                        dic.Add(item_no, value);
                        row["item_name"] = value;
                    }
                    else
                    {
                        row["item_name"] = dic[item_no].Trim();
                    }
                }
            }
            foreach (DataRow row in table.Rows)
            {
                if (table.Columns.Contains("real_qty"))
                {
                    // decimal.Round uses banker's rounding, so a real_qty of 2.5 becomes 2 and 3.5
                    // becomes 4.
                    row["real_qty"] = decimal.Round(decimal.Parse(row["real_qty"].ToString()), 0);
                }
                if (table.Columns.Contains("valid_price"))
                {
                    // Prices keep two decimals with the same midpoint rule: 1.005 becomes 1.00 and
                    // 1.015 becomes 1.02.
                    row["valid_price"] = decimal.Round(decimal.Parse(row["valid_price"].ToString()), 2);
                }

            }

            if (table.Columns.Contains("valid_price"))
            {
                // The rename must come after the rounding loop, which looks the column up by the
                // name valid_price.
                table.Columns["valid_price"].ColumnName = "price";
            }
            return table;
        }
    }
}
