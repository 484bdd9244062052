/*
 * Serves the HTTP endpoints for one kind of receiving sheet, whose master rows all carry trans_no
 * "DI", by overriding hooks of a generic sheet controller and passing the work to a DIAppService.
 * The base controller calls these overrides: where and order-by expressions for master searches,
 * price completion for scanned items, per-line totals, extra settings and export table shaping.
 * State is shared through the service that the constructor hands to the base class, and through
 * the current operator, branch and area properties the base class supplies. The endpoints check
 * required JSON fields first and report errors in the response object instead of throwing.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// The type arguments bind the generic flow to this sheet's DTOs and to the t_im_sheet_master
    /// and t_im_sheet_detail tables.
    /// </summary>
    public class DIController :
        BaseFSBusinessController<
            DIMasterDTO,
            DIDetailDTO,
            DIOrderDTO,
            DIItemDTO,
            BaseBarcodeQtyDTO,
            t_im_sheet_master,
            t_im_sheet_detail>
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public DIController()
            : base(new DIAppService())
        {
        }

        /// <summary>
        /// 進貨驗收服務物件存取子(唯讀)
        /// </summary>
        protected DIAppService DIAS
        {
            get
            {
                // The cast holds because the constructor always passes a DIAppService to the base
                // class as BaseAS.
                return (DIAppService)this.BaseAS;
            }
        }

        /// <summary>
        /// 取得完整正確的單價資訊並計算其他欄位
        /// </summary>        
        /// <param name="branchNo">分店代碼</param>
        /// <param name="curOperId">操作人員</param>
        /// <param name="curBranchNo">登入分店</param>
        /// <param name="queryParams">參數序列</param>
        /// <param name="itemNos">商品資訊</param>
        protected override List<DIDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // One detail DTO is made per item number, in input order and with duplicates kept, so
            // the service can fill in price fields on these same objects.
            List<DIDetailDTO> retDTO = new List<DIDetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new DIDetailDTO() { item_no = p }));

            if (IsAreaLogin)
            {
                curBranchNo = (dynamic)queryParams["dBranchNo"];
                curBranchNo = curBranchNo.Substring(0, 4);
            }

            // With an area login the service gets an empty string instead of the logged-in branch;
            // otherwise it gets curBranchNo as passed in.
            if (IsAreaLogin) DIAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, string.Empty);
            else DIAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;
        }

        /// <summary>
        /// 建立主檔搜尋的where運算式
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Each optional filter adds its own expression to this list; a missing key or an empty
            // value adds nothing.
            var whereLambdaList = new List<Expression<Func<t_im_sheet_master, bool>>>();

            //開始日期
            if (data["beginDate"] != null)
            {
                var bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue) whereLambdaList.Add(m => m.oper_date >= bDate);
            }

            //結束日期
            if (data["endDate"] != null)
            {
                var eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // Moves the end date to 23:59:59 of that day, so a date-only end bound
                    // (midnight) still includes every sheet operated later that same day.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    whereLambdaList.Add(m => m.oper_date <= eDate);
                }
            }

            //進店摘要
            if (data["memo"] != null)
            {
                var memo = data["memo"].ToObject<string>();
                if (!String.IsNullOrEmpty(memo)) whereLambdaList.Add(m => m.memo.Contains(memo));
            }

            //進店單號
            if (data["sheetNo"] != null)
            {
                var sheetNo = data["sheetNo"].ToObject<string>();
                if (!String.IsNullOrEmpty(sheetNo)) whereLambdaList.Add(m => m.sheet_no.Contains(sheetNo));
            }

            //操作人員
            if (data["operId"] != null)
            {
                var operId = data["operId"].ToObject<string>();
                if (!String.IsNullOrEmpty(operId)) whereLambdaList.Add(m => m.oper_id == operId);
            }

            //是否過單
            if (data["approved"] != null)
            {
                // Matching ignores case: "ALL" adds no filter, "TRUE" keeps sheets whose
                // approve_flag is "1", and any other value, such as "false", keeps sheets whose
                // flag is not "1".
                string approved = data["approved"].ToObject<string>().ToUpper();
                switch (approved)
                {
                    case "ALL":
                        break;
                    case "TRUE":
                        whereLambdaList.Add(x => x.approve_flag == "1");
                        break;
                    default:
                        whereLambdaList.Add(x => x.approve_flag != "1");
                        break;
                }
            }

           
            // The branch visibility rules below apply to every operator except "1001"; for that
            // operator only the other filters restrict the result.
            if (CurrentOperId != "1001")
            {
                //地區權限
                if (this.IsAreaLogin)
                {
                    IOperGrantService operGrantService = new OperGrantService();
                    // With an area login, only sheets whose d_branch_no starts with one of the
                    // granted four-character branch codes are kept.
                    GrantBranch grantBra = operGrantService.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    var grantBraList = grantBra.GrantBranchNoList();
                    whereLambdaList.Add(m => grantBraList.Contains(m.d_branch_no.Substring(0, 4)));
                }
                else if (CurrentBranchNo != "0000")
                {
                    //2017-02-07 調整進銷存與加盟店
                    if (CurrentBranchTradeType == "3" && this.DIAS.IsZBInOut)
                    {
                        //加盟店進銷存進銷功能
                        whereLambdaList.Add(m =>
                                m.branch_flag.Substring(0, 4) == "0000" && m.d_branch_no.Substring(0, 4) == this.CurrentBranchNo
                                || m.branch_flag.Substring(0, 4) == this.CurrentBranchNo
                                || (m.sheet_no.Substring(2, 4) != this.CurrentBranchNo
                                    && m.d_branch_no.Substring(0, 4) == this.CurrentBranchNo
                                    && m.branch_flag.Substring(0, 4) == "0000"
                                    && m.approve_flag == "1")
                            );
                        
                    }
                    else
                    {
                        //一般分店
                        whereLambdaList.Add(m =>
                                m.branch_flag.Substring(0, 4) == this.CurrentBranchNo
                                || (m.sheet_no.Substring(2, 4) != this.CurrentBranchNo && m.d_branch_no.Substring(0, 4) == this.CurrentBranchNo && m.branch_flag.Substring(0, 4) == "0000" && m.approve_flag == "1")
                            );
                    }
                }
            }

            //交易類型固定為進貨
            whereLambdaList.Add(m => m.trans_no == "DI");
            
            //查詢的分店
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    // A value longer than four characters must match branch_no exactly; a shorter
                    // one is compared with the first four characters, so "ABCD" matches every
                    // branch_no starting with "ABCD".
                    if (branchNo.Length > 4)
                        whereLambdaList.Add(m => m.branch_no == branchNo);
                    else
                        whereLambdaList.Add(m => m.branch_no.Substring(0, 4) == branchNo);
                }
            }

            //取貨分店查詢
            if (data["getBranchNo"] != null)
            {
                string getBranchNo = data["getBranchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(getBranchNo))
                {
                    //為兼容進銷傳輸查詢需求
                    if (getBranchNo.Length > 4)
                        whereLambdaList.Add(m => m.d_branch_no == getBranchNo);
                    else
                        whereLambdaList.Add(m => m.d_branch_no.Substring(0, 4) == getBranchNo);
                }
            }

            return whereLambdaList;
        }


        /// <summary>
        /// 建立明細檔搜尋的orderby運算式(IQueryable)
        /// </summary>        
        protected override Expression<Func<DIOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<DIOrderDTO, object>> orderBy = null;

            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Any order value other than "asc", including a missing one, sorts descending.
            asc = (order == "asc");

            if (!String.IsNullOrEmpty(sort))
            {
                // An empty or unknown sort name leaves orderBy null. String fields are returned
                // directly, while approved, oper_date and sheet_amt are wrapped in an anonymous
                // type.
                switch (sort)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "approved":
                        orderBy = e => new { e.approved };
                        break;
                    case "branch_name":
                        orderBy = e => e.branch_name;
                        break;
                    case "oper_date":
                        orderBy = e => new { e.oper_date };
                        break;
                    case "sheet_amt":
                        orderBy = e => new { e.sheet_amt };
                        break;
                }

            }
            return orderBy;
        }

        /// <summary>
        /// 從檔頭組建系統參數
        /// </summary>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The base settings are added first. JObject.Add throws if a property with the same
            // name already exists, so these names must not clash with the base ones.
            base.BuildSubOrderSystemSetting(setting);

            setting.Add(new JProperty("transInBySend", DIAS.TransInBySend));
            setting.Add(new JProperty("transInBySheet", DIAS.TransInBySheet));
            setting.Add(new JProperty("queryDayRange", this.DIAS.QueryDayRange));
            setting.Add(new JProperty("inOnlyOne", this.DIAS.InOnlyOne));
            // Reports whether the system-set function "di_difference" is shown, under the client
            // key isOrNotProduceDifference.
            setting.Add(new JProperty("isOrNotProduceDifference", this.DIAS.IsShowSysSetFunc("di_difference")));
            setting.Add(new JProperty("ignoreItemBatch", this.DIAS.IgnoreItemBatch));
        }

        #region WEB API

        /// <summary>
        /// 轉出明細至Excel
        /// URI:api/di/expdtl
        /// 註:與param的queryType的搜尋條件相同
        /// </summary>
        [HttpPost]
        public override ExportResponseDTO ExportDetail(JObject data)
        {
            if (data["gridFlag"] == null)
            {
                // The "DIGrid" default applies only when the caller gave no gridFlag; a gridFlag
                // sent by the caller is kept.
                data.Add("gridFlag", "DIGrid");
            }

            return base.ExportDetail(data);
        }

        /// <summary>
        /// 增加明細DTO單雙據(靜態)
        /// </summary>
        /// <param name="item">傳址參數</param>
        protected override void ResumDetailDTO(ref DIDetailDTO item)
        {
            base.ResumDetailDTO(ref item);
            // A missing price or quantity counts as zero. For example, price 10 and quantity 3
            // give sale_total 30.
            item.sale_total = (item.sale_price ?? 0) * (item.real_qty ?? 0);
            // avg_rate is (sale_total − sub_amt) / sale_total, with sub_amt defaulting to zero,
            // and is 0 when sale_total is 0 so there is no division by zero. For example,
            // sale_total 30 and sub_amt 24 give 0.2.
            item.avg_rate = item.sale_total == 0 && item.sale_total != null ?
                0 : ((item.sale_total - (item.sub_amt ?? 0)) / item.sale_total);
        }

        /// <summary>
        /// 查詢單號清單
        /// URI:api/di/query_sheetno_list
        /// </summary>        
        [HttpPost]
        public GridResponseDTO<Object> QuerySheetNoList([FromBody] JObject data)
        {
            GridResponseDTO<Object> response
                = new GridResponseDTO<Object>();

            try
            {
                #region 錯誤檢查

                // data, rows and page are required; each missing one returns a failed response
                // that names the argument, before any query runs.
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

                #endregion

                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                // Without sort or order in the request, rows are sorted by sheet_no, descending.
                var sort = data["sort"] != null ?
                    data["sort"].ToObject<string>() : "sheet_no";
                var order = data["order"] != null ?
                    data["order"].ToObject<string>() : "desc";

                bool asc = order == "asc";

                var query = data["query"] == null ?
                     "" : data["query"].ToObject<string>();

                // Hyphens are removed from the search text, so "AB-12" searches as "AB12".
                query = query.Replace("-", "");

                var sheetType = data["sheetType"] == null ?
                    "" : data["sheetType"].ToObject<string>();

                int rowCnt;
                // "DO" queries the DO list with the caller's area-login flag and area number. Any
                // other sheetType, including none, queries the MD list with area login forced off
                // and no area.
                if (sheetType == "DO")
                {
                    var record = this.DIAS.QuerySheetNoList("DO", this.CurrentBranchNo, this.CurrentBranchTradeType, query, sort, asc, page, rows, out rowCnt, this.IsAreaLogin, this.CurrentAreaNo);
                    if (record != null && record.Count > 0)
                    {
                        response.rows.AddRange(record);
                    }
                    // total comes from the service's out count even when no rows come back, so
                    // paging can still show the full count.
                    response.total = rowCnt;
                }
                else
                {
                    var record = this.DIAS.QuerySheetNoListForMD("MD", this.CurrentBranchNo, this.CurrentBranchTradeType, query, sort, asc, page, rows, out rowCnt, false, null);
                    if (record != null && record.Count > 0)
                    {
                        response.rows.AddRange(record);
                    }
                    response.total = rowCnt;
                }

                return response;
            }
            catch (Exception ex)
            {
                // Any exception turns into a failed response carrying only its message, so the
                // endpoint does not throw to the caller.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        /// <summary>
        /// 掃描一筆明細
        /// URI:api/di/scaninsert
        /// Request:
        /// {
        ///     operId,
        ///     [sheetStatus],
        ///     [memo],
        ///     branchNo,
        ///     [getBranchNo],
        ///     barcode,
        ///     [sheetNo],
        ///     [batchNo],
        ///     [m_item_no],
        ///     [d_item_no],
        ///     [orgSheetNo]
        /// }
        /// Response:
        /// {
        ///     success,
        ///     message,
        ///     data
        /// }
        /// </summary>        
        [HttpPost]
        public override QueryOneResponseDTO<DIDetailDTO> ScanInsert([FromBody] JObject data)
        {
            var response = new QueryOneResponseDTO<DIDetailDTO>();
            try
            {
                // Only branchNo is checked here; the other fields are left to the base scan logic.
                if (data["branchNo"] == null)
                {
                    response.success = false;
                    response.message = String.Format(Message.ArgNull, "branchNo");
                    return response;
                }

                // Tags the request with "DI" before the base ScanInsert runs, overwriting any
                // Controller value the caller sent.
                data["Controller"] = "DI";

                response = base.ScanInsert(data);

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
        /// 商品明細表當匯出時，商品項目的品名顯示為上傳時品名，此SP從明細找出單號中所有商品編號，依商品編號從基本檔找出品名
        /// </summary>
        /// <param name="table">更改後資料源</param>
        /// <returns></returns>
        public override DataTable RebuildTable(DataTable table)
        {
            // The name column is added and filled only when the table lacks item_name, so a table
            // that already has names keeps them.
            if (!table.Columns.Contains("item_name"))
            {
                table.Columns.Add(new DataColumn() { Caption = "品名", ColumnName = "item_name", DefaultValue = "" });
                // SetOrdinal(1) places the name column second, right after the first column.
                table.Columns["item_name"].SetOrdinal(1);

                //取得品名
                EvmetorRepository repo = new EvmetorRepository();
                Dictionary<string, string> itemDict = new Dictionary<string, string>();
                // Names are cached per item number so each item is looked up only once;
                // an unknown item gets an empty name.
                foreach (DataRow dr in table.Rows)
                {
                    string item_no = dr["item_no"].ToString().Trim();
                    if (!itemDict.ContainsKey(item_no))
                    {
                        // The item_no used as the key is trimmed, and the name is looked up in
                        // t_bd_item_info by that exact item number.
                        IQueryable<string> item_name = repo.t_bd_item_info.Where(m => m.item_no == item_no).Select(m => m.item_name);
                        string name = (item_name.FirstOrDefault() ?? "").Trim();
                        itemDict.Add(item_no, name);
                        dr["item_name"] = name;
                    }
                    else
                    {
                        // A cached name is reused for later rows with the same item number.
                        dr["item_name"] = itemDict[item_no].Trim();
                    }
                }
            }

            if (table.Columns.Contains("valid_price"))
            {
                // valid_price is renamed to price after the name handling, and only when that
                // column exists.
                table.Columns["valid_price"].ColumnName = "price";
            }
            return table;
        }

        #endregion
    }
}
