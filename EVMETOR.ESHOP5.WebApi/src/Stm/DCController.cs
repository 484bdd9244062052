/*
 * Serves a Web API for sheets stored as t_im_sheet_master and t_im_sheet_detail rows whose
 * trans_no is "DC". It plugs into a generic base controller by overriding its hooks: filter
 * predicates and a sort selector built from a JSON query, price completion for item numbers, extra
 * order settings, and export column pruning. It also adds a quick-select endpoint for items. All
 * of these share the DCAppService passed to the base constructor, which DCAS reads back.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// The generic arguments bind the base controller to these DTOs and entities, so the filters
    /// below are written against t_im_sheet_master.
    /// </summary>
    public class DCController : BaseBusinessController<DCMasterDTO, DCDetailDTO, DCOrderDTO, DCItemDTO, Application.Core.BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Each controller instance creates its own DCAppService and hands it to the base, which
        /// stores it as BaseAS.
        /// </summary>
        public DCController()
            : base(new DCAppService())
        {

        }

        protected DCAppService DCAS
        {
            get
            {
                // The cast relies on the constructor having supplied a DCAppService as BaseAS.
                return (DCAppService)this.BaseAS;
            }
        }

        protected override List<DCDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // 根据出库门店，查询有效售价

            List<DCDetailDTO> retDTO = new List<DCDetailDTO>();
            // One DTO is made per item number, holding only item_no, so the result keeps the order
            // of itemNos and repeats any duplicates.
            itemNos.ForEach(p => retDTO.Add(new DCDetailDTO { item_no = p }));
            // CompletePriceInfo fills the price fields of these DTOs in place, using the outgoing
            // branch and the query parameters.
            DCAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;
        }

        protected override List<System.Linq.Expressions.Expression<Func<Entity.t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Each filter becomes a separate predicate in the list. A key that is absent, JSON
            // null or an empty string adds nothing.
            List<System.Linq.Expressions.Expression<Func<Entity.t_im_sheet_master, bool>>> result = new List<System.Linq.Expressions.Expression<Func<Entity.t_im_sheet_master, bool>>>();

            #region 日期查询
            // A token that is present but JSON null converts to a null DateTime?, hence the second
            // null check.
            if (data["beginDate"] != null)
            {
                var bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate != null)
                {
                    result.Add(m => m.oper_date >= bDate);
                }
            }
            if (data["endDate"] != null)
            {
                var eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate != null)
                {
                    // Moves the end to 23:59:59 of the same day when the value has no time part,
                    // so records at any second of that day match.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    result.Add(m => m.oper_date <= eDate);
                }
            }

            #endregion

            #region 备注
            if (data["memo"] != null)
            {
                var memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    // Memo and sheet number use substring matching, while the operator below must
                    // match exactly.
                    result.Add(m => m.memo.Contains(memo));
                }
            }
            #endregion

            #region 单号
            if (data["sheetNo"] != null)
            {
                var sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    result.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }

            #endregion

            #region 操作员
            if (data["operId"] != null)
            {
                var operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    result.Add(m => m.oper_id == operId);
                }
            }
            #endregion

            #region 单据类型
            // Added unconditionally, so only DC sheets are returned whatever the request holds.
            result.Add(m => m.trans_no == "DC");
            #endregion

            #region 审核状态
            if (data["approved"] != null)
            {
                // "ALL" in any letter case adds no filter. "TRUE" keeps rows whose approve_flag is
                // "1", and any other value keeps rows whose flag is not "1".
                var approved = data["approved"].ToObject<string>().ToUpper();
                if (approved != "ALL")
                {
                    result.Add(m => approved == "TRUE" ? m.approve_flag == "1" : m.approve_flag != "1");
                }
            }
            #endregion

            #region 组织机构
            if (data["branchNo"] != null)
            {
                var branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    result.Add(m => m.branch_no == branchNo);
                }
            }

            #region 权限
            // For any operator other than "1001", rows are limited to granted branches. The first
            // four characters of branch_no are compared, so branch_no "000101" matches a granted
            // entry "0001".
            if (CurrentOperId != "1001")
            {
                //数据权限
                IOperGrantService opergrant = new OperGrantService();
                var grantBranch = opergrant.GetGrantBranchForSheet1(CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, "0");
                var grantBraList = grantBranch.GrantBranchNoList();
                result.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
            }

            #endregion

            #endregion

            return result;
        }

        protected override System.Linq.Expressions.Expression<Func<Application.Stm.DCOrderDTO, object>> CreateOrderByExpression(Newtonsoft.Json.Linq.JObject data, out bool asc)
        {
            System.Linq.Expressions.Expression<Func<Application.Stm.DCOrderDTO, object>> result = null;

            var orderField = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";

            // Sorting is ascending only for exactly "asc", so "ASC" or a missing order sorts
            // descending.
            asc = order == "asc";
            if (!string.IsNullOrEmpty(orderField))
            {
                // An unknown or empty sort name leaves the selector null.
                switch (orderField)
                {
                    case "sheet_no":
                        result = w => w.sheet_no;
                        break;
                    case "approved":
                        result = w => w.approved;
                        break;
                    case "branch_name":
                        result = w => w.branch_name;
                        break;
                    case "oper_date":
                        result = w => w.oper_date;
                        break;
                    case "sheet_amt":
                        result = w => w.sheet_amt;
                        break;
                }
            }

            return result;
        }

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);

            // Runs after the base so the client settings also carry the service's query day range.
            setting.Add(new JProperty("queryDayRange", DCAS.QueryDayRange));
        }

        [HttpPost]
        public override ExportResponseDTO ExportDetail(JObject data)
        {
            // Without a gridFlag the export uses the "DCGrid" layout, which FilterExportCols then
            // reads. A value sent by the caller is kept.
            if (data["gridFlag"] == null)
            {
                //数据导出时，显示商品售价
                data.Add("gridFlag", "DCGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 过滤掉不需要导出的列
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dt"></param>
        protected override void FilterExportCols(JObject data, string sheetNo, System.Data.DataTable dt)
        {
            // With no gridFlag the table is exported with every column.
            if (data["gridFlag"] != null)
            {
                var gridFlag = data["gridFlag"].ToObject<string>();
                // The first two characters of the sheet number select the sheet type whose grid
                // layout is loaded.
                var sheetType = sheetNo.Substring(0, 2);

                var gridCommonAS = new GridCommonAppService();
                var gridColumns = gridCommonAS.LoadGridColumns(gridFlag, sheetType, CurrentOperId, null);

                //需要过滤掉的列
                var excludeGridColumns = new List<string>
                {

                };
                //判断是否需要保留售价列
                bool needExportPrice = gridColumns.Any(p =>
                {
                    return p.field.ToLower() == "price";
                });
                // A column is dropped when no grid column has the same field name, ignoring case.
                // valid_price is kept whenever the grid shows a "price" column, even though the
                // names differ.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (needExportPrice && dt.Columns[i].ColumnName.ToLower() == "valid_price")
                    {
                        //不需要过滤
                        continue;
                    }
                    if (!gridColumns.Any(p =>
                    {
                        return p.field.ToLower() == dt.Columns[i].ColumnName.ToLower();

                    }))
                    {
                        //需要过滤
                        excludeGridColumns.Add(dt.Columns[i].ColumnName);
                    }
                }
                // Removal happens after the scan because deleting inside the indexed loop would
                // shift later columns and skip some of them.
                foreach (var c in excludeGridColumns)
                {
                    dt.Columns.Remove(c);
                }
            }
        }

        /// <summary>
        /// 快速选取入库商品信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<DCItemDTO> QuickSelectItems([FromBody]JObject data)
        {
            // Problems are reported through success and message on the response, not by throwing.
            var result = new GridResponseDTO<DCItemDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // branchNo and stockQtyGreaterThanZero must be present. The second is only checked
                // here and reaches the service through queryParams.
                if (data["branchNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "branchNo");
                    return result;
                }
                if (data["stockQtyGreaterThanZero"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "stockQtyGreaterThanZero");
                    return result;
                }

                int? pageIndex = null;
                int? pageSize = null;

                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    pageIndex = null;
                    pageSize = null;
                }
                var sortField = "";
                // The item lookup always uses sort order "cls" and an empty sort field, whatever
                // the request contains.
                var sortOrder = "cls";
                var branchNo = data["branchNo"].ToObject<string>(); ;
                var queryParams = CreateQueryParamDic(data);

                //入库查询时一定要读入库的售价
                var gridFlag = "Standard";
                int totalCount = 0;
                // pageIndex and pageSize are passed as null, and the service reports its own count
                // through totalCount.
                var dtoList = BusAS.LoadSelectItems(sortOrder, sortField, branchNo, queryParams, CurrentOperId, CurrentBranchNo, pageSize, pageIndex, out totalCount, gridFlag);

                if (loadAll)
                {
                    // When loadAll is set, the total is the number of rows actually returned, not
                    // the count from the service.
                    totalCount = dtoList.Count;
                }
                // A null or empty list leaves rows empty and total at its default.
                if (dtoList != null && dtoList.Count > 0)
                {
                    result.rows.AddRange(dtoList);
                    result.total = totalCount;
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed JSON conversion, is returned as a failed
                // response carrying the exception message.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
    }
}
