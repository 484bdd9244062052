/*
 * Serves the HTTP endpoints for one kind of purchase sheet, stored in t_pm_sheet_master rows whose
 * trans_no is "PI". Most generic sheet handling comes from the PurchaseBusinessController base.
 * This class overrides the hooks that build query filters, sort orders, client settings, detail
 * totals and export tables. It also adds endpoints for looking up sheet numbers, branches,
 * suppliers and item code conversion, and for uploading, reading and deleting licence images.
 * Request parameters arrive as JObject bodies and are checked for presence first. Exceptions are
 * caught and returned as success = false with the exception message, not as HTTP errors.
 */
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class PIController
        : PurchaseBusinessController<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO,
            t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Purchase-order settings source. It is read only by BuildSubOrderSystemSetting, for the
        /// batch and tax-input flags.
        /// </summary>
        private IPOSetting _poSet;

        /// <summary>
        /// Hands a new PIAppService to the base, which keeps it as BaseAS. PIAS depends on that
        /// object being a PIAppService.
        /// </summary>
        public PIController()
            : base(new PIAppService())
        {
            _poSet = new POSetting();
        }

        /// <summary>
        /// Typed view of the base service. The cast succeeds because the constructor always passes
        /// a PIAppService.
        /// </summary>
        protected PIAppService PIAS
        {
            get { return (PIAppService)BaseAS; }
        }

        /// <summary>
        /// Creates one PIDetailDTO per item number, keeping the list order and any duplicates.
        /// PIAS.CompletePriceInfo then fills in price data on those same objects, and the filled
        /// list is returned. An empty itemNos gives an empty list.
        /// </summary>
        protected override List<PIDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId,
            string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<PIDetailDTO> retDTO = new List<PIDetailDTO>();


            itemNos.ForEach(p => { retDTO.Add(new PIDetailDTO { item_no = p }); });

            PIAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;
        }


        /// <summary>
        /// 创建查询条件表达式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<t_pm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            var expReList = base.CreateWhereExpression(data);
            // Limits every query from this controller to masters whose trans_no is "PI", on top of
            // the base filters.
            expReList.Add(m => m.trans_no == "PI");
            // 看未审核
            SysSettingService sysSetService = new SysSettingService();
            // The system value look_noapprove defaults to "0", so this branch only runs when the
            // setting is present and equal to "1".
            bool canLookNoAuthority = sysSetService.GetSystemValByVarId("look_noapprove", "0") == "1" ? true : false;
            if (canLookNoAuthority)
            {
                if (this.CurrentBranchTradeType == "3" || this.CurrentBranchTradeType == "8")
                {
                    // Rebuilds the base's branch condition so its text can be matched below.
                    // Substring(2, 4) takes characters 2 to 5 of sheet_no, so for a sheet_no of
                    // "PI00011234" it yields "0001".
                    Expression<Func<t_pm_sheet_master, bool>> tempWhere = m => m.branch_flag.Substring(0, 4) == this.CurrentBranchNo
                        || (m.sheet_no.Substring(2, 4) != this.CurrentBranchNo
                        && m.branch_no.Substring(0, 4) == this.CurrentBranchNo && m.approve_flag == "1");

                    for (int i = 0; i < expReList.Count; i++)
                    {
                        // Expressions are matched by the text of their bodies, so this finds the
                        // base condition only if it was written exactly like tempWhere. At most
                        // one match is replaced, because the loop breaks right after it.
                        if (expReList[i].Body.ToString() == tempWhere.Body.ToString())
                        {
                            expReList.RemoveAt(i);
                            // The replacement drops the approve_flag == "1" and sheet_no tests.
                            // Rows become visible when either branch_no or branch_flag starts with
                            // the current branch number.
                            Expression<Func<t_pm_sheet_master, bool>> tempNewWhere = m => m.branch_no.Substring(0, 4) == this.CurrentBranchNo
                                || m.branch_flag.Substring(0, 4) == this.CurrentBranchNo;
                            expReList.Add(tempNewWhere);
                            break;
                        }
                    }
                }
            }


            // Both null and blank text skip the filter. The value is then read as a decimal, and
            // rows are kept only when their sheet_amt is strictly greater than it.
            if (data["sheetAmt"] != null && !string.IsNullOrEmpty(data["sheetAmt"].ToObject<string>().Trim()))
            {
                decimal? sheetAmt = data["sheetAmt"].ToObject<decimal?>();
                if (sheetAmt != null) expReList.Add(e => e.sheet_amt > sheetAmt);
            }
            // A supplier number and a branch number each add an exact-match filter when they are
            // present and not empty.
            if (data["supplyNo"] != null)
            {
                string supplyNo = data["supplyNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(supplyNo))
                    expReList.Add(m => m.supcust_no == supplyNo);
            }
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                    expReList.Add(m => m.branch_no == branchNo);

            }
            expReList.Add(JiaMengWhereExpression());
            IList<string> suppplierNo = SupermarketWhereExpression();
            // Adds a supplier restriction only when SupermarketWhereExpression returns a non-empty
            // list. A null or empty list leaves suppliers unfiltered.
            if (suppplierNo != null && suppplierNo.Count > 0) expReList.Add(p => suppplierNo.Contains(p.supcust_no));
            return expReList;
        }


        /// <summary>
        /// 创建排序表达式
        /// </summary>
        /// <param name="data"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        protected override Expression<Func<PIOrderDTO, object>> CreateOrderByExpression(JObject data,
            out bool asc)
        {
            Expression<Func<PIOrderDTO, object>> orderBy = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";

            // Only the exact text "asc" gives ascending order. A missing, empty or any other order
            // value means descending.
            asc = order == "asc" ? true : false;
            if (!string.IsNullOrEmpty(sort))
            {
                // A sort name not listed here, or an empty one, leaves orderBy null, and that null
                // is returned to the caller. The string members are returned directly, while the
                // approved, oper_date and sheet_amt members are wrapped in anonymous objects.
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
                    case "sup_name":
                        orderBy = e => e.sup_name;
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
        /// 构建子单据的系统设置
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The base adds its own keys first. JObject.Add throws when a property name already
            // exists, so none of the names below may also be added by the base.
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("payValidDay", PIAS.PayValidDay));
            setting.Add(new JProperty("useMainSupply", PIAS.UseMainSupply));
            setting.Add(new JProperty("promptInPriceLargerCost", PIAS.PromptInPriceLargerCost));
            setting.Add(new JProperty("promptInPriceLargerInfoIn", PIAS.PromptInPriceLargerInfoIn));
            setting.Add(new JProperty("mustOrder", PIAS.MustOrder));
            setting.Add(new JProperty("promptPayAfterApprove", PIAS.PromptPayAfterApprove));
            setting.Add(new JProperty("autoCalcPrice", PIAS.AutoCalcPrice));
            setting.Add(new JProperty("piZero", PIAS.PiZero));
            setting.Add(new JProperty("piUpdateInPrice", PIAS.PiUpdateInPrice));
            setting.Add(new JProperty("piUpdateSupply", PIAS.PiUpdateSupply));
            setting.Add(new JProperty("inOnlyOne", PIAS.InOnlyOne));
            setting.Add(new JProperty("piQtyLimitByOrder", PIAS.PiQtyLimitByOrder));
            setting.Add(new JProperty("branchInOutByCenter", PIAS.BranchInOutByCenter));
            setting.Add(new JProperty("overNotIn", PIAS.OverNotIn));
            setting.Add(new JProperty("ignoreItemBatch", _poSet.IgnoreItemBatch()));
            setting.Add(new JProperty("purtaxinput", _poSet.PurTaxInput()));
            // priceRight comes from the global context, not from the service.
            setting.Add(new JProperty("priceRight", GlobalContext.Gvar.PriceRight));
            AuditBaseSetAppService auAppService = new AuditBaseSetAppService(); //获取当前单据是否审核
            // Reports whether an audit grant is set for sheet id "PI".
            setting.Add(new JProperty("isOpenAuditGrant", auAppService.GetAuGrantBySheetId("PI")));

            SysSettingService sysSetService = new SysSettingService();
            // The system value get_items_first_bySupply defaults to "1", so the flag is true
            // unless the setting exists with some other value.
            bool dataFlagIsShow = sysSetService.GetSystemValByVarId("get_items_first_bySupply", "1") == "1";//供应商有限取商品资料
            setting.Add(new JProperty("getItemsFirstBySupply", dataFlagIsShow));
        }

        /// <summary>
        /// 导出明细
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override ExportResponseDTO ExportDetail(JObject data)
        {
            // Fills in "PIGrid" only when the caller sent no gridFlag, so a supplied grid flag is
            // passed to the base unchanged.
            if (data["gridFlag"] == null) { data.Add("gridFlag", "PIGrid"); }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 搜索单号
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            GridResponseDTO<object> retData = new GridResponseDTO<object>();
            try
            {
                // rows and page must be present, but their values may still be JSON null, which
                // gives null page size or index.
                if (data == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "data");
                    return retData;
                }
                if (data["rows"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "rows");
                    return retData;
                }

                if (data["page"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "page");
                    return retData;
                }

                int? pageSize = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();

                // The default listing sorts by sheet_no in descending order.
                string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "sheet_no";
                string order = data["order"] != null ? data["order"].ToObject<string>() : "desc";

                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Hyphens are removed from the search text before it is matched against sheet
                // numbers, branch names and supplier names. For example, "PO-1-2013" becomes
                // "PO12013".
                query = query.Replace("-", "");
                bool allStatus = false;
                if (data["allStatus"] != null)
                {

                    // allStatus is true only when the key is present and its value converts to
                    // true.
                    if (data["allStatus"].ToObject<bool>())
                    {
                        allStatus = true;
                    }
                }
                List<Expression<Func<t_pm_sheet_master, bool>>> listMasters = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                // The grant-branch condition from the base is always the first filter.
                listMasters.Add(CreateGrantBranchForVoucher());
                if (!string.IsNullOrEmpty(query))
                {
                    EvmetorRepository db = new EvmetorRepository();
                    // Collects the numbers of branches whose names contain the search text, so a
                    // sheet can be found by its branch name.
                    List<string> listBranchNo = db.t_bd_branch_info.Where(b => b.branch_name.Contains(query)).Select(b => b.branch_no).ToList();
                    List<string> listSupNo = new List<string>();
                    // Supplier-name matching only runs when the database config sel_order_by_sup
                    // is "1". It considers only records whose trimmed supcust_flag is "S".
                    if (ConfigManager.GetDBConfig<string>("sel_order_by_sup", null) == "1") listSupNo = db.t_bd_supcust_info.Where(x => x.supcust_flag.Trim().Equals("S") && x.sup_name.Trim().Contains(query)).Select(x => x.supcust_no).ToList();
                    // The four cases build one OR condition. The sheet number match is always
                    // included, and the branch or supplier list is added only when it is
                    // non-empty.
                    if (listBranchNo.Count > 0 && listSupNo.Count > 0)
                    {
                        listMasters.Add(t => t.sheet_no.Contains(query) || listBranchNo.Contains(t.branch_no) || listSupNo.Contains(t.supcust_no));
                    }
                    else if (listBranchNo.Count > 0)
                    {
                        listMasters.Add(t => t.sheet_no.Contains(query) || listBranchNo.Contains(t.branch_no));
                    }
                    else if (listSupNo.Count > 0)
                    {
                        listMasters.Add(t => t.sheet_no.Contains(query) || listSupNo.Contains(t.supcust_no));
                    }
                    else
                    {
                        listMasters.Add(t => t.sheet_no.Contains(query));
                    }

                }
                // Branch scope depends on the BranchInOutByCenter setting. When it is off, only a
                // login at branch "0000" that is not an area login gets a branch-prefix filter.
                if (!PIAS.BranchInOutByCenter)
                {
                    if (CurrentBranchNo == "0000" && !IsAreaLogin)
                    {
                        listMasters.Add(t => t.branch_no.Trim().StartsWith(CurrentBranchNo.Trim()));
                    }
                }
                else
                {
                    // 增加总部操作员能看到门店单据的条件
                    if (CurrentOperId != "1001")
                    {
                        t_bd_branch_info branchInfo = PIAS.GetBranchInfo(CurrentBranchNo);
                        bool isHeader = false;
                        List<string> lstBranchs = new List<string>();
                        // When no branch record is found, lstBranchs stays empty. The filter at
                        // the end then matches no rows.
                        if (branchInfo != null)
                        {
                            //是否是总店
                            isHeader = branchInfo.trade_type == "1" || branchInfo.branch_header != "0000";
                            EvmetorRepository br = new EvmetorRepository();
                            IQueryable<t_bd_branch_info> db = br.t_bd_branch_info.AsQueryable();
                            List<string> datas = new List<string>();
                            if (isHeader)
                            {
                                datas = db.Where(x => x.branch_no.Trim().StartsWith(CurrentBranchNo.Trim()) || x.branch_header.Trim().StartsWith(CurrentBranchNo.Trim())).Select(x => x.branch_no).ToList();
                            }
                            else if (IsAreaLogin)
                            {
                                datas = db.Where(x => x.branch_clsno.Trim().StartsWith(CurrentAreaNo)
                                    && x.branch_header == "0000").Select(x => x.branch_no).ToList();
                            }
                            else
                            {
                                datas = db.Where(x => x.branch_header == "0000" && x.trade_type != "1").Select(x => x.branch_no).ToList();
                            }
                            // If the query finds nothing, the list becomes a single empty string
                            // rather than an empty list. Then only sheets whose branch_no is ""
                            // pass.
                            lstBranchs = datas != null ? datas.DefaultIfEmpty("").ToList() : new List<string>();
                        }

                        listMasters.Add(t => lstBranchs.Contains(t.branch_no));
                    }
                }

                DateTime currDate = DateTime.Now.Date;
                // Only sheets whose valid_date is today or later are listed. The time of day is
                // dropped from the comparison date.
                listMasters.Add(t => t.valid_date >= currDate);

                bool asc = order == "asc" ? true : false;

                int totalCount;
                // The sheet service is queried with sheet type "PO" and the current branch trade
                // type. It returns the page rows and sets totalCount through the out parameter.
                List<object> retObjs = _sheetAS.QuerySheetNoList("PO", this.CurrentBranchTradeType, listMasters, sort, asc, pageIndex, pageSize, out totalCount, allStatus);
                if (retObjs != null && retObjs.Count > 0)
                {
                    retData.rows.AddRange(retObjs);
                }
                retData.total = totalCount;
                return retData;
            }
            catch (Exception ex)
            {
                retData.success = false;
                retData.message = ex.Message;
                return retData;
            }
        }


        /// <summary>
        /// 获取分店数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            var retData = new GridResponseDTO<BranchDTO>();
            try
            {
                // tradeType, filterTradeType and clsNo must all be present, so the defaults used
                // when reading them later never apply.
                if (data == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "data");
                    return retData;
                }

                if (data["rows"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "rows");
                    return retData;
                }

                if (data["page"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "page");
                    return retData;
                }

                // 加payout时统一传此参数
                if (data["tradeType"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "tradeType");
                    return retData;
                }

                // 用于过滤配送中心
                if (data["filterTradeType"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "filterTradeType");
                    return retData;
                }

                // 用于过滤总部
                if (data["clsNo"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "clsNo");
                    return retData;
                }


                int? pageSize = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();

                // With loadAll set, the page size and index are nulled so the service returns
                // every match. totalCount is then taken from the returned list.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                pageSize = loadAll ? null : pageSize;
                pageIndex = loadAll ? null : pageIndex;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                // chainStoreType defaults to "0" when it is absent.
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();
                int totalCount = 0;

                CommonAppService comAS = new CommonAppService();
                List<BranchDTO> retObjs = new List<BranchDTO>();

                var curTradeType = this.CurrentBranchTradeType;

                retObjs = comAS.QueryBranches(this.CurrentBranchNo, curTradeType,
                    this.IsAreaLogin, this.CurrentAreaNo, clsNo,
                    tradeType, filterTradeType, query, pageIndex, pageSize, out totalCount,
                    CurrentOperId, chainStoreType);

                // When BranchInOutByCenter is off and the login is branch "0000" without an area,
                // only branches whose id starts with "0000" are kept. Without loadAll, total still
                // holds the service's count from before this filter.
                if (CurrentBranchNo == "0000" && !IsAreaLogin)
                {
                    if (!PIAS.BranchInOutByCenter)
                        retObjs = retObjs.Where(t => t.id.Trim().StartsWith(CurrentBranchNo)).ToList();
                }

                if (loadAll)
                {
                    totalCount = retObjs.Count;
                }
                if (retObjs != null && retObjs.Count > 0)
                {
                    retData.rows.AddRange(retObjs);
                }
                retData.total = totalCount;



                return retData;
            }
            catch (Exception ex)
            {
                retData.success = false;
                retData.message = ex.Message;
                return retData;
            }
        }

        [HttpPost]
        public override QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            var retData = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "data");
                    return retData;
                }

                if (data["id"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "id");
                    return retData;
                }

                // 加操作员授权/payout时统一传此参数
                if (data["tradeType"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "tradeType");
                    return retData;
                }

                // 用于过滤配送中心
                if (data["filterTradeType"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "filterTradeType");
                    return retData;
                }

                // 用于过滤总部
                if (data["clsNo"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "clsNo");
                    return retData;
                }

                // An id made only of spaces is also rejected, because it is trimmed before the
                // emptiness check.
                string id = data["id"].ToObject<string>();

                if (string.IsNullOrEmpty(id.Trim()))
                {
                    retData.success = false;
                    retData.message = string.Format("请输入仓库编码！", id);
                    return retData;
                }

                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();

                CommonAppService comAS = new CommonAppService();
                var curTradeType = this.CurrentBranchTradeType;
                List<BranchDTO> retObjs = comAS.QueryBranchById(id, curTradeType, tradeType, filterTradeType, clsNo, CurrentBranchNo,
                    IsAreaLogin, CurrentAreaNo, CurrentOperId, chainStoreType);
                if (retObjs != null && retObjs.Count > 0)
                {
                    // More than one match returns no data but the number of matches in count, so
                    // the client can tell that the id was not unique.
                    if (retObjs.Count > 1)
                    {
                        retData.data = null;
                        retData.count = retObjs.Count;
                    }
                    else
                    {
                        if (CurrentBranchNo == "0000" && !IsAreaLogin) // 登陆店为总部并且不是片区操作员则需要仓库权限过滤
                        {
                            if (!PIAS.BranchInOutByCenter)
                            {
                                // A single match whose id does not start with the current branch
                                // number gets the message saying it cannot be selected.
                                retObjs = retObjs.Where(t => t.id.Trim().StartsWith(CurrentBranchNo)).ToList();
                                if (retObjs == null || retObjs.Count == 0 || retObjs.Count > 0)
                                {
                                    if (retObjs == null || retObjs.Count == 0)
                                    {
                                        retData.message = string.Format("无法选择【{0}】，总部不允许为门店收货或退货", id);
                                    }
                                    retData.data = null;
                                    retData.count = 0;
                                    return retData;
                                }
                            }
                        }
                        retData.data = retObjs[0];
                        retData.count = retObjs.Count;
                    }

                }
                else
                {
                    // No match sets count to 0 and a not-found message, but success is left as it
                    // was.
                    retData.data = null;
                    retData.count = 0;
                    retData.message = string.Format("仓库【{0}】不存在！", id);
                }
                return retData;
            }
            catch (Exception ex)
            {
                retData.success = false;
                retData.message = ex.Message;
                return retData;
            }
        }

        /// <summary>
        /// Runs the base recalculation first, then overwrites the derived fields. Missing
        /// sale_price, real_qty and sub_amt count as 0. For example, price 5, quantity 10 and
        /// sub_amt 40 give sale_total 50, difference_price 10 and avg_rate 0.2.
        /// </summary>
        protected override void ResumDetailDTO(ref PIDetailDTO item)
        {
            base.ResumDetailDTO(ref item);
            #region 重新设置对象的值，实现自动计算
            item.sale_total = (item.sale_price ?? 0) * (item.real_qty ?? 0M);
            item.difference_price = item.sale_total - (item.sub_amt ?? 0M);
            // A sale_total of exactly zero gives avg_rate 0, which avoids dividing by zero.
            item.avg_rate =
                (item.sale_total == 0 && item.sale_total != null)
                    ? 0
                    : ((item.sale_total - (item.sub_amt ?? 0M)) / item.sale_total);

            // This uses nullable arithmetic, so a null sub_amt or tax_amt makes untaxed_income
            // null.
            item.untaxed_income = item.sub_amt - item.tax_amt;
            #endregion
        }

        [MultiCheckActionFilter]
        [HttpPost]
        public override GridResponseDTO<PIOrderDTO> QueryOrders([FromBody]JObject data)
        {
            GridResponseDTO<PIOrderDTO> retData = new GridResponseDTO<PIOrderDTO>();

            try
            {
                if (data == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "data");
                    return retData;
                }

                if (data["rows"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "rows");
                    return retData;
                }

                if (data["page"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "page");
                    return retData;
                }

                int? pageSize = data["rows"].ToObject<int?>();
                int? pageIndex = data["page"].ToObject<int?>();

                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // loadAll removes paging so every matching order comes back. totalCount is then
                // replaced by the number of rows actually returned.
                pageSize = loadAll ? null : pageSize;
                pageIndex = loadAll ? null : pageIndex;

                // 构造条件参数字典
                List<Expression<Func<t_pm_sheet_master, bool>>> expWheres = CreateWhereExpression(data);

                // 构造排序和制单人排序表达式
                bool asc;
                // orderBy may be null when the sort name is unknown, and it is passed on as null.
                Expression<Func<PIOrderDTO, object>> orderBy = CreateOrderByExpression(data, out asc);


                int totalCount;
                List<PIOrderDTO> retObjs = _sheetAS.GetOrders(expWheres, pageIndex, pageSize,
                    orderBy, asc, out totalCount);
                if (loadAll)
                {
                    totalCount = retObjs.Count;
                }
                if (retObjs != null && retObjs.Count > 0)
                {
                    retData.rows.AddRange(retObjs);
                }
                retData.total = totalCount;
                return retData;
            }
            catch (Exception ex)
            {
                retData.success = false;
                retData.message = ex.Message;
                return retData;
            }
        }
        /// <summary>
        /// 获取单据主表相关信息DTO
        /// </summary>
        /// <param name="data">查询参数：sheetNo：查询单号,用“-”分割，例：SO-1-201309100010，表示：单号：SO,门店编码：1,日期编号：201309100010</param>
        /// <returns></returns>
        [HttpPost]
        public override QueryMasterResponseDTO<PIMasterDTO> QueryMaster([FromBody]JObject data)
        {
            QueryMasterResponseDTO<PIMasterDTO> response = new QueryMasterResponseDTO<PIMasterDTO>();

            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["sheetNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "sheetNo");
                    return response;
                }

                string sheetNo = data["sheetNo"].ToObject<string>();
                // sheetNo is passed to GetMaster without any checks. Whatever master it returns,
                // including null, is placed in the response.
                PIMasterDTO master = _sheetAS.GetMaster(sheetNo);
                response.master = master;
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
        /// 商品换码
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public JObject ItemConvert([FromBody]JObject data)
        {
            JObject retData = new JObject();
            // The argument checks run outside the try block. Only the conversion call and the
            // reading of itemNo are protected by the catch.
            if (data == null)
            {
                retData.Add(new JProperty("success", false));
                retData.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return retData;
            }
            if (data["itemNo"] == null)
            {
                retData.Add(new JProperty("success", false));
                retData.Add(new JProperty("message", string.Format(Message.ArgNull, "itemNo")));
                return retData;
            }
            try
            {
                string itemNo = data["itemNo"].ToObject<string>();
                // Returns the converted item number from PIAS.ItemConvert under the key itemNo,
                // with success true.
                string newItemNo = PIAS.ItemConvert(itemNo);
                retData.Add(new JProperty("itemNo", newItemNo));
                retData.Add(new JProperty("success", true));
                return retData;
            }
            catch (Exception ex)
            {
                retData.Add(new JProperty("success", false));
                retData.Add(new JProperty("message", ex.Message));
                return retData;
            }
        }

        /// <summary>
        /// 获取证照图片
        /// </summary>
        /// <param name="data">查询参数：sheet_no：单号,item_no：商品编码</param>
        /// <returns></returns>
        [HttpPost]
        public virtual LicenceResponseDTO GetLicence([FromBody]JObject data)
        {
            var response = new LicenceResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["sheet_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "sheet_no");
                    return response;
                }

                if (data["item_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "item_no");
                    return response;
                }

                string operId = GlobalContext.Gvar.OperId;
                string tradeType = GlobalContext.Gvar.TradeType;
                string branchNo = GlobalContext.Gvar.LoginBranchNo;
                // The query dictionary is built from the whole request body, so sheet_no and
                // item_no reach the service along with any other fields. Only tradeType from the
                // global context is passed with it.
                Dictionary<string, object> queryParams = this.CreateQueryParamDic(data);
                response = (BusAS as PIAppService).GetLicence(tradeType, queryParams);
            }
            catch (Exception ex)
            {
                response.message = ex.Message;
                response.success = false;

            }
            return response;
        }

        /// <summary>
        /// 导入证照
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public virtual async Task<HttpResponseMessage> ImportLicence()
        {
            HttpResponseMessage result = Request.CreateResponse();
            var retData = new ImportResponseDTO<PIDetailDTO>();
            try
            {
                //解析头单号
                Dictionary<string, dynamic> data = CreateUploadParamsDic();
                if (!data.ContainsKey("sheet_no"))
                {
                    result.Content = new StringContent("参数【" + "sheet_no" + "】缺失！"
                        , System.Text.Encoding.UTF8, "text/html");
                    return result;
                }
                if (!data.ContainsKey("item_no"))
                {
                    result.Content = new StringContent("参数【" + "item_no" + "】缺失！"
                        , System.Text.Encoding.UTF8, "text/html");
                    return result;
                }

                // Physical folder passed to the service as its target for licence files. The
                // upload itself is first written under ~/UploadFiles.
                string posServerDir = HttpContext.Current.Server.MapPath("~/ExportFiles/Licence");
                // A non-multipart request makes UploadLicence throw HttpResponseException. Because
                // the await is inside this try block, the catch turns that into a failed DTO
                // message.
                UploadResult fileSaveResult = await UploadLicence();
                if (!fileSaveResult.success)
                {
                    // On an upload failure the UploadResult itself is serialized as JSON and
                    // returned.
                    string errStr = JObject.FromObject(fileSaveResult).ToString();
                    result.Content = new StringContent(errStr
                        , System.Text.Encoding.UTF8, "text/html");
                    return result;
                }
                string pathName = fileSaveResult.fileServerPath;
                string fileExtension = fileSaveResult.fileExtension;
                string plu_code = data.ContainsKey("sheet_no") ? data["sheet_no"] : "";
                string item_no = data.ContainsKey("item_no") ? data["item_no"] : "";

                int insertcount;
                string strdistinct;
                string err;
                // The service receives the saved file path, its lowercased extension, the sheet
                // number and all upload parameters. It reports the inserted count, a text summary
                // and an error string through out parameters.
                bool importFlag = (BusAS as PIAppService).ImportLicence(pathName, fileExtension, plu_code,
                    data, this.CurrentOperId, this.CurrentBranchNo,
                    out insertcount, out strdistinct, posServerDir, out err);
                if (importFlag)
                {
                    // The success message joins the fixed text and the service's summary with a
                    // "|".
                    retData.message = "成功导入证照文件|" + strdistinct;

                }
                else
                {
                    retData.message = "导入文件无效，导入文件不成功，请确认！" + err;
                }
            }
            catch (Exception ex)
            {
                retData.success = false;
                retData.message = ex.Message;

            }
            // Every path that reaches here returns JSON text with the content type "text/html".
            // The status stays at the default from CreateResponse.
            string json = JObject.FromObject(retData).ToString();
            result.Content = new StringContent(json, System.Text.Encoding.UTF8, "text/html");
            return result;
        }

        /// <summary>
        /// 判断证照文件类型是否有效
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileExtension"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected bool IsLicenceFileTypeValid(string fileName, ref string fileExtension, ref string err)
        {
            // The extension is lowercased before checking, so "Scan.PNG" is accepted and
            // "scan.gif" is rejected. fileExtension is set even when the check fails.
            fileExtension = Path.GetExtension(fileName).ToLower();
            List<string> validExtensions = new List<string> { ".png", ".jpg", ".jpeg", ".bmp" };
            bool isValid = validExtensions.Contains(fileExtension);
            if (!isValid)
            {
                // The error text lists the accepted extensions joined by commas.
                err = string.Format(Message.InvalidImportedFileType, string.Join(",", validExtensions.ToArray()));
            }
            return isValid;
        }

        protected virtual async Task<UploadResult> UploadLicence()
        {
            UploadResult result = new UploadResult();

            #region 检查是否可以做图片导入操作
            // Only multipart form bodies are accepted. Anything else throws with status 415.
            if (!this.Request.Content.IsMimeMultipartContent()) //判断是否是多部分表单内容
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
            #endregion
            try
            {
                // Creates the upload folder if needed, then lets the custom provider write each
                // file part under it.
                string savePath = HttpContext.Current.Server.MapPath("~/UploadFiles");
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }
                CustomMultipartFormDataStreamProvider provider = new CustomMultipartFormDataStreamProvider(savePath);
                await Request.Content.ReadAsMultipartAsync(provider);
                // Each file is checked in turn, and the first failure ends the method. When
                // several files pass, the result keeps the path and extension of the last one.
                // With no file parts the loop does nothing and success is true with no path set.
                foreach (var file in provider.FileData)
                {
                    //上传文件结果对象保存服务器位置是绝对物理路径，  便于直接解析图片文件
                    string fileServerPath = file.LocalFileName; //服务器图片绝对地址，               
                    string fileName = Path.GetFileName(fileServerPath);
                    string msg = "";
                    string fileExtension = "";
                    if (!this.IsLicenceFileTypeValid(fileName, ref fileExtension, ref msg))//判断上传文件是否有效
                    {
                        result.success = false;
                        result.message = msg;
                        return result;
                    }
                    //检查文档大小是否在允许的范围内
                    FileInfo docFile = new FileInfo(fileServerPath);
                    // The limit is 1024 * 1024 = 1,048,576 bytes. A larger file is deleted from
                    // disk before the failure is returned.
                    if (docFile.Length > 1024 * 1024)
                    {
                        File.Delete(fileServerPath);
                        result.message = "您上传的文件过大,请上传小于1M的图片！";
                        result.success = false;
                        return result;
                    }
                    result.fileExtension = fileExtension;
                    result.fileServerPath = fileServerPath;
                }
                result.success = true;
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        [HttpPost]
        public virtual HttpResponseMessage DeleteLicence([FromBody]JObject data)
        {
            HttpResponseMessage result = Request.CreateResponse();
            var response = new ImportResponseDTO<PIDetailDTO>();
            try
            {
                // Parameters are read through CreateUploadParamsDic, with the same missing-key
                // replies as ImportLicence.
                Dictionary<string, dynamic> param = this.CreateUploadParamsDic();
                string operId = GlobalContext.Gvar.OperId;
                string tradeType = GlobalContext.Gvar.TradeType;
                string branchNo = GlobalContext.Gvar.LoginBranchNo;
                if (!param.ContainsKey("sheet_no"))
                {
                    result.Content = new StringContent("参数【" + "sheet_no" + "】缺失！"
                        , System.Text.Encoding.UTF8, "text/html");
                    return result;
                }
                if (!param.ContainsKey("item_no"))
                {
                    result.Content = new StringContent("参数【" + "item_no" + "】缺失！"
                        , System.Text.Encoding.UTF8, "text/html");
                    return result;
                }
                // Only trade type "0" from the global context may delete. Any other value gets a
                // JSON failure reply.
                if (!Equals(tradeType, "0"))
                {
                    response.success = false;
                    response.message = "只有总部操作员才能删除证照文件！";
                    result.Content = new StringContent(JObject.FromObject(response).ToString()
                        , System.Text.Encoding.UTF8, "text/html");
                    return result;
                }
                string plu_code = param.ContainsKey("sheet_no") ? param["sheet_no"] : "";
                string item_no = param.ContainsKey("item_no") ? param["item_no"] : "";
                string msg = string.Empty;
                string err = string.Empty;
                // The service receives the whole parameter dictionary. On failure, its msg text is
                // appended to the message.
                bool delFlag = (BusAS as PIAppService).DeleteLicence(param, ref msg, ref err);
                if (delFlag)
                {
                    response.message = "成功删除证照文件" + "<br>";
                }
                else
                {
                    response.message = "删除证照文件不成功，请确认！"
                        + msg;
                }
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;

            }
            string json = JObject.FromObject(response).ToString();
            result.Content = new StringContent(json, System.Text.Encoding.UTF8, "text/html");
            return result;
        }

        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            // Drops package_ratio. It then moves the values of valid_price into a new decimal
            // column named price and removes valid_price.
            if (dt.Columns.Contains("package_ratio"))
            {
                dt.Columns.Remove("package_ratio");
            }
            if (dt.Columns.Contains("valid_price"))
            {
                // This Add throws a duplicate-name exception if the table already has both price
                // and valid_price.
                dt.Columns.Add("price", typeof(decimal));
                foreach (DataRow row in dt.Rows)
                {
                    row["price"] = row["valid_price"];
                }
                dt.Columns.Remove("valid_price");

            }
            if (dt.Columns.Contains("price"))
            {
                // Moves price to the fifth position (index 4). SetOrdinal throws when the table
                // has fewer than five columns.
                dt.Columns["price"].SetOrdinal(4);
            }
            // The base filter runs last, so it sees the renamed and reordered columns.
            base.FilterExportCols(data, sheetNo, dt);
        }

        /// <summary>
        /// 获取供应商信息
        /// </summary>
        /// <param name="data">查询参数：供应商编号 supcust_no</param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<t_bd_supcust_info> QuerySupply([FromBody]JObject data)
        {
            var retData = new QueryOneResponseDTO<t_bd_supcust_info>();
            try
            {
                if (data == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "data");
                    return retData;
                }
                if (data["supcust_no"] == null)
                {
                    retData.success = false;
                    retData.message = string.Format(Message.ArgNull, "supcust_no");
                    return retData;
                }

                // Returns the supplier entity from SupplyService for the given number. Its data
                // may be null when the service finds none.
                ISupplyService service = new SupplyService();
                //调用供应商管理配置功能
                var query = data["supcust_no"].ToObject<string>();
                retData.data = service.GetSupply(query);
                return retData;
            }
            catch (Exception ex)
            {
                retData.success = false;
                retData.message = ex.Message;
                retData.data = null;
                return retData;
            }
        }
        /// <summary>
        /// 重构导出表头表数据
        /// </summary>
        /// <param name="table">即将导出的数据</param>
        /// <returns></returns>
        public override DataTable RebuildTable(System.Data.DataTable table)
        {
            // item_name is added only when it is missing, and placed as the second column. Names
            // are then looked up from t_bd_item_info.
            if (!table.Columns.Contains("item_name"))
            {
                DataColumn packageDataColumn = new DataColumn
                {
                    Caption = "品名",
                    ColumnName = "item_name",
                    DefaultValue = ""//default_value是虚拟列，不会实现值，否则excel没有这列
                };
                table.Columns.Add(packageDataColumn);
                table.Columns["item_name"].SetOrdinal(1);
                EvmetorRepository db = new EvmetorRepository();
                Dictionary<string, string> dicIname = new Dictionary<string, string>();
                // Each distinct trimmed item number costs one database query. Repeats are served
                // from dicIname, and items without a name get "".
                foreach (DataRow row in table.Rows)
                {
                    string item_no = row["item_no"].ToString().Trim();
                    if (!dicIname.ContainsKey(item_no))
                    {
                        string iname = (db.t_bd_item_info.Where(m => m.item_no == item_no).Select(m => m.item_name).FirstOrDefault() ?? "").Trim();
                        dicIname.Add(item_no, iname);
                        row["item_name"] = iname;
                    }
                    else
                    {
                        row["item_name"] = dicIname[item_no].Trim();
                    }
                }
            }

            //精度调整
            foreach (DataRow row in table.Rows)
            {
                // real_qty is rounded to whole units and valid_price to 2 decimals. Math.Round on
                // decimals rounds halves to even, so 2.5 becomes 2, 3.5 becomes 4 and 12.345
                // becomes 12.34. A cell whose text does not parse as a decimal throws a
                // FormatException.
                if (table.Columns.Contains("real_qty")) row["real_qty"] = Math.Round(decimal.Parse(row["real_qty"].ToString()), 0);
                if (table.Columns.Contains("valid_price")) row["valid_price"] = Math.Round(decimal.Parse(row["valid_price"].ToString()), 2);
            }
            // After rounding, valid_price is renamed to price for the exported header.
            if (table.Columns.Contains("valid_price")) table.Columns["valid_price"].ColumnName = "price";

            return table;
        }
    }
}
