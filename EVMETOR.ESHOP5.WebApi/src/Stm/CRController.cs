/*
 * Serves the HTTP endpoints for sheets stored in t_im_check_master and t_im_check_detail, limited
 * to rows whose trans_no is "CR". Listing, detail loading, item lookup, scanning, importing,
 * exporting and printing all run through the same CRAppService, reached through CRAS. Item and
 * detail rows are reshaped for three grid layouts chosen by the gridPattern request field.
 * DetailPattern keeps one row per barcode, HorizontalPattern nests sizes under an item and color,
 * and StandardPattern nests every barcode under an item. File import is a two-step exchange:
 * UploadFile stores the file and returns its columns, then ImportData reads that stored file using
 * a column mapping and saves the sheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// Passes the master, detail, list and entity types to the shared sheet controller. The base
    /// class supplies query-parameter parsing, paging, the generic QueryOrders and ReSortDetail,
    /// and the _sheetAS service used by the formatting helpers below.
    /// </summary>
    public class CRController : BaseSheetController<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// The base constructor stores this CRAppService as BaseAS, and CRAS later casts it back.
        /// Both properties therefore refer to the same service instance for the life of the
        /// controller.
        /// </summary>
        public CRController() : base(new CRAppService())
        {
        }

        /// <summary>
        /// Typed view of BaseAS. The cast cannot fail here, because the only constructor hands the
        /// base a CRAppService.
        /// </summary>
        protected CRAppService CRAS
        {
            get
            {
                return (CRAppService)this.BaseAS;
            }
        }

        /// <summary>
        /// Builds one empty detail row per requested item number, then lets the service fill price
        /// and stock fields into those same objects. The returned list keeps the order and length
        /// of itemNos, so duplicate item numbers give duplicate rows.
        /// </summary>
        protected List<CRDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<CRDetailDTO> retDTO = new List<CRDetailDTO>();
            // Only item_no is set here. Every other field comes from CompletePriceInfo, which
            // changes the list in place rather than returning a new one.
            itemNos.ForEach(p => retDTO.Add(new CRDetailDTO { item_no = p }));
            CRAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        /// <summary>
        /// Extends the base filters with CR-specific conditions. The list is combined by the
        /// caller, so every expression added here narrows the result further.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_check_master, bool>>> CreateWhereExpression(JObject data)
        {
            List<System.Linq.Expressions.Expression<Func<t_im_check_master, bool>>> retList = base.CreateWhereExpression(data);
            // The approved filter takes "ALL", "TRUE" or anything else, compared without regard to
            // case. For example, "false" and "no" both select rows whose approve_flag is not "1".
            if (data["approved"] != null)
            {
                var approved = data["approved"].ToObject<string>().ToUpper();
                if (approved != "ALL")
                {
                    if (approved == "TRUE")
                    {
                        retList.Add(m => m.approve_flag == "1");
                    }
                    else
                    {
                        retList.Add(m => m.approve_flag != "1");
                    }
                }
            }
            // grantBranch is a string that holds a JSON array of branch prefixes. QueryOrders
            // fills it for most operators, and "ALL" switches the check off.
            if (data["grantBranch"] != null)
            {
                var grantBranch = data["grantBranch"].ToObject<string>();
                if (grantBranch != "ALL")
                {
                    List<string> grantBranchList = JsonConvert.DeserializeObject<List<string>>(grantBranch);
                    // Only the first four characters of branch_no are compared. With the list
                    // ["0101"], branches "010105" and "0101" both match. A branch_no shorter than
                    // four characters cannot take part in this comparison.
                    retList.Add(m => grantBranchList.Contains(m.branch_no.Substring(0, 4)));
                }
            }
            // This condition is always added, whatever the request holds, so this controller never
            // lists master rows of any other transaction type.
            retList.Add(m => m.trans_no == "CR");
            if (data["branchNo"] != null)
            {
                var branchNo = data["branchNo"].ToObject<string>();
                // An empty branchNo means no branch filter is applied, not a filter for an empty
                // branch.
                if (!string.IsNullOrEmpty(branchNo))
                    retList.Add(m => m.branch_no == branchNo);
            }
            if (data["checkNo"] != null)
            {
                var checkNo = data["checkNo"].ToObject<string>();
                // Matches sheet numbers that contain the trimmed text anywhere, so "0012" finds
                // "CR20240012" as well as "CR00120001".
                if (!string.IsNullOrEmpty(checkNo.Trim()))
                    retList.Add(m => m.check_no.Contains(checkNo.Trim()));
            }
            return retList;
        }

        /// <summary>
        /// Maps the client's sort column name to a key selector. An unknown or empty name returns
        /// null, which leaves ordering to the caller.
        /// </summary>
        protected override Expression<Func<CROrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<CROrderDTO, object>> expression = null;
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact text "asc" gives ascending order. A missing order field, or "ASC" in
            // capitals, sorts descending.
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        expression = e => e.sheet_no;
                        break;
                    case "approved":
                        // String columns are returned as they are. The value-typed columns
                        // approved, oper_date and sheet_amt are each wrapped in a one-member
                        // anonymous object rather than returned as object.
                        expression = e => new { approved = e.approved };
                        break;
                    case "branch_name":
                        expression = e => e.branch_name;
                        break;
                    case "oper_date":
                        expression = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        expression = e => new { sheet_amt = e.sheet_amt };
                        break;
                }
            }
            return expression;
        }

        /// <summary>
        /// Adds the CR-specific switches to the settings object sent to the client. JObject.Add
        /// throws if a property name already exists, so none of these keys may also be added by the
        /// base method.
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("invalidSaveWhenLargeNum", this.CRAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("queryDayRange", this.CRAS.QueryDayRange));
            setting.Add(new JProperty("repeatItemAllowed", this.CRAS.CRRepeatItemAllowed));
            setting.Add(new JProperty("barcodeDefaultZero", this.CRAS.CRBracodeDefaultZero));
            setting.Add(new JProperty("showStandrad", true));
            // Whether negative real quantities may be entered depends on the system function flag
            // "cr_sheet_realqty".
            setting.Add(new JProperty("openInputMinus", this.CRAS.IsShowSysSetFunc("cr_sheet_realqty")));
        }

        /// <summary>
        /// Injects the operator's permitted branches before delegating to the base list query, so
        /// CreateWhereExpression receives them as grantBranch. For operator id "1001" nothing is
        /// injected and no branch restriction applies.
        /// </summary>
        [HttpPost]
        public override GridResponseDTO<CROrderDTO> QueryOrders([FromBody]JObject data)
        {
            if (this.CurrentOperId != "1001")
            {
                IOperGrantService operGrantService = new OperGrantService();
                // The trailing "0" argument and the current branch, trade type and area settings
                // decide which branches the operator may see on sheets.
                GrantBranch curGrantBranch = operGrantService.GetGrantBranchForSheet1(this.CurrentOperId, this.CurrentBranchNo,
                    this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, "0");
                List<string> grandBranchList = curGrantBranch.GrantBranchNoList();
                string grantBranch = JsonConvert.SerializeObject(grandBranchList);
                // The list is stored as a JSON string, not a JSON array, because
                // CreateWhereExpression deserializes it from string text. JObject.Add throws if
                // the request already carries a grantBranch property.
                data.Add("grantBranch", grantBranch);
            }
            return base.QueryOrders(data);
        }

        //查询商品的吊牌价、零售价、实时库存
        [HttpPost]
        public QueryListResponseDTO<CRDetailDTO> CompletePriceInfo([FromBody]JObject data)
        {
            // Looks up tag price, retail price and live stock for a set of item numbers. branchNo
            // and itemNos are required, and itemNos must be a JSON array of strings.
            QueryListResponseDTO<CRDetailDTO> response = new QueryListResponseDTO<CRDetailDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["branchNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branchNo");
                    return response;
                }
                if (data["itemNos"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "itemNos");
                    return response;
                }
                var branchNo = data["branchNo"].ToObject<string>();
                // Goes through the token's JSON text, so the value must be an array. A bare string
                // fails to deserialize and is reported through the catch block.
                List<string> itemNos = JsonConvert.DeserializeObject<List<string>>(data["itemNos"].ToString());
                Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
                List<CRDetailDTO> detDTOs = this.CompleteItemsValidPriceInfo(branchNo, this.CurrentOperId, CurrentBranchNo, queryDic, itemNos);
                // When nothing comes back, data is left at the response's default value rather
                // than set to an empty list.
                if (detDTOs.Count > 0)
                {
                    response.data = detDTOs;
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

        /// <summary>
        /// 按网格格式加载货品列表
        /// </summary>
        [HttpPost]
        public virtual GridResponseDTO<CRItemDTO> LoadSelectItems([FromBody]JObject data)
        {
            // Returns selectable goods for a picker grid, shaped for the requested layout. Every
            // listed field must be present, although loadAll is optional.
            GridResponseDTO<CRItemDTO> response = new GridResponseDTO<CRItemDTO>();
            try
            {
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
                if (data["id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "id");
                    return response;
                }
                if (data["type"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "type");
                    return response;
                }
                if (data["branchNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branchNo");
                    return response;
                }
                if (data["gridPattern"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "gridPattern");
                    return response;
                }
                // With loadAll set, page and rows become null before the service call, which asks
                // the service to load every matching row.
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string id = data["id"].ToObject<string>();
                string type = data["type"].ToObject<string>();
                string branchNo = data["branchNo"].ToObject<string>();
                string gridPattern = data["gridPattern"].ToObject<string>();
                GridPattern gridPatternVal;
                // Rejecting an unparsable gridPattern here means the later conversion never
                // reaches its throw. Enum.TryParse also accepts numeric text, so an undefined
                // number passes this check.
                if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
                {
                    response.success = false;
                    response.message = string.Format("gridPattern类型无效！");
                    return response;
                }
                Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
                int totalRow;
                // The service pages over raw barcode-level rows. Those rows are then grouped for
                // the layout, so a page of 20 rows can turn into fewer grid rows under the
                // horizontal or standard layout.
                List<CRItemDTO> items = this.CovertSelectItemsForGridPattern(
                    CRAS.LoadSelectItems(type, id, branchNo, queryDic, CurrentOperId, CurrentBranchNo, page, rows, out totalRow, gridPattern),
                    gridPattern);
                // When everything is loaded, the service's total is replaced with the count after
                // grouping, so the total matches what the grid actually shows.
                if (loadAll)
                {
                    totalRow = items.Count;
                }
                // total is set only when rows exist. An empty result keeps the response's default
                // total.
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                    response.total = totalRow;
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

        /// <summary>
        /// Dispatches on the parsed layout. An undefined numeric value, such as "7", parses but
        /// matches no case and yields null.
        /// </summary>
        protected virtual List<CRItemDTO> CovertSelectItemsForGridPattern(List<CRItemDTO> itemList, string gridPattern)
        {
            GridPattern gridPatternVal;
            if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
            {
                throw new ArgumentException("gridPattern类型无效！");
            }
            switch (gridPatternVal)
            {
                case GridPattern.DetailPattern:
                    return SelectItemsToDetailPattern(itemList);
                case GridPattern.HorizontalPattern:
                    return SelectItemsToHorizontalPattern(itemList);
                case GridPattern.StandardPattern:
                    return SelectItemsToStandardPattern(itemList);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 货品选择以detail明细网格返回
        /// </summary>
        /// <param name="itemList"></param>
        /// <returns></returns>
        protected virtual List<CRItemDTO> SelectItemsToDetailPattern(List<CRItemDTO> itemList)
        {
            // The detail layout keeps one row per barcode, sorted by item number, then color, then
            // size.
            return itemList.OrderBy(t => t.item_no).ThenBy(t => t.color_id).ThenBy(t => t.size_id).ToList();
        }

        /// <summary>
        /// 货品选择以horizontal横向网格返回
        /// </summary>
        /// <param name="itemList"></param>
        /// <returns></returns>
        protected virtual List<CRItemDTO> SelectItemsToHorizontalPattern(List<CRItemDTO> itemList)
        {
            // Builds one row per item number. Each row holds a color_group, and each color holds a
            // size_group with quantities set to zero for the user to fill in.
            List<CRItemDTO> retList = new List<CRItemDTO>();
            // GroupBy keeps the order in which item numbers first appear, so output rows follow
            // the service's ordering.
            List<List<CRItemDTO>> itemListList = itemList.GroupBy(t => t.item_no).Select(g => g.ToList<CRItemDTO>()).ToList();
            foreach (List<CRItemDTO> tempItemList in itemListList)
            {
                List<ColorDTO> colorGroup = new List<ColorDTO>();
                // For an item with 2 colors and 3 sizes, the 6 input rows become 2 ColorDTO
                // entries, each with 3 sizes.
                List<List<CRItemDTO>> tempColorItemListList = tempItemList.GroupBy(t => t.color_id).Select(g => g.ToList<CRItemDTO>()).ToList();
                foreach (List<CRItemDTO> tempItemList2 in tempColorItemListList)
                {
                    ColorDTO color = new ColorDTO
                    {
                        color_id = tempItemList2[0].color_id,
                        color_name = tempItemList2[0].color_name,
                    };
                    // A missing sort_no is stored as 0, so such sizes sort alongside any size
                    // numbered 0.
                    tempItemList2.ForEach(t =>
                    {
                        color.size_group.Add(new SizeDTO
                        {
                            item_barcode = t.item_barcode,
                            size_id = t.size_id,
                            size_name = t.size_name,
                            qty = 0,
                            init_qty = 0,
                            sort_no = t.sort_no ?? 0
                        });
                    });
                    colorGroup.Add(color);
                }
                // The item row is a copy of its first variant. The per-variant fields are then
                // blanked so that only item-level data remains at the top level.
                CRItemDTO item = SIConverter.Clone<CRItemDTO>(tempItemList[0]);
                item.color_group = colorGroup;
                item.color_id = string.Empty;
                item.color_name = string.Empty;
                item.size_id = string.Empty;
                item.size_name = string.Empty;
                item.item_barcode = string.Empty;
                retList.Add(item);
            }
            return retList;
        }

        /// <summary>
        /// 货品选择以standard标准网格返回
        /// </summary>
        /// <param name="itemList"></param>
        /// <returns></returns>
        protected virtual List<CRItemDTO> SelectItemsToStandardPattern(List<CRItemDTO> itemList)
        {
            // Like the horizontal layout but flat: every barcode of the item goes into one
            // barcode_group, each carrying its own color and size with quantities set to zero.
            List<CRItemDTO> retList = new List<CRItemDTO>();
            var itemListList = itemList.GroupBy(t => t.item_no).Select(g => g.ToList<CRItemDTO>()).ToList();
            foreach (List<CRItemDTO> tempItemList in itemListList)
            {
                List<BarcodeDTO> barcodeInfoList = new List<BarcodeDTO>();
                for (int i = 0; i < tempItemList.Count; i++)
                {
                    CRItemDTO t = tempItemList[i];
                    barcodeInfoList.Add(
                        new BarcodeDTO
                        {
                            color_id = t.color_id,
                            color_name = t.color_name,
                            size_id = t.size_id,
                            size_name = t.size_name,
                            qty = 0,
                            init_qty = 0,
                            item_barcode = t.item_barcode,
                            sort_no = t.sort_no ?? 0
                        }
                    );
                }
                // Copying the first row means every item-level field, such as the name or price,
                // comes from whichever variant the service listed first.
                CRItemDTO item = SIConverter.Clone<CRItemDTO>(tempItemList[0]);
                item.barcode_group = barcodeInfoList;
                item.color_id = string.Empty;
                item.color_name = string.Empty;
                item.size_id = string.Empty;
                item.size_name = string.Empty;
                item.item_barcode = string.Empty;
                retList.Add(item);
            }
            return retList;
        }

        //校验业务单是否可以录入明细
        [HttpPost]
        public ValidateMasterResponseDTO ValidateBeforeBatchInputDetails([FromBody]JObject data)
        {
            // Asks the service whether the sheet described by the query parameters can accept
            // batch-entered details. Only a false result produces a failure, and the service's
            // message is passed on.
            ValidateMasterResponseDTO response = new ValidateMasterResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                var errMsg = "";
                Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
                // errMsg is filled by the service through ref, and a successful check leaves the
                // response's default message untouched.
                if (!CRAS.ValidateBeforeBatchInputDetails(queryDic, this.CurrentOperId, CurrentBranchNo, ref errMsg))
                {
                    response.success = false;
                    response.message = errMsg;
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

        //校验是否存在和是否为称重货品
        [HttpPost]
        public ValidateMasterResponseDTO ValidateItemNoIsOrNotFreshNo([FromBody]JObject data)
        {
            // Checks that an item exists and whether it is a weighed item. The service message is
            // returned in both outcomes, so a success can still carry text for the client.
            ValidateMasterResponseDTO response = new ValidateMasterResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                var errMsg = "";
                Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
                // The boolean outcome becomes success, so the client reads the weighed or
                // not-weighed answer from the message and the flag together.
                if (CRAS.ValidateItemNoIsOrNotFreshNo(queryDic, ref errMsg))
                {
                    response.success = true;
                    response.message = errMsg;
                }
                else
                {
                    response.success = false;
                    response.message = errMsg;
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

        //扫描条码新增商品明细
        [HttpPost]
        public QueryOneResponseDTO<CRDetailDTO> ScanInsert([FromBody]JObject data)
        {
            // Turns one scanned barcode into a detail row shaped for the grid layout. qty,
            // branchNo, gridPattern and itemBarcode are all required.
            QueryOneResponseDTO<CRDetailDTO> response = new QueryOneResponseDTO<CRDetailDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["qty"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "qty");
                    return response;
                }
                if (data["branchNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branchNo");
                    return response;
                }
                if (data["gridPattern"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "gridPattern");
                    return response;
                }
                // The system value Split_Count defaults to "0", which leaves barcodes untouched.
                // int.Parse throws on non-numeric text, and the catch block reports that as a
                // failed response.
                var SplitCount = this.CRAS.GetSystemValByVarId("Split_Count", "0");
                int spCount = int.Parse(SplitCount);
                if (data["itemBarcode"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "itemBarcode");
                    return response;
                }
                // A positive Split_Count cuts that many characters from the end of the trimmed
                // barcode. With 2, "6901234567AB" becomes "6901234567".
                if (spCount > 0)
                {
                    string str = data["itemBarcode"].ToString().Trim();
                    int len = str.Length;
                    // The barcode must stay longer than the cut. With Split_Count 3, a 3-character
                    // code is rejected rather than reduced to nothing.
                    if (len <= spCount)
                    {
                        response.success = false;
                        response.message = "子码长度必须大于截取位数。";
                        return response;
                    }
                    // The shortened code is written back into the request, so CreateQueryParamDic
                    // below also sees the reduced barcode.
                    data["itemBarcode"] = str.Substring(0, len - spCount);
                }
                // This reads the possibly shortened value, trimmed again in case the cut did not
                // apply.
                string itemBarcode = data["itemBarcode"].ToObject<string>().Trim();
                decimal? qty = data["qty"].ToObject<decimal?>();
                var branchNo = data["branchNo"].ToObject<string>();
                string gridPattern = data["gridPattern"].ToObject<string>();
                GridPattern gridPatternVal;
                if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
                {
                    response.success = false;
                    response.message = string.Format("gridPattern类型无效！");
                    return response;
                }
                var msg = "";
                Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
                CRDetailDTO detDTO;
                // The service returns 1 when it found a row and 0 when it failed with a message.
                // Any other result leaves the response as a success with no data.
                int result = CRAS.GetScanDetail(branchNo,
                                                itemBarcode,
                                                qty,
                                                queryDic,
                                                this.CurrentOperId,
                                                CurrentBranchNo,
                                                out detDTO,
                                                ref msg);
                if (result == 1)
                {
                    response.data = this.ConvertScanItemForGridPattern(detDTO, gridPattern);
                }
                // A failed scan returns the service message, and detDTO is ignored.
                if (result == 0)
                {
                    response.success = false;
                    response.message = msg;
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

        /// <summary>
        /// Same dispatch as for the picker items, applied to a single scanned row. An undefined
        /// numeric layout yields null.
        /// </summary>
        protected virtual CRDetailDTO ConvertScanItemForGridPattern(CRDetailDTO item, string gridPattern)
        {
            GridPattern gridPatternVal;
            if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
            {
                throw new ArgumentException("gridPattern类型无效！");
            }
            switch (gridPatternVal)
            {
                case GridPattern.DetailPattern:
                    return ScanItemToDetailPattern(item);
                case GridPattern.HorizontalPattern:
                    return ScanItemToHorizontalPattern(item);
                case GridPattern.StandardPattern:
                    return ScanItemToStandardPattern(item);
                // With a null data field the client receives a success without a row.
                default:
                    return null;
            }
        }

        /// <summary>
        /// 扫描条码新增商品明细以Detail明细网格返回
        /// </summary>
        protected virtual CRDetailDTO ScanItemToDetailPattern(CRDetailDTO item)
        {
            // The detail layout already matches the service row, so the row is returned as it is.
            return item;
        }

        /// <summary>
        /// 扫描条码新增商品明细以Horizontal横向网格返回
        /// </summary>
        protected virtual CRDetailDTO ScanItemToHorizontalPattern(CRDetailDTO item)
        {
            // Loads every barcode of the scanned item, so the grid row can show all sizes of the
            // scanned color and not only the scanned one.
            List<BarcodeDTO> bcInfoDTOs = this.CRAS.QueryItemBarcodes(item.item_no);
            // Keeps only barcodes of the scanned color. For a red size-M scan, the red S, M and L
            // barcodes remain.
            List<BarcodeDTO> tempBcInfos = bcInfoDTOs.Where(t => t.color_id == item.color_id).ToList();
            List<SizeDTO> sizeDTOs = tempBcInfos.Select(t => t.ToSizeDTO()).ToList();
            // Only the scanned size receives the scanned quantity. The others keep whatever
            // quantity ToSizeDTO gave them.
            SizeDTO size = sizeDTOs.FirstOrDefault(t => t.item_barcode == item.item_barcode);
            if (size != null)
            {
                size.qty = item.real_qty;
            }
            // The incoming object itself is changed and returned, not a copy, so the caller's
            // detDTO reference sees these changes.
            CRDetailDTO detDTO = item;
            detDTO.size_group = sizeDTOs;
            detDTO.size_id = string.Empty;
            detDTO.size_name = string.Empty;
            detDTO.item_barcode = string.Empty;
            return detDTO;
        }

        /// <summary>
        /// 扫描条码新增商品明细以Standard标准网格返回
        /// </summary>
        protected virtual CRDetailDTO ScanItemToStandardPattern(CRDetailDTO item)
        {
            // Loads the item's full barcode list, and the scanned barcode's entry receives the
            // scanned real quantity.
            List<BarcodeDTO> bcInfoDTOs = this.CRAS.QueryItemBarcodes(item.item_no);
            BarcodeDTO bc = bcInfoDTOs.FirstOrDefault(t => t.item_barcode == item.item_barcode);
            if (bc != null)
            {
                bc.qty = item.real_qty;
            }
            CRDetailDTO detDTO = item;
            // The whole service list becomes barcode_group, so barcodes of every color and size
            // appear under one row.
            detDTO.barcode_group = bcInfoDTOs;
            detDTO.item_barcode = string.Empty;
            detDTO.size_id = string.Empty;
            detDTO.size_name = string.Empty;
            detDTO.color_id = string.Empty;
            detDTO.color_name = string.Empty;
            return detDTO;
        }

        //输入单号或扫描条码得到商品信息
        [HttpPost]
        public virtual GetItemsResponseDTO<CRItemDTO> GetItems([FromBody]JObject data)
        {
            // Resolves typed input, such as an item number or a barcode, into items. A
            // layout-shaped item is returned only when the match reduces to a single grid row.
            GetItemsResponseDTO<CRItemDTO> response = new GetItemsResponseDTO<CRItemDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["branchNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branchNo");
                    return response;
                }
                if (data["gridPattern"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "gridPattern");
                    return response;
                }
                var msg = "";
                var branchNo = data["branchNo"].ToObject<string>();
                string gridPattern = data["gridPattern"].ToObject<string>();
                GridPattern gridPatternVal;
                if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
                {
                    response.success = false;
                    response.message = string.Format("gridPattern类型无效！");
                    return response;
                }
                Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
                List<CRItemDTO> itemDTOList;
                // itemCount is the service's raw match count, and itemDTOList may hold several
                // barcode rows of the same item.
                int itemCount = this.CRAS.GetItems(branchNo, queryDic, this.CurrentOperId, CurrentBranchNo, out itemDTOList, ref msg);
                // Counts matches in layout terms. One item with 1 color and 3 sizes counts 3 in
                // detail layout but 1 in horizontal and standard, so only the latter two return it
                // directly.
                int distCount = this.DistCountEnterItem(itemDTOList, gridPattern);
                // With more than one distinct row, item stays unset and the client only receives
                // the count, which it can use to open a picker.
                if (distCount == 1)
                {
                    response.item = this.ConvertEnterItemForGridPattern(itemDTOList, gridPattern);
                    response.itemCount = distCount;
                }
                else
                {
                    response.itemCount = itemCount;
                }
                // The service message is passed on only when nothing matched at all.
                if (itemCount == 0)
                {
                    response.message = msg;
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

        /// <summary>
        /// Counts rows that would form separate grid lines in the chosen layout. Empty or null
        /// input gives 0 before the layout is even parsed.
        /// </summary>
        protected virtual int DistCountEnterItem(List<CRItemDTO> items, string gridPattern)
        {
            // Returning early keeps the layout check out of the no-match case, so GetItems reports
            // 0 even when gridPattern is unparsable.
            if (items == null || items.Count == 0)
            {
                return 0;
            }
            GridPattern gridPatternVal;
            if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
            {
                throw new ArgumentException("gridPattern类型无效！");
            }
            switch (gridPatternVal)
            {
                case GridPattern.DetailPattern:
                    // Distinct uses the layout comparer: detail separates by barcode, horizontal
                    // by color, and standard only by item number.
                    return items.Distinct(new DetaDistTItemDTO()).Count();
                case GridPattern.HorizontalPattern:
                    return items.Distinct(new HoriDistTItemDTO()).Count();
                case GridPattern.StandardPattern:
                    return items.Distinct(new StanDistTItemDTO()).Count();
                default:
                    return items.Count;
            }
        }

        /// <summary>
        /// Treats two items as equal when item number and color match, which is the key of one
        /// horizontal grid row.
        /// </summary>
        public class HoriDistTItemDTO : IEqualityComparer<CRItemDTO>
        {
            public bool Equals(CRItemDTO x, CRItemDTO y)
            {
                return x.item_no == y.item_no && x.color_id == y.color_id;
            }

            public int GetHashCode(CRItemDTO obj)
            {
                // The hash comes from the object's ToString text. Distinct calls Equals only for
                // items whose hashes match.
                return obj.ToString().GetHashCode();
            }
        }

        /// <summary>
        /// Treats two items as equal when item number and barcode match, which is the key of one
        /// detail grid row.
        /// </summary>
        public class DetaDistTItemDTO : IEqualityComparer<CRItemDTO>
        {
            public bool Equals(CRItemDTO x, CRItemDTO y)
            {
                return x.item_no == y.item_no && x.item_barcode == y.item_barcode;
            }

            public int GetHashCode(CRItemDTO obj)
            {
                return obj.ToString().GetHashCode();
            }
        }

        /// <summary>
        /// Treats two items as equal when only the item number matches, which is the key of one
        /// standard grid row.
        /// </summary>
        public class StanDistTItemDTO : IEqualityComparer<CRItemDTO>
        {
            public bool Equals(CRItemDTO x, CRItemDTO y)
            {
                return x.item_no == y.item_no;
            }

            public int GetHashCode(CRItemDTO obj)
            {
                return obj.ToString().GetHashCode();
            }
        }

        /// <summary>
        /// Builds the single layout row that GetItems returns when DistCountEnterItem reports
        /// exactly one. An undefined numeric layout yields null.
        /// </summary>
        protected virtual CRItemDTO ConvertEnterItemForGridPattern(List<CRItemDTO> items, string gridPattern)
        {
            GridPattern gridPatternVal;
            if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
            {
                throw new ArgumentException("gridPattern类型无效！");
            }
            switch (gridPatternVal)
            {
                case GridPattern.DetailPattern:
                    return EnterItemToDetailPattern(items);
                case GridPattern.HorizontalPattern:
                    return EnterItemToHorizontalPattern(items);
                case GridPattern.StandardPattern:
                    return EnterItemToStandardPattern(items);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 货品录入界面以明细Detail明细网格返回
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual CRItemDTO EnterItemToDetailPattern(List<CRItemDTO> items)
        {
            // In the detail layout one distinct row means one barcode, so the first entry is the
            // answer.
            return items[0];
        }

        /// <summary>
        /// 货品录入界面以标准Horizontal横向网格返回
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual CRItemDTO EnterItemToHorizontalPattern(List<CRItemDTO> items)
        {
            // The copy keeps item and color data from the first entry. Sizes are collected from
            // every entry, one SizeDTO each, with quantities set to zero.
            CRItemDTO item = SIConverter.Clone<CRItemDTO>(items[0]);
            List<SizeDTO> sizeGroup = new List<SizeDTO>();
            // sort_no is not carried over here, unlike the picker conversion, so every size keeps
            // SizeDTO's default sort number.
            items.ForEach(t => sizeGroup.Add(new SizeDTO { size_id = t.size_id, size_name = t.size_name, init_qty = 0, qty = 0, item_barcode = t.item_barcode }));
            item.size_group = sizeGroup;
            item.size_id = string.Empty;
            item.size_name = string.Empty;
            item.item_barcode = string.Empty;
            return item;
        }

        /// <summary>
        /// 货品录入界面以标准Standard标准网格返回
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual CRItemDTO EnterItemToStandardPattern(List<CRItemDTO> items)
        {
            // Every matched barcode goes into barcode_group, and the per-variant top-level fields
            // are blanked.
            CRItemDTO item = SIConverter.Clone<CRItemDTO>(items[0]);
            List<BarcodeDTO> bcGroup = new List<BarcodeDTO>();
            items.ForEach(t => bcGroup.Add(new BarcodeDTO
            {
                color_id = t.color_id,
                color_name = t.color_name,
                init_qty = 0,
                qty = 0,
                item_barcode = t.item_barcode,
                size_id = t.size_id,
                size_name = t.size_name
            }));
            item.barcode_group = bcGroup;
            item.item_barcode = string.Empty;
            item.size_id = string.Empty;
            item.size_name = string.Empty;
            item.color_id = string.Empty;
            item.color_name = string.Empty;
            return item;
        }

        /// <summary>
        /// Pulls the detail rows of an existing voucher into this sheet, fills prices and sale
        /// totals, and shapes them for the grid. voucherNo, operRange and clsBrand are checked, and
        /// check_no and gridPattern are read as given.
        /// </summary>
        public QueryListResponseDTO<CRDetailDTO> ImportVoucherOrderDetails(JObject data)
        {
            QueryListResponseDTO<CRDetailDTO> response = new QueryListResponseDTO<CRDetailDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["voucherNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "voucherNo");
                    return response;
                }
                if (data["operRange"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "operRange");
                    return response;
                }
                if (data["clsBrand"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "clsBrand");
                    return response;
                }
                string gridPattern = data["gridPattern"].ToObject<string>();
                GridPattern gridPatternVal;
                if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
                {
                    response.success = false;
                    response.message = string.Format("gridPattern类型无效！");
                    return response;
                }
                Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
                string voucherNo = data["voucherNo"].ToObject<string>();
                string operRange = data["operRange"].ToObject<string>();
                string clsBrand = data["clsBrand"].ToObject<string>();
                string check_no = data["check_no"].ToObject<string>();
                int totalRow;
                // The two null arguments ask for no paging, and totalRow is not used afterward.
                List<CRDetailDTO> details = this.CRAS.ImportVoucherOrderDetails(check_no, voucherNo, operRange, clsBrand, null, null, out totalRow);
                // Prices and stock are taken for the operator's current stock location, not for a
                // branch from the request.
                this.CRAS.CompletePriceInfo(details, CurrentStockNo, queryDic, this.CurrentOperId, CurrentBranchNo);
                // Sale totals are computed before the layout conversion, because the conversion
                // clones the first row of each group, and those copies carry the computed values.
                this.CRAS.CalcSaleTotal(details);
                // The horizontal conversion drops groups whose total real quantity is not above
                // zero, so imported lines with zero quantity may disappear here.
                details = this.CovertDetailDTOsForGridPattern(details, gridPattern, false);
                if (details.Count > 0)
                {
                    response.data.AddRange(details);
                    // Only a systype of "MP" adds the barcode quantity list, and it passes the
                    // voucher number as the service's isVoucher argument.
                    if (data["systype"] != null && data["systype"].ToString().Trim() == "MP")
                    {
                        List<object> barList = GetDetailOfBarodesQty(details, voucherNo);
                        if (barList != null && barList.Count > 0)
                        {
                            response.otherInfo = barList;
                        }
                    }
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

        /// <summary>
        /// 加载单据下拉单号列表（模糊查询）
        /// </summary>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            // Paged lookup of sheet numbers for a dropdown, filtered by branch and partial text.
            // The sort defaults to sheet_no and the order to descending.
            GridResponseDTO<object> response = new GridResponseDTO<object>();
            try
            {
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
                if (data["branch_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branch_no");
                    return response;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                // The order is ascending only when the field is exactly "asc". A missing order
                // falls back to "desc".
                string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "sheet_no";
                string order = data["order"] != null ? data["order"].ToObject<string>() : "desc";
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Hyphens are removed from the search text, so "CR-0012" searches as "CR0012".
                query = query.Replace("-", "");
                int totalRow;
                string branchNo = data["branch_no"].ToObject<string>();

                bool isAsc = order == "asc";
                List<object> sheetNoList = CRAS.QuerySheetNoList(branchNo, query, sort, isAsc, page, rows, out totalRow);
                if (sheetNoList != null && sheetNoList.Count > 0)
                {
                    response.rows.AddRange(sheetNoList);
                }
                // The total is set even when the list is empty, so an empty result reports the
                // service's count.
                response.total = totalRow;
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
        /// Returns the branches an operator may use. An area login asks the grant service, and any
        /// other login gets only its own branch.
        /// </summary>
        private List<string> GrantBranches(string operId, string branchNo, bool isArea, string areaNo)
        {
            List<string> branches = new List<string>();
            // Without an area login, no service call is made, and operId and areaNo have no
            // effect.
            if (isArea)
            {
                IOperGrantService operGrantService = new OperGrantService();
                GrantBranch grantBranch = operGrantService.GetGrantBranch(operId, branchNo, isArea, areaNo);
                branches = grantBranch.GrantBranchNoList();
            }
            else
            {
                branches.Add(branchNo);
            }
            return branches;
        }

        /// <summary>
        /// Loads reference data for one item: names, supplier, stock and prices. branchNo, itemNo
        /// and supplyNo must all be present, and an empty itemNo returns a blank record.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<ReferenceInfoDTO> LoadReferenceInfo([FromBody]JObject data)
        {
            QueryOneResponseDTO<ReferenceInfoDTO> response = new QueryOneResponseDTO<ReferenceInfoDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["branchNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branchNo");
                    return response;
                }
                if (data["itemNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "itemNo");
                    return response;
                }
                if (data["supplyNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "supplyNo");
                    return response;
                }
                var itemNo = data["itemNo"].ToObject<string>();
                var branchNo = data["branchNo"].ToObject<string>();
                // An empty item number returns zeros and empty strings without calling the
                // service, so the client can clear its reference panel.
                if (string.IsNullOrEmpty(itemNo))
                {
                    response.data = new ReferenceInfoDTO
                    {
                        item_no = "",
                        item_name = "",
                        item_subno = "",
                        main_supcust = "",
                        stock_qty = 0,
                        other_stock = 0,
                        sale_price = 0,
                        price = 0
                    };
                    response.success = true;
                    return response;
                }
                Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
                // The current stock location and the request branch are both passed, so stock can
                // be reported for more than one location.
                ReferenceInfoDTO reInfo = CRAS.LoadReferenceInfo(itemNo, branchNo, this.CurrentStockNo, this.CurrentOperId, queryDic);
                // A virtual hook that runs before the data is returned. In this class it changes
                // nothing, so every price the service loaded reaches the client.
                PriceRightsFilter(reInfo);
                response.data = reInfo;
                response.success = true;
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
        /// Empty in this class. Overrides receive the loaded record and can change it in place
        /// before it is sent.
        /// </summary>
        protected virtual void PriceRightsFilter(ReferenceInfoDTO obj)
        {
            return;
        }

        [HttpPost]
        public GridResponseDTO<t_im_barcode_stock> LoadBarcodeStock([FromBody]JObject data)
        {
            // Paged list of per-barcode stock rows for a branch. loadAll removes paging and makes
            // the total equal the number of rows returned.
            GridResponseDTO<t_im_barcode_stock> response = new GridResponseDTO<t_im_barcode_stock>();
            try
            {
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
                if (data["branchNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branchNo");
                    return response;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var branchNo = data["branchNo"].ToObject<string>();
                int totalRow = 0;
                Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
                // The service returns a query, and ToList below runs it. totalRow is set by the
                // service as an out argument before that happens.
                IQueryable<t_im_barcode_stock> barcodeStockQuery = this.CRAS.LoadBarcodeStock(branchNo, queryDic, page, rows, out totalRow);
                List<t_im_barcode_stock> items = barcodeStockQuery.ToList();
                // With paging removed, the count of rows actually returned replaces the service
                // total.
                if (loadAll)
                {
                    totalRow = items.Count();
                }
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                    response.total = totalRow;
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

        #region 导入

        /// <summary>
        /// Multipart upload that imports item numbers or barcodes from a file into detail rows. The
        /// result is JSON written with a text/html content type, and failures before the service
        /// call return a plain message instead.
        /// </summary>
        [HttpPost]
        public virtual async Task<HttpResponseMessage> ImportItemNo()
        {
            var r = this.Request.CreateResponse();
            ImportResponseDTO<CRDetailDTO> importRes = new ImportResponseDTO<CRDetailDTO>();
            try
            {
                // Parameters come from the multipart form fields, not from a JSON body, because
                // this action reads the raw upload.
                var queryDic = this.CreateUploadParamsDic();
                // Physical folder passed to the service as the parent path of its working files.
                var parentPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
                // gridPattern is checked before the file is stored, so a missing layout never
                // leaves an uploaded file behind.
                if (!queryDic.ContainsKey("gridPattern"))
                {
                    r.Content = new StringContent("参数【gridPattern】缺失！", Encoding.UTF8, "text/html");
                    return r;
                }
                // Upload is awaited, and a failed upload returns its own result object serialized
                // as the response text.
                UploadResult uploadRes = await this.Upload();
                if (!uploadRes.success)
                {
                    var result = JObject.FromObject(uploadRes).ToString();
                    r.Content = new StringContent(result, Encoding.UTF8, "text/html");
                    return r;
                }
                string fileServerPath = uploadRes.fileServerPath;
                string fileExtension = uploadRes.fileExtension;
                // The branch falls back to "0000" and is replaced by branchNo, and then by
                // branchNoParam when that is non-empty, so branchNoParam takes priority.
                string branchNoParam = queryDic.ContainsKey("branchNo") ? queryDic["branchNo"].ToString() : "0000";
                // A key that is present but empty keeps the earlier choice, because the override
                // below needs non-empty text.
                var branchNoString = queryDic.ContainsKey("branchNoParam") ? queryDic["branchNoParam"] : "";
                if (branchNoString != null && !string.IsNullOrEmpty(branchNoString.ToString()))
                {
                    branchNoParam = queryDic["branchNoParam"].ToString();
                }
                string gridPattern = queryDic["gridPattern"].ToString();
                GridPattern gridPatternVal;
                if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
                {
                    r.Content = new StringContent("参数【gridPattern】缺失！", Encoding.UTF8, "text/html");
                    return r;
                }
                int totalRow = 0;
                string msg = string.Empty;
                bool invalidBarAsSize = false;
                string invalidBarRows = string.Empty;
                // totalRow is the number of rows read from the file, msg and invalidBarRows
                // describe rejected rows, and invalidBarAsSize reports an invalid barcode row.
                List<CRDetailDTO> queryDetDTOs = this.CRAS.GetImportNo(fileServerPath, fileExtension, branchNoParam, queryDic, this.CurrentOperId, this.CurrentBranchNo,
                    parentPath, out totalRow, out msg, out invalidBarAsSize, out invalidBarRows);
                int curTotalRow = 0;
                if (queryDetDTOs != null && queryDetDTOs.Count > 0)
                {
                    curTotalRow = queryDetDTOs.Count;
                    importRes.details.AddRange(queryDetDTOs);
                    // One row is taken off the total when invalidBarAsSize is set. With 10 rows
                    // read, 8 imported and the flag set, the message reports 8 imported and 1
                    // invalid.
                    if (invalidBarAsSize)
                    {
                        totalRow = totalRow - 1;//说明存在无效商品条码
                    }
                    // Both branches build the same counts message. Only a nonzero invalid count
                    // also appends "|" and the service message.
                    if ((totalRow - curTotalRow) == 0)//为0则表示全部可导入
                    {
                        importRes.message = "成功导入" + curTotalRow + "个记录," + (totalRow - curTotalRow) + "个记录无效,没有导入！";
                        if (!string.IsNullOrWhiteSpace(invalidBarRows))
                        {
                            importRes.message += invalidBarRows;
                        }
                    }
                    else//如果不等于0则表述存在无效条码
                    {
                        importRes.message = "成功导入" + curTotalRow + "个记录," + (totalRow - curTotalRow) + "个记录无效,没有导入！";
                        if (!string.IsNullOrWhiteSpace(invalidBarRows))
                        {
                            importRes.message += invalidBarRows;
                        }
                        // The "|" separates the counts summary from the service's detail text,
                        // which the client can split.
                        importRes.message += "|" + msg;
                    }
                }
                else
                {
                    // With no usable rows, success is left as it is and only the message explains
                    // that nothing was imported.
                    importRes.message = "导入文件中都为无效记录，没有数据导入，请确认！";
                    if (!string.IsNullOrWhiteSpace(invalidBarRows))
                    {
                        importRes.message += invalidBarRows;
                    }
                }
            }
            catch (Exception ex)
            {
                importRes.success = false;
                importRes.message = ex.Message;
            }
            // Serialized as text/html rather than JSON content, like the early returns above, so
            // the caller parses the body text itself.
            var resultInfo = JObject.FromObject(importRes).ToString();
            r.Content = new StringContent(resultInfo, Encoding.UTF8, "text/html");
            return r;
        }
        #endregion 导入

        #region 上传文件

        /// <summary>
        /// First step of the mapped import. It stores the uploaded file and returns its column
        /// names, with the stored path and extension, for the client to map columns before calling
        /// ImportData.
        /// </summary>
        [HttpPost]
        public virtual async Task<HttpResponseMessage> UploadFile()
        {
            var r = this.Request.CreateResponse();
            UploadFileResponseDTO uploadFileRes = new UploadFileResponseDTO();
            try
            {
                var queryDic = this.CreateUploadParamsDic();
                // hasColumnHeader decides whether the first row holds column names. It is checked
                // before the upload so that a bad request stores nothing.
                if (!queryDic.ContainsKey("hasColumnHeader"))
                {
                    r.Content = new StringContent("参数【hasColumnHeader】缺失！", Encoding.UTF8, "text/html");
                    return r;
                }
                UploadResult uploadRes = await this.Upload();
                if (!uploadRes.success)
                {
                    var result = JObject.FromObject(uploadRes).ToString();
                    r.Content = new StringContent(result, Encoding.UTF8, "text/html");
                    return r;
                }
                string fileServerPath = uploadRes.fileServerPath;
                string fileExtension = uploadRes.fileExtension;
                // The form value must be text that Convert.ToBoolean accepts, such as "true" or
                // "false". Anything else throws, and the catch block reports it.
                bool hasColumnHeader = Convert.ToBoolean(queryDic["hasColumnHeader"]);
                // With a header row, the names come from that row. Without one, the service
                // decides the column labels.
                List<string> columnStrList = this.CRAS.GetImportColumns(fileServerPath, fileExtension, hasColumnHeader);
                if (columnStrList != null && columnStrList.Count > 0)
                {
                    uploadFileRes.columns.AddRange(columnStrList);
                }
                // The stored path goes back to the client, which must send it to ImportData as
                // fileServerPath.
                uploadFileRes.fileServerPath = fileServerPath;
                uploadFileRes.fileExtension = fileExtension;
            }
            catch (Exception ex)
            {
                uploadFileRes.success = false;
                uploadFileRes.message = ex.Message;
            }
            var resultInfo = JObject.FromObject(uploadFileRes).ToString();
            r.Content = new StringContent(resultInfo, Encoding.UTF8, "text/html");
            return r;
        }
        #endregion 上传文件

        /// <summary>
        /// Second step of the mapped import. It reads the stored file using the client's column
        /// mapping, merges the rows into the sheet being edited and saves it. The result message
        /// counts imported, repeated and invalid rows.
        /// </summary>
        [HttpPost]
        public virtual SaveResponseDTO<CRMasterDTO> ImportData([FromBody]JObject data)
        {
            SaveResponseDTO<CRMasterDTO> response = new SaveResponseDTO<CRMasterDTO>();
            if (data == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "data");
                return response;
            }
            if (data["fileServerPath"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "fileServerPath");
                return response;
            }
            if (data["columnMaps"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "columnMap");
                return response;
            }
            if (data["hasColumnHeader"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "hasColumnHeader");
                return response;
            }
            if (data["branchNo"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "branchNo");
                return response;
            }
            if (data["master"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "master");
                return response;
            }
            // Same physical folder as in ImportItemNo, passed to the service as its working
            // directory.
            string parentPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            string fileServerPath = data["fileServerPath"].ToObject<string>();
            List<ImportColumnMap> columnMaps = data["columnMaps"].ToObject<List<ImportColumnMap>>();
            bool hasColumnHeader = data["hasColumnHeader"].ToObject<bool>();
            string branchNo = data["branchNo"].ToObject<string>();
            CRMasterDTO master = data["master"].ToObject<CRMasterDTO>();
            //合并单和明细都传空list
            List<CRDetailDTO> detDTOs = data["details"] != null ? data["details"].ToObject<List<CRDetailDTO>>() : new List<CRDetailDTO>();
            // Every list from the client is optional and defaults to empty, so an import into a
            // new sheet can send only the master.
            List<BaseBarcodeQtyDTO> detBarcodeDTOs = data["barcodeDetails"] != null ? data["barcodeDetails"].ToObject<List<BaseBarcodeQtyDTO>>() : new List<BaseBarcodeQtyDTO>();
            List<CRDetailDTO> insDetDTOs = data["insertedDetails"] != null ? data["insertedDetails"].ToObject<List<CRDetailDTO>>() : new List<CRDetailDTO>();
            List<CRDetailDTO> delDetDTOs = data["deletedDetails"] != null ? data["deletedDetails"].ToObject<List<CRDetailDTO>>() : new List<CRDetailDTO>();
            List<CRDetailDTO> upDetDTOs = data["updatedDetails"] != null ? data["updatedDetails"].ToObject<List<CRDetailDTO>>() : new List<CRDetailDTO>();
            Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
            bool repeatItemAllowed = this.CRAS.CRRepeatItemAllowed;
            List<string> lstRepeatItemNo = new List<string>();
            var focusHelper = "";
            var invalidItem = "";
            List<InvalidItemDTO> invalidItems;
            // invalidItems lists rejected rows, invalidItem is their text summary, and focusHelper
            // is appended to the message below.
            List<CRDetailDTO> impDetDTOs = this.CRAS.GetImportData(fileServerPath, hasColumnHeader, columnMaps, branchNo, queryDic, this.CurrentOperId, this.CurrentBranchNo, parentPath, out invalidItems, out invalidItem, out focusHelper);
            if (impDetDTOs == null || impDetDTOs.Count == 0)
            {
                response.message = string.Format("导入文件中都为无效记录，没有数据导入，请确认！");
            }
            else
            {
                // Null barcodes become empty strings on both sides, so the barcode rows built
                // below never carry a null barcode.
                detDTOs.ForEach(r => r.item_barcode = r.item_barcode ?? "");
                impDetDTOs.ForEach(r => r.item_barcode = r.item_barcode ?? "");
                // An empty sheet_no marks a sheet that is not yet saved. Its imported quantities
                // merge into matching lines, whereas a saved sheet rejects item numbers it already
                // has.
                if (string.IsNullOrEmpty(master.sheet_no))
                {
                    impDetDTOs.ForEach(r =>
                    {
                        // For a new sheet, an item number already in the details gains the
                        // imported quantity. Lines with 2 and 3 of item A become one line with 5,
                        // and nothing counts as repeated.
                        var existDet = detDTOs.Find(d => d.item_no == r.item_no);
                        if (existDet == null)
                        {
                            detDTOs.Add(r);
                        }
                        else
                        {
                            existDet.real_qty = existDet.real_qty + r.real_qty;
                        }
                        // Each imported row adds one barcode quantity record, even when its line
                        // was merged into an existing one.
                        detBarcodeDTOs.Add(new BaseBarcodeQtyDTO()
                        {
                            item_barcode = r.item_barcode,
                            item_no = r.item_no,
                            qty = r.real_qty
                        });
                    });
                }
                else
                {
                    // tempList gathers new lines so that repeats inside the file merge with each
                    // other without being mistaken for lines already in the sheet.
                    List<CRDetailDTO> tempList = new List<CRDetailDTO>();
                    impDetDTOs.ForEach(r =>
                    {
                        // On a saved sheet an item number already in the details is skipped
                        // entirely, with no quantity and no barcode record, and counted as a
                        // repeat.
                        var existDet = detDTOs.Find(d => d.item_no == r.item_no);
                        if (existDet != null)
                        {
                            lstRepeatItemNo.Add(r.item_no);
                            return;
                        }
                        // Two file rows for the same new item, with 1 and 4, become one line with
                        // 5.
                        var existTemp = tempList.Find(p => p.item_no == r.item_no);
                        if (existTemp == null)
                        {
                            tempList.Add(r);
                        }
                        else
                        {
                            existTemp.real_qty = existTemp.real_qty + r.real_qty;
                        }
                        detBarcodeDTOs.Add(new BaseBarcodeQtyDTO()
                        {
                            item_barcode = r.item_barcode,
                            item_no = r.item_no,
                            qty = r.real_qty
                        });
                    });
                    // New lines are appended only after the whole file has been checked, so the
                    // existence check above sees only the sheet's original lines.
                    tempList.ForEach(m => detDTOs.Add(m));
                }
                var msg = string.Empty;
                var focusObj = new FocusHelper();
                // The merged lists go to the same service save as SaveSheet, without the filtering
                // and merging SaveSheet applies to client-edited lists.
                CRMasterDTO saveResult = this.CRAS.SaveSheet(master, detDTOs, insDetDTOs, delDetDTOs, upDetDTOs, detBarcodeDTOs, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, ref msg, null);
                response.master = saveResult;
                // A failed save returns the service message at once, and the counts message is
                // never built.
                if (saveResult == null)
                {
                    if (focusObj.key != null && !string.IsNullOrEmpty(focusObj.field))
                        response.focus = focusObj;
                    response.success = false;
                    response.message = msg;
                    return response;
                }
            }
            // When invalid rows exist and some rows were imported, "|" and focusHelper are
            // appended after the counts.
            if (invalidItems.Count > 0)
            {
                if (impDetDTOs.Count == 0)
                {
                    response.message = string.Format("导入文件中都为无效记录，没有数据导入，请确认！");
                    if (!string.IsNullOrWhiteSpace(invalidItem))
                    {
                        response.message += invalidItem;
                    }
                }
                else
                {
                    // The repeat note is left out when nothing repeated. With 5 imported rows and
                    // 2 repeats, the message reports 3 imported and 2 already present.
                    var strHint = string.Format("，{0}个记录已存在，没有导入", lstRepeatItemNo.Count);
                    if (lstRepeatItemNo.Count == 0)
                    {
                        strHint = "";
                    }
                    // The imported count is file rows minus repeats, so rows that merged into one
                    // line still count one each.
                    response.message = string.Format("成功导入{0}个记录{1}！", (impDetDTOs.Count - lstRepeatItemNo.Count), strHint);
                    if (!string.IsNullOrWhiteSpace(invalidItem))
                    {
                        response.message += invalidItem;
                    }
                    response.message += "|" + focusHelper;
                }
            }
            else
            {
                var strHint = string.Format("，{0}个记录已存在，没有导入", lstRepeatItemNo.Count);
                if (lstRepeatItemNo.Count == 0)
                {
                    strHint = "";
                }
                response.message = string.Format("成功导入{0}个记录{1}！", (impDetDTOs.Count - lstRepeatItemNo.Count), strHint);
                if (!string.IsNullOrWhiteSpace(invalidItem))
                {
                    response.message += invalidItem;
                }
            }
            return response;
        }

        /// <summary>
        /// Copies each multipart form field into a dictionary, keeping the first value when a field
        /// repeats.
        /// </summary>
        protected virtual Dictionary<string, object> CreateUploadParamsDic()
        {
            Dictionary<string, object> queryDic = new Dictionary<string, object>();
            // Under Web API on IIS the request properties hold the HttpContextBase under
            // "MS_HttpContext", which is the only way here to reach the posted form fields.
            var queryNameValueCollection = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request.Form;
            foreach (var key in queryNameValueCollection.Keys)
            {
                var values = queryNameValueCollection.GetValues(key.ToString());
                // Keys come from the form itself, so GetValues returns values for each of them.
                queryDic.Add(key.ToString(), values.Any() ? values[0] : null);
            }
            return queryDic;
        }

        /// <summary>
        /// Writes a sheet's lines to an .xls file under ExportFiles and returns its site-relative
        /// path. The standard layout exports item numbers with quantities, and the other layouts
        /// export barcodes with quantities.
        /// </summary>
        [HttpPost]
        public virtual ExportResponseDTO ExportItemNo([FromBody]JObject data)
        {
            // sheetNo is required and is not checked, so a missing field throws out of the action.
            var sheetNo = data["sheetNo"].ToString();
            var gridPattern = data["gridPattern"] != null ? data["gridPattern"].ToObject<string>() : "";
            string filePath = string.Empty;
            string dateFilePath = string.Empty;
            ExportResponseDTO exportResult = new ExportResponseDTO();
            GridPattern gridPatternVal;
            // A missing gridPattern becomes empty text, which fails to parse and is reported as
            // invalid.
            if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
            {
                exportResult.success = false;
                exportResult.filePath = string.Empty;
                exportResult.message = "传入gridPattern无效！";
                return exportResult;
            }

            // The export folder is created on first use, so the writes below never fail for a
            // missing directory.
            string exportFileFullOath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(exportFileFullOath))
            {
                System.IO.Directory.CreateDirectory(exportFileFullOath);
            }
            // In the standard layout each detail line becomes one row of item number and real
            // quantity.
            if (gridPatternVal == GridPattern.StandardPattern)
            {
                List<t_im_check_detail> details = this.CRAS.GetDetailBySheetNo(sheetNo);
                if (details.Count == 0)
                {
                    exportResult.success = false;
                    exportResult.filePath = string.Empty;
                    exportResult.message = "没有查询到任何数据";
                    return exportResult;
                }
                // Only item_no and real_qty go into the projection, so the sheet has exactly those
                // two columns before ResetTableColName renames them.
                var exportDetails = details.Select(d => new ExportItemNoModel { item_no = d.item_no, real_qty = d.real_qty });
                DataTable dt = exportDetails.ToDataTable();
                if (dt.Rows.Count == 0)
                {
                    exportResult.success = false;
                    exportResult.filePath = string.Empty;
                    exportResult.message = "没有查询到任何数据";
                    return exportResult;
                }
                // The file name joins a fixed prefix, the trimmed sheet number, a layout tag and a
                // timestamp to the second. Two exports of one sheet in the same second write to
                // the same name.
                string fileNameOrPath = "存货盘点单" + sheetNo.Trim() + "_ItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                filePath = exportFileFullOath + "\\" + fileNameOrPath;
                // The client receives the path relative to the site, with forward slashes, while
                // the file is written to the physical path.
                dateFilePath = "ExportFiles/" + fileNameOrPath;
                if (dt.Rows.Count > 0)
                {
                    //生成Col Header
                    this.ResetTableColName(dt);
                    ExcelHelper.GenerateExcel(dt, filePath);
                    exportResult.success = true;
                    exportResult.filePath = dateFilePath;
                    exportResult.message = string.Empty;
                    return exportResult;
                }
                else
                {
                    exportResult.success = false;
                    exportResult.filePath = string.Empty;
                    exportResult.message = "没有查询到任何数据";
                    return exportResult;
                }
            }
            else
            {
                // The other layouts read the per-barcode quantity records, and each becomes one
                // row of barcode and quantity.
                List<BarcodeInfoDTO> barDetails = this.CRAS.GetBarcodeDetailBySheetNo(sheetNo.Trim());
                if (barDetails.Count == 0)
                {
                    exportResult.success = false;
                    exportResult.filePath = string.Empty;
                    exportResult.message = "没有查询到任何数据";
                    return exportResult;
                }
                // The quantity is exported under the name real_qty, matching the column name of
                // the item-number export.
                var exportItems = barDetails.Select(d => new ExportItemBarcodeDTO { item_barcode = d.item_barcode, real_qty = d.qty });
                DataTable dt = exportItems.ToDataTable();
                string fileNameOrPath = "存货盘点单" + sheetNo.Trim() + "_ItemBarcode_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                filePath = exportFileFullOath + "\\" + fileNameOrPath;
                dateFilePath = "ExportFiles/" + fileNameOrPath;
                if (dt.Rows.Count > 0)
                {
                    this.ResetTableColName(dt);
                    ExcelHelper.GenerateExcel(dt, filePath);
                    exportResult.success = true;
                    exportResult.filePath = dateFilePath;
                    exportResult.message = string.Empty;
                    return exportResult;
                }
                else
                {
                    exportResult.success = false;
                    exportResult.filePath = string.Empty;
                    exportResult.message = "没有查询到任何数据";
                    return exportResult;
                }
            }
        }

        /// <summary>
        /// Exports the sheet's lines as shown in the grid for the chosen layout. Columns are
        /// ordered for the layout and reduced to those configured for the CRGrid grid.
        /// </summary>
        [HttpPost]
        public virtual ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            var sheetNo = data["sheetNo"].ToString();
            var gridPattern = data["gridPattern"] != null ? data["gridPattern"].ToObject<string>() : "";
            string filePath = string.Empty;
            // The column settings are always read for the CRGrid grid, whichever screen asks for
            // the export.
            string gridName = "CRGrid";
            ExportResponseDTO exportResult = new ExportResponseDTO();
            GridPattern gridPatternVal;
            if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
            {
                exportResult.success = false;
                exportResult.filePath = string.Empty;
                exportResult.message = "传入gridPattern无效！";
                return exportResult;
            }
            List<t_im_check_detail> details = this.CRAS.GetDetailBySheetNo(sheetNo);
            if (details.Count == 0)
            {
                exportResult.success = false;
                exportResult.filePath = string.Empty;
                exportResult.message = "没有查询到任何数据";
                return exportResult;
            }

            DataTable dt;
            // The horizontal layout merges details with barcode quantities into a table with size
            // columns, then moves item_no, color_name, size_group and real_qty to the front.
            if (gridPatternVal == GridPattern.HorizontalPattern)
            {
                var barDetails = this.CRAS.GetBarcodeDetailBySheetNo(sheetNo.Trim());
                if (barDetails.Count == 0)
                {
                    exportResult.success = false;
                    exportResult.filePath = string.Empty;
                    exportResult.message = "没有查询到任何数据";
                    return exportResult;
                }
                // The service builds the merged table, so its exact column set depends on the
                // sheet's sizes.
                dt = this.CRAS.MergeSizeGroupDetailTable(details, barDetails);
                this.CRAS.RefreshBarcodeDetailTable(dt);
                // item_no is moved without a presence check, so the merged table must always
                // contain it. The other moves are guarded.
                dt.Columns["item_no"].SetOrdinal(0);
                if (dt.Columns.Contains("color_name"))
                {
                    dt.Columns["color_name"].SetOrdinal(1);
                }
                if (dt.Columns.Contains("size_group"))
                {
                    dt.Columns["size_group"].SetOrdinal(2);
                }
                if (dt.Columns.Contains("real_qty"))
                {
                    dt.Columns["real_qty"].SetOrdinal(3);
                }
            }
            else if (gridPatternVal == GridPattern.DetailPattern)
            {
                var barDetails = this.CRAS.GetBarcodeDetailBySheetNo(sheetNo.Trim());
                if (barDetails.Count == 0)
                {
                    exportResult.success = false;
                    exportResult.filePath = string.Empty;
                    exportResult.message = "没有查询到任何数据";
                    return exportResult;
                }
                // The detail layout gets one row per barcode, ordered item_no, item_barcode,
                // color_name, size_name, real_qty.
                dt = this.CRAS.MergeBarcodeDetailTable(details, barDetails);
                this.CRAS.RefreshBarcodeDetailTable(dt);
                dt.Columns["item_no"].SetOrdinal(0);
                if (dt.Columns.Contains("item_barcode"))
                {
                    dt.Columns["item_barcode"].SetOrdinal(1);
                }
                if (dt.Columns.Contains("color_name"))
                {
                    dt.Columns["color_name"].SetOrdinal(2);
                }
                if (dt.Columns.Contains("size_name"))
                {
                    dt.Columns["size_name"].SetOrdinal(3);
                }
                if (dt.Columns.Contains("real_qty"))
                {
                    dt.Columns["real_qty"].SetOrdinal(4);
                }
            }
            else
            {
                // The standard layout exports the detail entities as they are, and the column
                // filter below trims them.
                dt = details.ToDataTable();
            }
            // The first two characters of the sheet number select the column settings. Sheet
            // numbers shorter than two characters throw here.
            string led_no = sheetNo.Substring(0, 2);
            var gridCommonSA = new GridCommonAppService();
            // Column settings depend on the operator and the layout, so two operators can get
            // different columns from the same sheet.
            List<GridColumnDTO> gridColumns = gridCommonSA.LoadGridColumns(gridName, led_no, this.CurrentOperId, gridPattern);
            List<string> removeColumns = new List<string>();
            // Columns are compared with the settings without regard to case. Removal happens after
            // the scan so that column positions stay valid during the loop.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (gridColumns.Count(t => t.field.ToLower() == dt.Columns[i].ColumnName.ToLower()) == 0)
                {
                    removeColumns.Add(dt.Columns[i].ColumnName);
                }
            }
            foreach (var item in removeColumns)
            {
                dt.Columns.Remove(item);
            }
            // A table with no rows is reported the same way as an empty sheet.
            if (dt.Rows.Count == 0)
            {
                exportResult.success = false;
                exportResult.filePath = string.Empty;
                exportResult.message = "没有查询到任何数据";
                return exportResult;
            }
            string exportFileFullOath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(exportFileFullOath))
            {
                System.IO.Directory.CreateDirectory(exportFileFullOath);
            }
            string fileNameOrPath = "存货盘点单" + sheetNo.Trim() + "_ItemDetail_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
            filePath = exportFileFullOath + "\\" + fileNameOrPath;
            string dateFilePath = "ExportFiles/" + fileNameOrPath;
            if (dt.Rows.Count > 0)
            {
                this.ResetTableColName(dt);
                ExcelHelper.GenerateExcel(dt, filePath);
                exportResult.success = true;
                exportResult.filePath = dateFilePath;
                exportResult.message = string.Empty;
                return exportResult;
            }
            else
            {
                exportResult.success = false;
                exportResult.filePath = string.Empty;
                exportResult.message = "没有查询到任何数据";
                return exportResult;
            }
        }

        /// <summary>
        /// Exports one sheet, header and lines, as an Excel file laid out by the grid columns named
        /// by flag. Numeric cells are rounded to the system formats and header fields are passed
        /// separately.
        /// </summary>
        public virtual ExportResponseDTO ExportSheet([FromBody]JObject data)
        {
            string sheetNo = data["sheetNo"].ToString();
            string gridName = data["flag"].ToObject<string>();
            string filePath = string.Empty;
            ExportResponseDTO exportResult = new ExportResponseDTO();
            if (string.IsNullOrEmpty(sheetNo))
            {
                exportResult.success = false;
                exportResult.filePath = string.Empty;
                exportResult.message = string.Format(Message.ArgNull, "sheetNo");
                return exportResult;
            }
            if (string.IsNullOrEmpty(gridName))
            {
                exportResult.success = false;
                exportResult.filePath = string.Empty;
                exportResult.message = string.Format(Message.ArgNull, "flag");
                return exportResult;
            }
            // The master list is expected to hold the sheet's header, and only its first row is
            // used for the header fields.
            List<CRMasterDTO> dtoList = this.CRAS.GetMasterDTOBySheetNo(sheetNo.Trim());
            List<CRDetailDTO> detailDTOlList = this.CRAS.GetDetailDTOBySheetNo(sheetNo.Trim());
            // Footer rows from the service are appended to the lines, so totals appear as ordinary
            // rows at the bottom of the export.
            if (detailDTOlList != null && detailDTOlList.Count > 0)
            {
                List<CRDetailDTO> footerList = this.CRAS.GetFooterDTO(detailDTOlList);
                detailDTOlList = detailDTOlList.Concat(footerList).ToList();
            }
            DataTable masterDT = dtoList.ToDataTable();
            if (masterDT.Rows.Count == 0)
            {
                exportResult.success = false;
                exportResult.filePath = string.Empty;
                exportResult.message = "没有查询到单据头数据";
                return exportResult;
            }
            Dictionary<string, string> otherInfo = new Dictionary<string, string>();
            // Every master column becomes a name and text pair, taken from the first row only.
            foreach (DataColumn colName in masterDT.Columns)
            {
                otherInfo.Add(colName.ColumnName, masterDT.Rows[0][colName.ColumnName].ToString());
            }
            DataTable detailDT = detailDTOlList.ToDataTable();
            if (detailDT.Rows.Count == 0)
            {
                exportResult.success = false;
                exportResult.filePath = string.Empty;
                exportResult.message = "没有查询到单据明细数据";
                return exportResult;
            }
            string exportFileFullOath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(exportFileFullOath))
            {
                System.IO.Directory.CreateDirectory(exportFileFullOath);
            }
            string fileNameOrPath = sheetNo.Trim() + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            filePath = exportFileFullOath + "\\" + fileNameOrPath + ".xls";
            string dateFilePath = "ExportFiles/" + fileNameOrPath + ".xls";
            // Both tables have been checked as non-empty above, so the else branch is only a
            // fallback.
            if (masterDT.Rows.Count > 0 && detailDT.Rows.Count > 0)
            {
                //读取列标题
                string led_no = sheetNo.Substring(0, 2);
                GridCommonAppService gridCommonSA = new GridCommonAppService();
                // Columns for the grid named by flag and for the two-character sheet prefix, with
                // no layout argument. With no settings, no file is written.
                List<GridColumnDTO> columns = gridCommonSA.LoadGridColumns(gridName, led_no, this.CurrentOperId, null);
                if (columns == null || columns.Count <= 0)
                {
                    exportResult.success = false;
                    exportResult.filePath = string.Empty;
                    exportResult.message = "没有查询到单据列设置的数据";
                    return exportResult;
                }
                //按列设置重建DataTable，数值类格式的列设为Decimal
                DataTable dt = new DataTable();
                List<ExcelColumn> excelCols = new List<ExcelColumn>();
                // Each configured field becomes one column. Field names must be unique, since
                // adding a second DataColumn with the same name throws.
                foreach (GridColumnDTO gridCol in columns)
                {
                    DataColumn col = new DataColumn(gridCol.field);
                    // The formatter names qty, amount, price and rate make a Decimal column, and
                    // every other formatter leaves the column as text.
                    string colType = columns.Where(c => c.field == col.ColumnName).Select(c => c.formatter).FirstOrDefault();
                    switch (colType)
                    {
                        case "qty":
                        case "amount":
                        case "price":
                        case "rate":
                            col.DataType = System.Type.GetType("System.Decimal");
                            break;
                        default:
                            break;
                    }
                    dt.Columns.Add(col);
                }
                // Each configured field must exist in the detail table, since reading a DataRow
                // column that does not exist throws.
                for (int i = 0; i < detailDT.Rows.Count; i++)
                {
                    DataRow row = dt.NewRow();
                    foreach (DataColumn col in dt.Columns)
                    {
                        string colName = columns.Where(c => c.field == col.ColumnName).Select(c => c.formatter).FirstOrDefault();
                        if (colName != null && !string.IsNullOrEmpty(colName))
                        {
                            object colVal = "";
                            // The value is first rendered as text in the system format, then
                            // parsed back below, so numbers are rounded to the configured
                            // precision. With QtyFormat "0.00", 3.456 becomes 3.46.
                            this.GetConvertToFmtInfo(colName, detailDT.Rows[i][col.ColumnName], out colVal);
                            // An empty cell renders as "" and then fails to parse, so the numeric
                            // cell is written as 0.
                            switch (colName)
                            {
                                case "qty":
                                case "amount":
                                case "price":
                                case "rate":
                                    double numericVal = 0;
                                    if (colVal != null)
                                    {
                                        double.TryParse(colVal.ToString(), out numericVal);
                                        colVal = numericVal;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            row[col.ColumnName] = colVal;
                        }
                        else
                        {
                            row[col.ColumnName] = detailDT.Rows[i][col.ColumnName];
                        }
                    }
                    if (row != null)
                    {
                        dt.Rows.Add(row);
                    }
                }
                // Columns are renamed to their titles only after all rows are filled, because the
                // fill looks columns up by field name.
                foreach (var gridCol in columns)
                {
                    dt.Columns[gridCol.field].ColumnName = gridCol.title;
                    var excelCol = new ExcelColumn()
                    {
                        title = gridCol.title,
                        field = gridCol.field,
                        formatter = gridCol.formatter,
                        orderIndex = gridCol.orderIndex
                    };
                    excelCols.Add(excelCol);
                }
                // The formatter-to-format map lets the Excel writer style each column by its
                // formatter name.
                Dictionary<string, string> formatterDic = this.CreateExcelColumnStyleDic();
                ExcelHelper.GenerateExcel(otherInfo, dt, excelCols, formatterDic, filePath);
                exportResult.success = true;
                exportResult.filePath = dateFilePath;
                exportResult.message = string.Empty;
                return exportResult;
            }
            else
            {
                exportResult.success = false;
                exportResult.filePath = string.Empty;
                exportResult.message = "没有查询到任何数据";
                return exportResult;
            }
        }

        /// <summary>
        /// Maps formatter names to number and date formats from the sheet service's system
        /// settings. "percent" and "dateNotBySetting" are fixed and do not follow those settings.
        /// </summary>
        public Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // datetime reuses the date format with " HH:mm:ss" added, so a date format of
            // "yyyy-MM-dd" gives "yyyy-MM-dd HH:mm:ss".
            return new Dictionary<string, string>()
                    {
                        { "date", this._sheetAS.DateFormat },
                        { "datetime", this._sheetAS.DateFormat + " HH:mm:ss" },
                        { "outOfDate", this._sheetAS.DateFormat },
                        { "qty", this._sheetAS.QtyFormat },
                        { "amount", this._sheetAS.AmountFormat },
                        { "price", this._sheetAS.PriceFormat },
                        { "rate", this._sheetAS.RateFormat },
                        { "percent", "0.00%" },
                        { "dateNotBySetting", "yyyy-MM-dd" }
                    };
        }

        /// <summary>
        /// Renders one cell value as text in the system format for its formatter name. Database
        /// nulls become "" and unknown formatters pass the value through unchanged.
        /// </summary>
        public void GetConvertToFmtInfo(string fmt, object colVal, out object returnColVal)
        {
            string format = "";
            // Set before the switch, so every path assigns the out value.
            returnColVal = "";
            switch (fmt)
            {
                case "qty":
                    format = this._sheetAS.QtyFormat;
                    // Numbers go through double, so a decimal with more digits than a double holds
                    // can lose precision before formatting.
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(format);
                    break;
                case "amount":
                    format = this._sheetAS.AmountFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(format);
                    break;
                case "price":
                    format = this._sheetAS.PriceFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(format);
                    break;
                case "date":
                case "outOfDate":
                    format = this._sheetAS.DateFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDateTime(colVal).ToString(format);
                    break;
                case "rate":
                    format = this._sheetAS.RateFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(format);
                    break;
                // datetime, percent and any other formatter fall here and keep the original
                // object, not text.
                default:
                    returnColVal = colVal;
                    break;
            }
        }

        /// <summary>
        /// Batch items are not supported here. The call always answers with a failure message and
        /// never reaches the service.
        /// </summary>
        [HttpPost]
        public virtual GetItemsResponseDTO<ItemBarcodeDTO> GetBarcodes([FromBody]JObject data)
        {
            var response = new GetItemsResponseDTO<ItemBarcodeDTO>()
            {
                success = false,
                message = "本版本不支持批次商品！"
            };
            return response;
        }

        /// <summary>
        /// Saves a sheet from the client's full detail list and its change lists. Inserted and
        /// updated lines without a barcode quantity are dropped, and each list is merged by item
        /// number before the service save.
        /// </summary>
        public override SaveResponseDTO<CRMasterDTO> SaveSheet(JObject data)
        {
            SaveResponseDTO<CRMasterDTO> response = new SaveResponseDTO<CRMasterDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["master"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "master");
                    return response;
                }
                if (data["details"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "details");
                    return response;
                }
                CRMasterDTO master = data["master"].ToObject<CRMasterDTO>();
                List<CRDetailDTO> details = data["details"].ToObject<List<CRDetailDTO>>();
                List<CRDetailDTO> insertedDetails = data["insertedDetails"] != null ? data["insertedDetails"].ToObject<List<CRDetailDTO>>() : new List<CRDetailDTO>();
                List<CRDetailDTO> deletedDetails = data["deletedDetails"] != null ? data["deletedDetails"].ToObject<List<CRDetailDTO>>() : new List<CRDetailDTO>();
                List<CRDetailDTO> updatedDetails = data["updatedDetails"] != null ? data["updatedDetails"].ToObject<List<CRDetailDTO>>() : new List<CRDetailDTO>();
                List<BaseBarcodeQtyDTO> detBarcodeDTOs = data["barcodeDetails"] != null ? data["barcodeDetails"].ToObject<List<BaseBarcodeQtyDTO>>() : new List<BaseBarcodeQtyDTO>();
                // An inserted or updated line is kept only when some barcode record has the same
                // trimmed item number and a non-null quantity. Every item_no on both sides must be
                // non-null for Trim.
                insertedDetails = insertedDetails.Where(c => detBarcodeDTOs.Any(b => string.Equals(c.item_no.Trim(), b.item_no.Trim()) && b.qty != null)).ToList();
                updatedDetails = updatedDetails.Where(c => detBarcodeDTOs.Any(b => string.Equals(c.item_no.Trim(), b.item_no.Trim()) && b.qty != null)).ToList();

                var msg = "";
                //按货号合并明细
                details = MergeDetailDTO(details);
                // Each list is merged separately, so an item that appears twice in insertedDetails
                // is saved as one line with the summed quantity.
                insertedDetails = insertedDetails == null ? null : MergeDetailDTO(insertedDetails);
                deletedDetails = deletedDetails == null ? null : MergeDetailDTO(deletedDetails);
                updatedDetails = updatedDetails == null ? null : MergeDetailDTO(updatedDetails);

                // The barcode records are passed unmerged, so their per-barcode quantities stay as
                // the client sent them.
                CRMasterDTO saveResult = this.CRAS.SaveSheet(master, details, insertedDetails, deletedDetails, updatedDetails, detBarcodeDTOs, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, ref msg, null);
                // A null master from the service means failure, and msg holds the reason.
                if (saveResult == null)
                {
                    response.success = false;
                    response.message = msg;
                    return response;
                }
                response.master = saveResult;
                response.message = msg;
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
        /// Collapses rows that share an item number into one clone of the first row, with real_qty
        /// and sub_amt summed. Rows A with 2 and 20 and A with 3 and 30 become A with 5 and 50.
        /// </summary>
        protected virtual List<CRDetailDTO> MergeDetailDTO(List<CRDetailDTO> detDTO)
        {
            List<CRDetailDTO> retDTO = new List<CRDetailDTO>();
            // Groups keep the order in which item numbers first appear, and all other fields come
            // from the first row of each group.
            List<List<CRDetailDTO>> detDTOList = detDTO.GroupBy(t => t.item_no).Select(g => g.ToList<CRDetailDTO>()).ToList();
            foreach (var itemList in detDTOList)
            {
                CRDetailDTO det = SIConverter.Clone<CRDetailDTO>(itemList[0]);
                // Enumerable.Sum over nullable values skips nulls and gives 0 when all are null,
                // so a group with no quantities ends with 0, not null.
                det.real_qty = itemList.Sum(t => t.real_qty);
                det.sub_amt = itemList.Sum(t => t.sub_amt);
                retDTO.Add(det);
            }
            // Only empty input yields an empty result, and then the original list object is
            // returned instead of a new one.
            if (retDTO.Count() <= 0)
            {
                retDTO = detDTO;
            }
            return retDTO;
        }

        /// <summary>
        /// Loads a sheet's lines in the requested layout, with paging, sorting, optional barcode
        /// quantities and footer totals. sheetNo, rows, page and gridPattern are required, and
        /// branchNo is optional.
        /// </summary>
        [HttpPost]
        public override GridResponseDTO<CRDetailDTO> QueryDetails([FromBody]JObject data)
        {
            GridResponseDTO<CRDetailDTO> response = new GridResponseDTO<CRDetailDTO>();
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
                if (data["gridPattern"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "gridPattern");
                    return response;
                }
                // A missing branchNo is passed to the service as an empty string.
                string branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }
                string sheetNo = data["sheetNo"].ToObject<string>();
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string gridPattern = data["gridPattern"].ToObject<string>();
                GridPattern gridPatternVal;
                if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
                {
                    response.success = false;
                    response.message = string.Format("gridPattern类型无效！");
                    return response;
                }
                // loadAll removes paging here too, and later makes the total equal the converted
                // row count.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                string order = data["order"] != null ? data["order"].ToObject<string>() : null;
                // Ascending is the default, and it becomes descending only when a sort column is
                // given with order "desc". This differs from the list query, where a missing order
                // means descending.
                bool isAsc = true;
                if (!string.IsNullOrEmpty(sort))
                {
                    if (order == "desc")
                    {
                        isAsc = false;
                    }
                }
                int totalRow;
                Dictionary<string, object> queryDic = this.CreateQueryParamDic(data);
                // The service pages raw detail rows before conversion, so a page can hold fewer
                // grid rows once they are grouped.
                List<CRDetailDTO> detailDTOList = this.CovertDetailDTOsForGridPattern(this.CRAS.GetDetails(queryDic, sheetNo, branchNo, page, rows, sort, isAsc, out totalRow), gridPattern, false);
                // Sorting is applied again after conversion, because grouping produces rows in
                // first-appearance order rather than the requested order.
                detailDTOList = base.ReSortDetail(detailDTOList, gridPatternVal, sort, isAsc);
                // The total becomes the number of converted rows, which can be lower than the raw
                // count under the grouped layouts.
                if (loadAll)
                {
                    totalRow = detailDTOList.Count();
                }
                if (detailDTOList.Count > 0)
                {
                    response.rows.AddRange(detailDTOList);
                    // The barcode quantity list is attached only for a systype of "MP", and only
                    // when lines exist.
                    if (data["systype"] != null && data["systype"].ToString().Trim() == "MP")
                    {
                        List<object> barList = GetDetailOfBarodesQty(detailDTOList);
                        if (barList != null && barList.Count > 0)
                        {
                            response.otherInfo = barList;
                        }
                    }
                }
                response.total = totalRow;
                // Footer totals are computed from the converted rows, so in the horizontal layout
                // zero-quantity groups removed by the conversion add nothing to them.
                List<CRDetailDTO> footerList = this._sheetAS.GetFooterDTO(detailDTOList);
                response.footer.AddRange(footerList);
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
        /// Forwards to the CR service. isVoucher is text, "0" by default, and
        /// ImportVoucherOrderDetails passes the voucher number in this slot.
        /// </summary>
        public override List<object> GetDetailOfBarodesQty(List<CRDetailDTO> detDTOs, string isVoucher = "0")
        {
            return CRAS.GetDetailOfBarodesQty(detDTOs, isVoucher);
        }

        /// <summary>
        /// Dispatches detail rows to the conversion for the layout. An undefined numeric layout
        /// yields null.
        /// </summary>
        protected virtual List<CRDetailDTO> CovertDetailDTOsForGridPattern(List<CRDetailDTO> details, string gridPattern, bool isVoucher = false)
        {
            GridPattern gridPatternVal;
            if (!Enum.TryParse<GridPattern>(gridPattern, out gridPatternVal))
            {
                throw new ArgumentException("gridPattern类型无效！");
            }
            switch (gridPatternVal)
            {
                case GridPattern.DetailPattern:
                    return DetailDTOsToDetailPattern(details);
                case GridPattern.HorizontalPattern:
                    return DetailDTOsToHorizontalPattern(details);
                case GridPattern.StandardPattern:
                    return DetailDTOsToStandardPattern(details);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 商品数据转换为Detail明细网格模式
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        protected virtual List<CRDetailDTO> DetailDTOsToDetailPattern(List<CRDetailDTO> details, bool isVoucher = false)
        {
            // Groups by item number only to bring rows of one item together. Rows A1, B1, A2 come
            // out as A1, A2, B1, with no merging.
            List<List<CRDetailDTO>> detsList = details.GroupBy(t => t.item_no).Select(g => g.ToList<CRDetailDTO>()).ToList();
            List<CRDetailDTO> retDetails = new List<CRDetailDTO>();
            // Each group is added unchanged, so the output has exactly as many rows as the input.
            detsList.ForEach(t =>
            {
                List<CRDetailDTO> temp = t;
                if (t.Count == 0)
                {
                    temp = t;
                }
                retDetails.AddRange(temp);
            });
            return retDetails;
        }

        /// <summary>
        /// 商品数据转换为Horizontal横向网格模式
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        protected virtual List<CRDetailDTO> DetailDTOsToHorizontalPattern(List<CRDetailDTO> details, bool isVoucher = false)
        {
            // Builds one row per item and color, with a size_group holding each barcode row's
            // quantity as both the current and initial value. Groups with no positive total are
            // removed.
            List<CRDetailDTO> retList = new List<CRDetailDTO>();
            // The key is the item and color pair, so red and blue of item A become two grid rows.
            List<List<CRDetailDTO>> detList = details.GroupBy(t => new { t.item_no, t.color_id }).Select(g => g.ToList<CRDetailDTO>()).ToList();
            foreach (List<CRDetailDTO> tempDetList in detList)
            {
                List<SizeDTO> stList = new List<SizeDTO>();
                // One SizeDTO per input row, so two rows with the same size become two entries in
                // the group.
                tempDetList.ForEach(e => stList.Add(
                                                    new SizeDTO
                                                    {
                                                        item_barcode = e.item_barcode,
                                                        size_id = e.size_id,
                                                        size_name = e.size_name,
                                                        qty = e.real_qty,
                                                        init_qty = e.real_qty
                                                    }));
                CRDetailDTO det = SIConverter.Clone<CRDetailDTO>(tempDetList[0]);
                // Null quantities count as 0. Sizes S 2 and M 3 give a row quantity of 5.
                det.real_qty = tempDetList.Sum(t => t.real_qty ?? 0);
                det.size_group = stList;
                det.size_id = string.Empty;
                det.size_name = string.Empty;
                // The sale total is computed again from the summed quantity, because the clone
                // carries the first row's own total.
                ResumDetailDTO(ref det);
                retList.Add(det);
            }
            // A color whose sizes all have 0 or null quantity is removed. A group with sizes 2 and
            // -2 sums to 0 and is removed too.
            return retList.Where(t => (t.real_qty ?? 0) > 0).ToList();
        }

        /// <summary>
        /// 商品数据转换为Standard标准网格模式
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        protected virtual List<CRDetailDTO> DetailDTOsToStandardPattern(List<CRDetailDTO> details, bool isVoucher = false)
        {
            // Builds one row per item with a barcode_group of quantities. CRRepeatItemAllowed
            // decides whether rows that share a barcode are merged.
            List<CRDetailDTO> retList = new List<CRDetailDTO>();
            List<List<CRDetailDTO>> detList = details.GroupBy(t => t.item_no).Select(g => g.ToList<CRDetailDTO>()).ToList();
            foreach (var tempDetList in detList)
            {
                // Stock is added across barcodes as nullable decimals, so a single null stock_qty
                // makes the whole total null.
                var stockQty = (decimal?)0.00m;
                List<BarcodeDTO> bcGroup = new List<BarcodeDTO>();
                // When repeated items are not allowed, each row becomes its own barcode entry and
                // adds its own stock.
                if (!CRAS.CRRepeatItemAllowed)
                {
                    tempDetList.ForEach(t =>
                     {
                         stockQty = stockQty + t.stock_qty;
                         bcGroup.Add(new BarcodeDTO
                         {
                             init_qty = t.real_qty,
                             qty = t.real_qty,
                             color_id = t.color_id,
                             color_name = t.color_name,
                             size_id = t.size_id,
                             size_name = t.size_name,
                             item_barcode = t.item_barcode
                         });
                     });
                }
                else
                {
                    // When repeated items are allowed, rows with the same barcode merge. Barcode x
                    // with 1 and 2 and barcode y with 4 give entries x 3 and y 4.
                    var bcDetGroup = tempDetList.GroupBy(t => t.item_barcode).Select(g => g.ToList<CRDetailDTO>()).ToList();
                    foreach (var tempBcDetList in bcDetGroup)
                    {
                        // Stock is taken once per barcode, from its first row, so a repeated
                        // barcode's stock is not counted twice.
                        stockQty = stockQty + tempBcDetList[0].stock_qty;
                        bcGroup.Add(new BarcodeDTO
                        {
                            init_qty = tempBcDetList.Sum(t => t.real_qty ?? 0),
                            qty = tempBcDetList.Sum(t => t.real_qty ?? 0),
                            color_id = tempBcDetList[0].color_id,
                            color_name = tempBcDetList[0].color_name,
                            size_id = tempBcDetList[0].size_id,
                            size_name = tempBcDetList[0].size_name,
                            item_barcode = tempBcDetList[0].item_barcode
                        });
                    }
                }
                // The item row copies the first detail, takes the summed quantity, the nested
                // barcodes and the summed stock, and blanks the variant fields.
                CRDetailDTO det = SIConverter.Clone<CRDetailDTO>(tempDetList[0]);
                det.real_qty = tempDetList.Sum(t => t.real_qty ?? 0);
                det.barcode_group = bcGroup;
                det.item_barcode = string.Empty;
                det.size_id = string.Empty;
                det.size_name = string.Empty;
                det.color_id = string.Empty;
                det.color_name = string.Empty;
                // This replaces the first row's own stock with the total over its barcodes.
                det.stock_qty = stockQty;
                ResumDetailDTO(ref det);
                retList.Add(det);
            }
            return retList;
        }

        /// <summary>
        /// Recomputes sale_total as sale_price times real_qty, with nulls counted as 0. A price of
        /// 12.5 and a quantity of 4 give 50.
        /// </summary>
        protected virtual void ResumDetailDTO(ref CRDetailDTO item)
        {
            item.sale_total = (item.sale_price ?? 0) * (item.real_qty ?? 0);
        }

        /// <summary>
        /// Returns barcode mappings for a list of item numbers. item_nos must be a JSON array of
        /// strings.
        /// </summary>
        [HttpPost]
        public QueryListResponseDTO<ItemBarcodeMapDTO> GetBarcodeMap([FromBody]JObject data)
        {
            QueryListResponseDTO<ItemBarcodeMapDTO> response = new QueryListResponseDTO<ItemBarcodeMapDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["item_nos"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "item_nos");
                    return response;
                }
                // Goes through ToObject, so a single string instead of an array fails conversion
                // and is reported through the catch block.
                List<string> itemNos = data["item_nos"].ToObject<List<string>>();
                List<ItemBarcodeMapDTO> mapList = this.CRAS.QueryItemBarcodeMap(itemNos);
                response.data = mapList;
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
        /// Paged lookup of an item's color barcodes, filtered by optional query text. The total is
        /// set even when nothing is found.
        /// </summary>
        [HttpPost]
        public virtual GridResponseDTO<ColorBarcodeDTO> QueryColorBarcodeWithItemNo([FromBody]JObject data)
        {
            GridResponseDTO<ColorBarcodeDTO> response = new GridResponseDTO<ColorBarcodeDTO>();
            try
            {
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
                if (data["item_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "item_no");
                    return response;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                // loadAll removes paging, and the total becomes the count of rows returned.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var itemNo = data["item_no"].ToObject<string>();
                int totalRow = 0;
                List<ColorBarcodeDTO> items = CRAS.QueryColorBarcodeWithItemNo(query, itemNo, page, rows, out totalRow);
                // items must be non-null here, because Count is read before the null check below.
                if (loadAll)
                {
                    totalRow = items.Count;
                }
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                // Set after the optional loadAll override, so the client always receives a total.
                response.total = totalRow;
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
        /// Size counterpart of the color barcode lookup, with the same paging, loadAll and total
        /// rules.
        /// </summary>
        [HttpPost]
        public virtual GridResponseDTO<SizeBarcodeDTO> QuerySizeBarcodeWithItemNo([FromBody]JObject data)
        {
            GridResponseDTO<SizeBarcodeDTO> response = new GridResponseDTO<SizeBarcodeDTO>();
            try
            {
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
                if (data["item_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "item_no");
                    return response;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var itemNo = data["item_no"].ToObject<string>();
                int totalRow = 0;
                List<SizeBarcodeDTO> items = CRAS.QuerySizeBarcodeWithItemNo(query, itemNo, page, rows, out totalRow);
                if (loadAll)
                {
                    totalRow = items.Count;
                }
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                response.total = totalRow;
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
        /// Returns barcode stock information for one item at one branch.
        /// </summary>
        [HttpPost]
        public virtual QueryListResponseDTO<BarcodeStockInfoDTO> QueryItemBarcodeInfo([FromBody]JObject data)
        {
            QueryListResponseDTO<BarcodeStockInfoDTO> response = new QueryListResponseDTO<BarcodeStockInfoDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["item_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "item_no");
                    return response;
                }
                // The item_no field carries an object, not a string. Its item_no and branch_no
                // members select the item and the branch.
                BaseParm baseParm = data["item_no"].ToObject<BaseParm>();
                var itemNo = baseParm.item_no;
                var branchNo = baseParm.branch_no;
                List<BarcodeStockInfoDTO> items = CRAS.QueryItemBarcodeInfo(itemNo, branchNo);
                response.data = items;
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
        /// Builds receipt print data for a sheet from the POS settings file at the site root. Any
        /// non-empty service message turns the result into a failure.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<PosPrintDTO> PosPrint([FromBody]JObject data)
        {
            QueryOneResponseDTO<PosPrintDTO> response = new QueryOneResponseDTO<PosPrintDTO>();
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
            if (data["menuId"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "menuId");
                return response;
            }
            // The settings file path is resolved on the server and passed to the service, which
            // reads the print layout from it.
            var posFileName = HttpContext.Current.Server.MapPath(@"~/eShopFS5POS.ini");
            var sheetNo = data["sheetNo"] == null ? "" : data["sheetNo"].ToObject<string>();
            var menuId = data["menuId"] == null ? "" : data["menuId"].ToObject<string>();
            string msg = "";
            PosPrintDTO printDTO = CRAS.PosPrint(posFileName, this.CurrentBranchNo, menuId, sheetNo, this.CurrentOperId, this.CurrentBranchTradeType, ref msg);
            // Failure is signalled only by the message text, so a service that returns null with
            // no message yields a success with null data.
            if (!string.IsNullOrEmpty(msg))
            {
                response.success = false;
                response.message = msg;
            }
            else
            {
                response.data = printDTO;
            }
            return response;
        }

        /// <summary>
        /// 获取蓝牙打印内容
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        [HttpPost]
        public string GetBluetoothPrintContent(string sheetNo)
        {
            // sheetNo is a simple parameter, so Web API binds it from the query string by default
            // rather than from the body. The service's text is returned as the response body.
            return this.CRAS.BluetoothPrint(sheetNo);
        }
    }
}
