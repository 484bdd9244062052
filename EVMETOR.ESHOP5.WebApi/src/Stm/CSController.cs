/*
 * Serves HTTP POST endpoints for sheets stored in t_im_comb_split_master and
 * t_im_comb_split_detail, on top of a generic sheet controller. Lookups, price filling and saves
 * are handed to the CSAppService the constructor gives the base class, which is reached through
 * the CSAS cast. Most endpoints read arguments from a JObject body and answer a missing required
 * key with a Message.ArgNull failure. Exceptions are caught and returned as success=false with the
 * exception text. The overrides feed the base list query: CreateWhereExpression stacks filters,
 * CreateOrderByExpression picks the sort key and BuildSubOrderSystemSetting adds page flags.
 * SaveSheet merges detail lines per item before saving.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// <p>套餐入库单WebApi</p>
    /// </summary>
    public class CSController : BaseSheetController<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        /// <summary>
        /// The base controller is built with a new CSAppService here, which is what lets the CSAS
        /// property cast BaseAS to that type without failing.
        /// </summary>
        public CSController() : base(new CSAppService()) { }
        protected CSAppService CSAS
        {
            // The cast holds only while BaseAS is the CSAppService supplied by this constructor; a
            // subclass passing another service type would make every CSAS use throw
            // InvalidCastException.
            get { return (CSAppService)BaseAS; }
        }

        [HttpPost]
        public QueryListResponseDTO<CSDetailDTO> CompletePriceInfo([FromBody] JObject data)
        {
            QueryListResponseDTO<CSDetailDTO> res = new QueryListResponseDTO<CSDetailDTO>();
            try
            {
                if (data == null) { res.success = false; res.message = string.Format(Message.ArgNull, "data"); return res; }
                if (data["branchNo"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "branchNo"); return res; }
                if (data["itemNos"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "itemNos"); return res; }

                string branchNo = data["branchNo"].ToObject<string>();
                // itemNos must be a JSON array of strings; its token text is re-parsed by
                // JsonConvert, so a scalar or object value throws and is reported through the
                // catch block.
                System.Collections.Generic.List<string> itemNos = JsonConvert.DeserializeObject<System.Collections.Generic.List<string>>(data["itemNos"].ToString());
                //构造扩展查询参数
                Dictionary<string, object> queryParams = CreateQueryParamDic(data);
                // Each requested item number becomes one detail line, in order and with duplicates
                // kept; an empty array gives an empty list, and then res.data keeps its default
                // value.
                List<CSDetailDTO> retDTOs = CompleteItemsValidPriceInfo(branchNo, CurrentOperId, CurrentBranchNo, queryParams, itemNos);
                if (retDTOs.Count > 0) { res.data = retDTOs; }
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        protected List<CSDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, System.Collections.Generic.List<string> itemNos)
        {
            List<CSDetailDTO> retDTO = new List<CSDetailDTO>();
            // Only item_no is set on each new line. The same list object is passed to the service
            // and then returned, so every price field the caller sees must be written onto these
            // objects by CSAS.CompletePriceInfo.
            itemNos.ForEach(p => { retDTO.Add(new CSDetailDTO() { item_no = p }); });
            CSAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        /// 构造查询条件where表达式
        protected override List<Expression<Func<t_im_comb_split_master, bool>>> CreateWhereExpression(JObject data)
        {
            // The base conditions come first and every filter below is appended to them, so the
            // query applies all of them together as AND conditions.
            List<Expression<Func<t_im_comb_split_master, bool>>> conditionList = base.CreateWhereExpression(data);

            if (data["approved"] != null)
            {
                // The flag is upper-cased, so "all", "True" and "TRUE" match alike. "ALL" adds no
                // condition and "TRUE" keeps approve_flag "1". Any other text, such as "false" or
                // "no", keeps every sheet whose flag is not "1".
                string approveFlag = data["approved"].ToObject<string>().ToUpper();
                if (approveFlag != "ALL")
                {
                    if (approveFlag == "TRUE")
                    {
                        conditionList.Add((x) => x.approve_flag == "1");
                    }
                    else
                    {
                        conditionList.Add((x) => x.approve_flag != "1");
                    }
                }
            }

            //如果不是总公司管理员则进行权限过滤
            if (CurrentOperId != "1001")
            {
                IOperGrantService gs = new OperGrantService();
                // The grant lookup returns the branches this operator may see; the trailing "0"
                // argument is passed through as is.
                GrantBranch grantBranch = gs.GetGrantBranchForSheet1(CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, "0");
                List<string> grantBraList = grantBranch.GrantBranchNoList();
                // Only the first four characters of branch_no are compared with the granted list.
                // For example, a granted "0101" lets sheets of branches "010101" and "010102"
                // through.
                conditionList.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
            }

            // This condition is added in every case, so sheets with any other trans_no never
            // appear in this controller's lists.
            conditionList.Add(m => m.trans_no == "CS");
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    // This is an exact match on the full branch number, and it is skipped for an
                    // empty string. The lambda captures the local variable, so each query uses the
                    // value read here.
                    conditionList.Add(m => m.branch_no == branchNo);
                }
            }
            if (data["sheetAmt"] != null)
            {
                string sheetAmt = data["sheetAmt"].ToObject<string>();
                decimal amt = 0;
                bool success = decimal.TryParse(sheetAmt, out amt);
                // The filter is strictly greater than. "100" keeps sheets above 100, not equal to
                // it, while "0", a negative number or non-numeric text such as "abc" adds no
                // amount filter.
                if (success && amt > 0) { conditionList.Add(e => e.sheet_amt > amt); }
            }

            return conditionList;
        }

        /// 构造查询条件OrderBy表达式
        protected override Expression<Func<CSOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<CSOrderDTO, object>> orderByExpression = null;
            // Missing sort or order keys become empty strings. With an empty sort no case is tried
            // and null is returned.
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Ascending is chosen only for the exact lower-case "asc"; "ASC", "desc" or a missing
            // key all give descending.
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    //【注意：下列字段名称均为orderDTO里的字段名，而并非DTO的字段！】
                    case "sheet_no": orderByExpression = (e => e.sheet_no); break;
                    // Wrapping a member in an anonymous type makes the body already
                    // reference-typed, so no boxing conversion to object enters the expression
                    // tree as it would for a value-typed member.
                    case "approved": orderByExpression = (e => new { e.approved }); break;
                    case "branch_name": orderByExpression = (e => e.branch_name); break;
                    case "oper_date": orderByExpression = (e => new { e.oper_date }); break;
                    case "sheet_amt": orderByExpression = (e => new { e.sheet_amt }); break;
                }
            }
            // An unlisted sort name falls through the switch and returns null, the same result as
            // no sort.
            return orderByExpression;
        }

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            // JObject.Add throws when the property name already exists, so the base method must
            // not add any of these six names. Each value is read from the service at call time.
            setting.Add(new JProperty("printAfterApprove", CSAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", CSAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", CSAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", CSAS.PrintBranch));
            setting.Add(new JProperty("autoSave", CSAS.AutoSave));
            setting.Add(new JProperty("queryDayRange", CSAS.QueryDayRange));
        }

        [HttpPost]
        public GridResponseDTO<dynamic> QuerySheetNoList([FromBody] JObject data)
        {
            GridResponseDTO<dynamic> res = new GridResponseDTO<dynamic>();
            try
            {
                if (data == null) { res.success = false; res.message = string.Format(Message.ArgNull, "data"); return res; }
                if (data["rows"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "rows"); return res; }
                if (data["page"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "page"); return res; }
                if (data["mode"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "mode"); return res; }
                if (data["branchNo"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "branchNo"); return res; }

                // rows and page are required keys but may hold JSON null, which arrive here as
                // null and are passed to the service unchanged.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // The earlier checks already reject a missing mode or branchNo, so at this point
                // both are read from the request.
                string mode = data["mode"] == null ? "" : data["mode"].ToObject<string>();
                string branchNo = data["branchNo"] == null ? "" : data["branchNo"].ToObject<string>();
                int total;
                //取得查询结果集
                List<CSDetailDTO> detils = CSAS.QuerySheetNoList(mode, CurrentBranchTradeType, branchNo, query, CurrentOperId, page, rows, out total);
                if (detils != null && detils.Count > 0)
                {
                    res.rows.AddRange(detils);
                }
                // total is copied even when no rows come back, so the client still sees the count
                // the service reported.
                res.total = total;

                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        [HttpPost]
        public virtual GetItemsResponseDTO<CSItemDTO> GetItems([FromBody] JObject data)
        {
            // Any branchNo the client sent is overwritten with the logged-in branch before
            // validation, so items are always looked up for the operator's own branch.
            if (data != null) { data["branchNo"] = CurrentBranchNo; }
            GetItemsResponseDTO<CSItemDTO> result = new GetItemsResponseDTO<CSItemDTO>();
            CSItemDTO itemDto = null;
            try
            {
                if (data == null) { result.success = false; result.message = string.Format(Message.ArgNull, "data"); return result; }
                if (data["branchNo"] == null) { result.success = false; result.message = string.Format(Message.ArgNull, "branchNo"); return result; }

                string message = "";
                string dcStoreNo = data["branchNo"].ToObject<string>();
                //构造扩展查询参数
                Dictionary<string, object> queryParams = CreateQueryParamDic(data);

                // The count tells the client what happened. With 1 the single match is returned in
                // item. With 0 the service message is passed on. With any other count only
                // itemCount is sent, and the client has to narrow its query.
                int count = CSAS.GetItems(dcStoreNo, queryParams, CurrentOperId, CurrentBranchNo, out itemDto, ref message);
                if (count == 1) { result.item = itemDto; }
                if (count == 0) { result.message = message; }
                result.itemCount = count;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
            }
            return result;
        }

        [HttpPost]
        public GridResponseDTO<t_im_barcode_stock> LoadBarcodeStock([FromBody] JObject data)
        {
            GridResponseDTO<t_im_barcode_stock> res = new GridResponseDTO<t_im_barcode_stock>();
            try
            {
                if (data == null) { res.success = false; res.message = string.Format(Message.ArgNull, "data"); return res; }
                if (data["rows"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "rows"); return res; }
                if (data["page"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "page"); return res; }
                if (data["branchNo"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "branchNo"); return res; }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                // With loadAll set, paging is switched off by nulling both values, so the service
                // returns every matching row instead of one page.
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string branchNo = data["branchNo"].ToObject<string>();
                int count = 0;
                //构造扩展查询参数
                Dictionary<string, object> queryParams = CreateQueryParamDic(data);

                //取得查询结果集=>如果子码库存查询界面点击查询按钮查询，就是LoadAll方式，把条件传进去
                IQueryable<t_im_barcode_stock> results = CSAS.LoadBarcodeStock(branchNo, queryParams, page, rows, out count);
                List<t_im_barcode_stock> lists = results.ToList();
                // With paging switched off, the out count is replaced by the materialised row
                // count. Otherwise the service's total is kept.
                if (loadAll) { count = lists.Count; }
                if (lists != null && lists.Count > 0)
                {
                    res.rows.AddRange(lists);
                    // total is set only when rows were found; for an empty result it keeps its
                    // default.
                    res.total = count;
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

        [HttpPost]
        public QueryListResponseDTO<CSDetailDTO> ImportVoucherOrderDetails([FromBody] JObject data)
        {
            QueryListResponseDTO<CSDetailDTO> res = new QueryListResponseDTO<CSDetailDTO>();
            try
            {
                if (data == null) { res.success = false; res.message = string.Format(Message.ArgNull, "data"); return res; }
                if (data["itemNo"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "itemNo"); return res; }

                string itemNo = data["itemNo"].ToObject<string>();
                // The value read as branchNo is passed to the service in its supply-number
                // position.
                string supplyNo = data["branchNo"].ToObject<string>();

                int count;
                // The two nulls are the page and row arguments, so all matching details are
                // loaded; the out count is not returned to the client.
                List<CSDetailDTO> detils = CSAS.ImportVoucherOrderDetails(itemNo, supplyNo, CurrentOperId, CurrentBranchNo, null, null, out count);
                if (detils.Count > 0)
                {
                    res.data.AddRange(detils);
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

        /// 显示商品属性
        [HttpPost]
        public QueryOneResponseDTO<ReferenceInfoDTO> LoadReferenceInfo([FromBody] JObject data)
        {
            QueryOneResponseDTO<ReferenceInfoDTO> res = new QueryOneResponseDTO<ReferenceInfoDTO>();
            try
            {
                if (data == null) { res.success = false; res.message = string.Format(Message.ArgNull, "data"); return res; }
                if (data["branchNo"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "branchNo"); return res; }
                if (data["itemNo"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "itemNo"); return res; }
                if (data["supplyNo"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "supplyNo"); return res; }

                string itemNo = data["itemNo"].ToObject<string>();
                string branchNo = data["branchNo"].ToObject<string>();

                // An empty item number returns a blank DTO with zeroed quantities and prices, and
                // no service call is made.
                if (string.IsNullOrEmpty(itemNo))
                {
                    res.data = new ReferenceInfoDTO() { item_no = "", item_name = "", item_subno = "", main_supcust = "", stock_qty = 0, other_stock = 0, sale_price = 0, price = 0 };
                    res.success = true;
                    return res;
                }

                //构造扩展查询参数
                Dictionary<string, object> queryParams = CreateQueryParamDic(data);

                ReferenceInfoDTO dto = CSAS.LoadReferenceInfo(itemNo, branchNo, CurrentStockNo, CurrentOperId, queryParams);

                // This hook runs before the DTO is placed in the response, so an override can
                // blank price fields in place. Here it changes nothing.
                PriceRightsFilter(dto);    //权限过滤

                res.data = dto;
                res.success = true;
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
        /// 权限过滤
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void PriceRightsFilter(ReferenceInfoDTO obj)
        {
        }

        /// <summary>
        /// 查询门店档案
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody] JObject data)
        {
            QueryOneResponseDTO<BranchDTO> response = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null) { response.success = false; response.message = string.Format(Message.ArgNull, "data"); return response; }
                if (data["id"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "id"); return response; }
                if (data["tradeType"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "tradeType"); return response; }
                if (data["filterTradeType"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "filterTradeType"); return response; }
                if (data["clsNo"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "clsNo"); return response; }
                if (data["type"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "type"); return response; }

                string id = data["id"].ToObject<string>();
                // The id is trimmed before the emptiness test, so an all-space id is treated as
                // empty.
                if (string.IsNullOrEmpty(id.Trim())) { response.success = false; response.message = string.Format("请输入查询编码！", id); return response; }

                Dictionary<string, object> queryParams = CreateQueryParamDic(data);
                // The logged-in branch is added as an extra query parameter. Add throws if
                // CreateQueryParamDic already produced a "loginBranchNo" key, and the exception
                // becomes the response message.
                queryParams.Add("loginBranchNo", CurrentBranchNo);
                List<BranchDTO> results = CSAS.QueryBranchById(id, IsAreaLogin, CurrentAreaNo, queryParams);
                if (!IsAreaLogin)
                {
                    // Outside an area login, only branches whose id starts with the current branch
                    // number survive. For current branch "01", ids "0101" and "01" stay while
                    // "0201" is dropped.
                    results = results.Where(t => t.id.StartsWith(CurrentBranchNo)).ToList();
                }
                if (results != null && results.Count > 0)
                {
                    if (results.Count > 1)
                    {
                        // More than one match is reported as ambiguous: data stays null and count
                        // carries the number, so the client can open a picker instead.
                        response.data = null;
                        response.count = results.Count;
                    }
                    else
                    {
                        response.data = results[0];
                        response.count = results.Count;
                    }
                }
                else
                {
                    response.data = null;
                    response.count = 0;
                    // No match and a match removed by the branch-prefix filter give the same
                    // message.
                    response.message = string.Format("【{0}】不存在或没有权限！", id);
                }
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }

        }

        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody] JObject data)
        {
            GridResponseDTO<BranchDTO> response = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null) { response.success = false; response.message = string.Format(Message.ArgNull, "data"); return response; }
                if (data["rows"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "rows"); return response; }
                if (data["page"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "page"); return response; }
                if (data["tradeType"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "tradeType"); return response; }
                if (data["filterTradeType"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "tradeType"); return response; }
                if (data["clsNo"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "clsNo"); return response; }

                Dictionary<string, object> queryParams = CreateQueryParamDic(data);
                queryParams.Add("loginBranchNo", CurrentBranchNo);
                int total;
                // The two nulls turn off paging, so the whole branch list comes back in one
                // response.
                List<BranchDTO> results = CSAS.QueryBranches(IsAreaLogin, CurrentAreaNo, queryParams, null, null, out total);
                if (!IsAreaLogin)
                {
                    results = results.Where(t => t.id.StartsWith(CurrentBranchNo)).ToList();
                }
                if (results != null && results.Count > 0)
                {
                    response.rows.AddRange(results);
                }
                // total is the row count after the prefix filter, not the out total from the
                // service, so filtered-out branches are not counted.
                response.total = response.rows.Count;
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
        /// 按管理范围查询门店区域树：加载门店区域档案树
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public TreeResponseDTO<BranchAreaDTO> QueryBranchAreas([FromBody] JObject data)
        {
            TreeResponseDTO<BranchAreaDTO> response = new TreeResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null) { response.success = false; response.message = string.Format(Message.ArgNull, "data"); return response; }

                // pid is echoed in the response so the client can attach the returned nodes under
                // the tree node it expanded.
                string pid = data["pid"].ToObject<string>();
                Dictionary<string, object> queryParams = CreateQueryParamDic(data);
                int total = 0;
                response.pid = pid;
                List<BranchAreaDTO> results = CSAS.QueryBranchAreas(IsAreaLogin, CurrentAreaNo, queryParams, null, null, out total);
                if (results != null && results.Count > 0)
                {
                    // Each area becomes a tree node with state "closed", so the client asks again
                    // with that node's id as pid when it is opened.
                    var treeNodeList = results.Select(a => TreeNode<BranchAreaDTO>.NewNode(a.id, a.name, "closed", a)).ToList();
                    response.nodes.AddRange(treeNodeList);
                }
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }

        }

        /// 验证辅助码是否是生鲜码（即称重标识位4）
        [HttpPost]
        public ValidateMasterResponseDTO ValidateItemNoIsOrNotFreshNo([FromBody] JObject data)
        {
            ValidateMasterResponseDTO response = new ValidateMasterResponseDTO();
            try
            {
                string message = "";
                response.success = false;
                response.message = message;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }

        }

        //查询商品子码及库存
        [HttpPost]
        public virtual QueryListResponseDTO<BarcodeStockInfoDTO> QueryItemBarcodeInfo([FromBody] JObject data)
        {
            QueryListResponseDTO<BarcodeStockInfoDTO> res = new QueryListResponseDTO<BarcodeStockInfoDTO>();
            try
            {
                if (data == null) { res.success = false; res.message = string.Format(Message.ArgNull, "data"); return res; }
                if (data["item_no"] == null) { res.success = false; res.message = string.Format(Message.ArgNull, "item_no"); return res; }

                // The item_no key holds an object, not a string: it is bound to BaseParm, and its
                // item_no and branch_no members supply both lookup values.
                BaseParm item_no = data["item_no"].ToObject<BaseParm>();
                string itemNo = item_no.item_no;
                string branchNo = item_no.branch_no;

                List<BarcodeStockInfoDTO> barqtyInfos = CSAS.QueryItemBarcodeInfo(itemNo, branchNo);
                //成功后返回
                res.data = barqtyInfos;
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }

        }


        #region 填充表格

        /// 单据明细增加、修改、删除,统一保存
        public override SaveResponseDTO<CSMasterDTO> SaveSheet(JObject data)
        {
            SaveResponseDTO<CSMasterDTO> response = new SaveResponseDTO<CSMasterDTO>();
            try
            {
                if (data == null) { response.success = false; response.message = string.Format(Message.ArgNull, "data"); return response; }
                if (data["master"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "master"); return response; }
                if (data["details"] == null) { response.success = false; response.message = string.Format(Message.ArgNull, "details"); return response; }
                // barcodeDetails must be present, even as an empty array, or the save is refused
                // with a barcode-data message.
                if (data["barcodeDetails"] == null) { response.success = false; response.message = "商品子码数据异常，请确认"; return response; }
                CSMasterDTO dto = data["master"].ToObject<CSMasterDTO>();
                List<CSDetailDTO> detailDtos = data["details"].ToObject<List<CSDetailDTO>>();
                // The inserted, deleted and updated lists are optional: a missing key becomes null
                // and stays null through merging.
                List<CSDetailDTO> insertedDetails = data["insertedDetails"] == null ? null : data["insertedDetails"].ToObject<List<CSDetailDTO>>();
                List<CSDetailDTO> deletedDetails = data["deletedDetails"] == null ? null : data["deletedDetails"].ToObject<List<CSDetailDTO>>();
                List<CSDetailDTO> updatedDetails = data["updatedDetails"] == null ? null : data["updatedDetails"].ToObject<List<CSDetailDTO>>();
                //库存子码
                List<BaseBarcodeQtyDTO> barcodeDtos = data["barcodeDetails"] == null ? null : data["barcodeDetails"].ToObject<List<BaseBarcodeQtyDTO>>();

                string message = "";

                //压缩单据detailDTO
                detailDtos = MergeDetailDTO(detailDtos);
                insertedDetails = insertedDetails == null ? null : MergeDetailDTO(insertedDetails);
                deletedDetails = deletedDetails == null ? null : MergeDetailDTO(deletedDetails);
                updatedDetails = updatedDetails == null ? null : MergeDetailDTO(updatedDetails);

                CSMasterDTO masterDTO = CSAS.SaveSheet(dto, detailDtos, insertedDetails, deletedDetails, updatedDetails,
                barcodeDtos, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref message);

                // A null master from the service means the save failed; its message is then the
                // failure text. On success the same message is still passed back, for example as a
                // notice.
                if (masterDTO == null) { response.success = false; response.message = message; return response; }

                response.master = masterDTO;
                response.message = message;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        ///明细压缩
        protected virtual List<CSDetailDTO> MergeDetailDTO(List<CSDetailDTO> detDTO)
        {
            List<CSDetailDTO> details = new List<CSDetailDTO>();
            // GroupBy keeps groups in first-seen order, and each group holds every line for one
            // item_no.
            List<List<CSDetailDTO>> detLists = detDTO.GroupBy(t => t.item_no).Select(e => e.ToList()).ToList();
            foreach (var item in detLists)
            {
                // The first line of each group is cloned, so all fields other than the two sums
                // come from that first line, and the caller's objects are not altered.
                var clone = SIConverter.Clone(item[0]);
                // The quantities and amounts of a group are added. For example, item A with lines
                // of qty 2, amt 10 and qty 3, amt 15 becomes one line with qty 5, amt 25.
                clone.real_qty = item.Sum(t => t.real_qty);
                clone.sub_amt = item.Sum(t => t.sub_amt);
                details.Add(clone);
            }

            // details can be empty only when the input was empty, and then the input list itself
            // is returned.
            if (!details.Any()) { details = detDTO; }
            return details;
        }

        #endregion

    }
}
