/*
 * Serves sheets whose trans_no is "OO" through a generic business-controller base, filling in its
 * hooks with OO-specific logic backed by an OOAppService. The overrides turn a JSON query object
 * into filter expressions and an optional sort key, add a default query day range to the settings,
 * and rename or prune export table columns using stored grid layouts. They also recompute each
 * detail line's sale total and rate, and fill item price info through the service. A separate POST
 * action pages through DO sheet numbers and reports argument errors in the response rather than
 * throwing.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class OOController : BaseFSBusinessController<OOMasterDTO, OODetailDTO,
        OOOrderDTO, OOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// OOAS casts BaseAS back to OOAppService, so it relies on this constructor handing the
        /// base an OOAppService instance.
        /// </summary>
        public OOController()
            : base(new OOAppService()) { }
        protected OOAppService OOAS
        {
            get { return (OOAppService)this.BaseAS; }
        }

        #region CompleteItemsValidPriceInfo,具体货品的单位信息及有效原价信息

        /// <summary>
        /// Builds one detail DTO per item number with only item_no set, in the given order and
        /// keeping duplicates. OOAS.CompletePriceInfo then fills unit and price data into those
        /// same objects. An empty itemNos yields an empty list.
        /// </summary>
        protected override List<OODetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId,
            string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<OODetailDTO> retDTO = new List<OODetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new OODetailDTO() { item_no = p }));
            OOAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }
        #endregion

        #region CreateWhereExpression,构造查询条件
        /// <summary>
        /// 构造表达式条件
        /// </summary>
        /// <param name="data">表达式需要的参数</param>
        /// <returns>表达式集合，默认 or</returns>
        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression
            (JObject data)
        {
            // A missing key, a JSON null or an empty string adds no filter for that field.
            List<Expression<Func<t_im_sheet_master, bool>>> retList = new List<Expression<Func<t_im_sheet_master, bool>>>();
            if (data["beginDate"] != null)
            {
                // ToObject<DateTime?> turns a JSON null into null, so a present but null beginDate
                // is skipped rather than compared.
                DateTime? bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate != null)
                {
                    retList.Add(m => m.oper_date >= bDate);
                }
            }
            if (data["endDate"] != null)
            {
                DateTime? eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate != null)
                {
                    // Pushes the end bound to 23:59:59 of the given day so records later that day
                    // still match; a value at midnight becomes 23:59:59 the same day, while a
                    // value that already carries a time has the hours added on top of it.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    retList.Add(m => m.oper_date <= eDate);
                }
            }
            if (data["memo"] != null)
            {
                string memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    retList.Add(m => m.memo.Contains(memo));
                }
            }
            if (data["sheetNo"] != null)
            {
                string sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    retList.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            if (data["operId"] != null)
            {
                string operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    retList.Add(m => m.oper_id == operId);
                }
            }
            // Added unconditionally, so every query is restricted to OO sheets whatever the client
            // sends.
            retList.Add(m => m.trans_no == "OO");
            if (data["approved"] != null)
            {
                // The value is upper-cased, so "all", "true" and "false" match in any case; "ALL"
                // adds nothing, "TRUE" keeps approve_flag "1", and any other string keeps every
                // other flag value.
                string approved = data["approved"].ToObject<string>().ToUpper();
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
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    retList.Add(m => (m.branch_no) == branchNo);
                }
            }
            // 系统管理员1001显示全部数据，其它操作员显示授权书信息
            if (this.CurrentOperId != "1001")
            {
                #region 授权验证
                // Operators other than 1001 only see sheets of granted branches; a sheet matches
                // when the first four characters of its branch_no are in the granted list, so a
                // granted "0101" admits both "0101" and "010102".
                IOperGrantService operService = new OperGrantService();
                GrantBranch branchScope = operService.GetGrantBranchForSheet1(
                    CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo);
                List<string> grantBraList = branchScope.GrantBranchNoList();
                retList.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                #endregion
            }
            return retList;
        }
        #endregion

        #region CreateOrderByExpression,构造排序条件
        /// <summary>
        /// Maps a client sort field to a key selector; an empty or unknown name returns null. asc
        /// is true only for the exact lowercase "asc", so "ASC" or a missing order means
        /// descending.
        /// </summary>
        protected override Expression<Func<OOOrderDTO, object>> CreateOrderByExpression
            (JObject data, out bool asc)
        {
            Expression<Func<OOOrderDTO, object>> retOrder = null;
            string sortName = data["sort"] != null ?
                data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ?
                data["order"].ToObject<string>() : "";
            asc = order == "asc";
            if (!string.IsNullOrEmpty(sortName))
            {
                switch (sortName)
                {
                    case "sheet_no":
                        retOrder = (e) => e.sheet_no;
                        break;
                    case "approved":
                        retOrder = e => new { approved = e.approved };
                        break;
                    case "branch_name":
                        retOrder = (e) => e.branch_name;
                        break;
                    case "oper_date":
                        retOrder = (e) => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        retOrder = e => new { sheet_amt = e.sheet_amt };
                        break;
                }
            }
            return retOrder;
        }

        #endregion
        #region 查询框默认参数
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            // JObject.Add throws if the property already exists, so this relies on the base not
            // having set queryDayRange.
            setting.Add(new JProperty("queryDayRange", OOAS.QueryDayRange));
        }
        #endregion

        #region 导出明细

        [HttpPost]
        public override ExportResponseDTO ExportDetail(JObject data)
        {
            // Defaults the grid to "OOGrid" so FilterExportCols, which does nothing without a
            // gridFlag, has a layout to filter against.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "OOGrid");
            }
            return base.ExportDetail(data);
        }
        #endregion

        #region 窗体之间重写

        /// <summary>
        /// Only the Excel-like and table patterns are retitled. The layout is loaded for operator
        /// "1001" rather than the current one, and each column takes its configured title, falling
        /// back to its trimmed field name.
        /// </summary>
        protected override void GetEportTableTitle(DataTable dt, string standard)
        {
            if (standard == GridPattern.类Excel.ToString() ||
                standard == GridPattern.表格.ToString())
            {
                List<GridColumnDTO> curCols = new GridCommonAppService().
                                   LoadGridColumns("OOGrid", "OO", "1001", standard);
                if (curCols != null && curCols.Count > 0)
                {
                    foreach (DataColumn column in dt.Columns)
                    {

                        string fieldName = column.ColumnName.Trim();
                        // Matching is case-sensitive here, unlike the case-insensitive matching in
                        // FilterExportCols.
                        var title = curCols.Where(a => a.@field == fieldName).Select(a => a.title).FirstOrDefault();
                        column.ColumnName = string.IsNullOrWhiteSpace(title) ? fieldName : title;
                    }
                }
                // Runs after retitling, so valid_price only gets this caption when the layout gave
                // it no title of its own.
                if (dt.Columns.Contains("valid_price"))
                {
                    dt.Columns["valid_price"].ColumnName = "单   价";
                }
            }
        }

        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            if (data["gridFlag"] != null)
            {
                string girdFlag = data["gridFlag"].ToObject<string>();
                // The grid sheet type is the first two characters of the sheet number; a sheet
                // number shorter than two characters throws ArgumentOutOfRangeException.
                string curSheetType = sheetNo.Substring(0, 2);
                GridCommonAppService service = new GridCommonAppService();
                string gridPattern = data["gridPattern"] == null ? string.Empty :
                    data["gridPattern"].ToObject<string>();
                List<GridColumnDTO> curCols = service.LoadGridColumns(girdFlag,
                    curSheetType, CurrentOperId, gridPattern);
                // Names are gathered first and removed after the loop, because removing columns
                // while indexing through them would skip the column after each removal.
                List<string> delCols = new List<string>();

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // valid_price survives when the layout has a price column, standing in for it;
                    // every other column is kept only if the layout has a field of the same name
                    // ignoring case.
                    if (curCols.Any(p => p.field.ToLower() == "price") &&
                        dt.Columns[i].ColumnName.ToLower() == "valid_price")
                    {
                        continue;
                    }
                    else if (curCols.Count(t => t.field.ToLower() == dt.Columns[i].ColumnName.ToLower())
                        == 0)
                    {
                        delCols.Add(dt.Columns[i].ColumnName);
                    }
                }
                foreach (string col in delCols)
                {
                    dt.Columns.Remove(col);
                }
            }
        }
        #endregion

        protected override void ResumDetailDTO(ref OODetailDTO item)
        {
            base.ResumDetailDTO(ref item);
            // Null price, quantity or sub_amt count as 0. With sale_price 10 and real_qty 3,
            // sale_total is 30; with sub_amt 24, avg_rate is (30 - 24) / 30 = 0.2. A zero total
            // divides by 1 instead, so sub_amt 5 gives -5.
            item.sale_total = item.sale_price.GetValueOrDefault() *
                              item.real_qty.GetValueOrDefault();
            var sale_total = item.sale_total.GetValueOrDefault();
            item.avg_rate = (sale_total -
                            item.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }

        #region 获取DO单号
        /// <summary>
        /// 获取DO单号
        /// </summary>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList(
            [FromBody]JObject data)
        {
            // Failures are reported through success and message, and each missing argument returns
            // at once.
            GridResponseDTO<object> retDTO = new GridResponseDTO<object>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["rows"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "rows");
                    return retDTO;
                }
                if (data["page"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = String.Format(Message.ArgNull, "page");
                    return retDTO;
                }

                // A JSON null in rows or page passes the key check but yields null here, which is
                // handed on as is.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Hyphens are stripped from the search text, so "DO-12" is searched as "DO12".
                query = query.Replace("-", "");
                int totalCount;

                // The sheet type is fixed to "DO" and scoped by the current branch trade type;
                // totalCount comes back as an out value for paging.
                List<object> sheetNoList =
                    this.OOAS.QuerySheetNoList("DO", CurrentBranchTradeType, query, page, rows, out totalCount);

                if (sheetNoList != null && sheetNoList.Count > 0)
                {
                    retDTO.rows.AddRange(sheetNoList);
                }

                retDTO.total = totalCount;
            }
            catch (Exception ex)
            {
                // Any exception from parsing or the query becomes a failed response carrying its
                // message instead of an error status.
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            return retDTO;
        }

        #endregion
    }
}
