/*
 * Serves the Web API endpoints for stock sheets whose trans_no is "JO". It builds on a generic
 * master/detail business controller and overrides its hooks: request filters and sort keys, price
 * completion for item numbers, an extra setting and the columns kept in exports. Calls reach the
 * JOAppService that the constructor hands to the base class. QuickSelectItems is the only endpoint
 * declared here, and it answers with a success flag and message instead of throwing.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class JOController : BaseBusinessController<JOMasterDTO, JODetailDTO, JOOrderDTO, JOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public JOController()
            : base(new JOAppService())
        {
        }

        protected JOAppService JOAS
        {
            get
            {
                // The cast holds only because the constructor gives the base a JOAppService; any
                // other service in BaseAS would throw InvalidCastException here.
                return (JOAppService)BaseAS;
            }
        }

        protected override List<JODetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Builds one detail per item number with only item_no set; repeated item numbers give
            // repeated details. CompletePriceInfo then fills in the rest of each detail in this
            // same list, and the list is returned.
            List<JODetailDTO> retDTO = new List<JODetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new JODetailDTO { item_no = p }));
            JOAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Each JSON key that is present and non-empty adds one predicate; an absent key or
            // empty string adds nothing for that field.
            List<Expression<Func<t_im_sheet_master, bool>>> whereList = new List<Expression<Func<t_im_sheet_master, bool>>>();

            if (data["beginDate"] != null)
            {
                DateTime? bDate = data["beginDate"].ToObject<DateTime?>();
                if (bDate.HasValue)
                {
                    whereList.Add(m => m.oper_date >= bDate);
                }
            }

            if (data["endDate"] != null)
            {
                DateTime? eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // Stretches the end date to 23:59:59 of the same day, so a request ending on a
                    // date at midnight still matches sheets made later that day.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    whereList.Add(m => m.oper_date <= eDate);
                }
            }

            if (data["memo"] != null)
            {
                string memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    whereList.Add(m => m.memo.Contains(memo));
                }
            }

            if (data["sheetNo"] != null)
            {
                string sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    whereList.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }

            if (data["operId"] != null)
            {
                string operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    whereList.Add(m => m.oper_id == operId);
                }
            }

            // Added on every call whatever the input, so only JO sheets are ever matched.
            whereList.Add(m => m.trans_no == "JO");

            if (data["approved"] != null)
            {
                // Upper-casing lets "true", "True" and "TRUE" match alike; a value outside the
                // three cases adds no filter, just as ALL does.
                string approved = data["approved"].ToObject<string>().ToUpper();
                switch (approved)
                {
                    case "ALL":
                        //不需要加任何过滤
                        break;
                    case "TRUE":
                        whereList.Add(m => m.approve_flag == "1");
                        break;
                    case "FALSE":
                        whereList.Add(m => m.approve_flag != "1");
                        break;
                }
            }

            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();

                if (!string.IsNullOrEmpty(branchNo))
                {
                    whereList.Add(m => m.branch_no == branchNo);
                }
            }


            // Operator "1001" sees every branch. Anyone else only gets sheets whose branch_no
            // begins with one of their granted branch numbers, compared on the first four
            // characters (e.g. branch_no "00010203" is checked as "0001").
            if (CurrentOperId != "1001")
            {
                IOperGrantService JOperGrantService = new OperGrantService();
                //获取适合于本单据权限的授权机构
                var grantBra1 = JOperGrantService.GetGrantBranchForSheet1(CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, "0");
                List<string> grantBraList = grantBra1.GrantBranchNoList();
                whereList.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
            }

            return whereList;
        }

        protected override Expression<Func<JOOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<JOOrderDTO, object>> orderByExpression = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Ascending only when order is exactly "asc"; a missing value, "ASC" or anything else
            // gives descending.
            asc = order == "asc";

            // An empty or unknown sort leaves the returned expression null.
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderByExpression = e => e.sheet_no;
                        break;
                    case "approved":
                        orderByExpression = e => new { approved = e.approved };
                        break;
                    case "branch_name":
                        orderByExpression = e => e.branch_name;
                        break;
                    case "oper_date":
                        orderByExpression = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        orderByExpression = e => new { sheet_amt = e.sheet_amt };
                        break;
                }
            }
            return orderByExpression;
        }


        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            base.BuildSubOrderSystemSetting(setting);
            // Runs after the base has filled the settings. JObject.Add throws on a duplicate
            // property name, so the base must not already set queryDayRange.
            setting.Add(new JProperty(("queryDayRange"), (object)(JOAS.QueryDayRange)));
        }

        [HttpPost]
        public override ExportResponseDTO ExportDetail(JObject data)
        {
            // Sets a default grid layout so that FilterExportCols, which does nothing without
            // gridFlag, still trims the columns of exports started here.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "JOGrid");
            }
            return base.ExportDetail(data);
        }


        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            //获取权限                
            if (data["gridFlag"] != null)
            {
                string gridFlag = data["gridFlag"].ToObject<string>();
                // The first two characters of the sheet number choose the grid layout; a sheet
                // number shorter than two characters throws ArgumentOutOfRangeException.
                string para = sheetNo.Substring(0, 2);

                GridCommonAppService gcAS = new GridCommonAppService();
                // Column layout for this grid, sheet prefix and current operator; only the columns
                // it lists stay in the export.
                List<EVMETOR.ESHOP5.Application.GridColumnDTO> colList = gcAS.LoadGridColumns(gridFlag, para, CurrentOperId, null);

                List<string> nonExistCols = new List<string>();

                // Names are gathered first and removed afterwards, because removing columns inside
                // this index loop would shift the later columns and skip some.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // A layout field "price" keeps the table's valid_price column,
                    // case-insensitively: a layout with "Price" keeps "VALID_PRICE".
                    if (colList.Any(p => p.field.ToLower() == "price" && dt.Columns[i].ColumnName.ToLower() == "valid_price")) continue;

                    // Column names are compared without regard to case; a column with no matching
                    // field is marked for removal.
                    if (colList.Where(t => t.field.ToLower() == dt.Columns[i].ColumnName.ToLower()).Count() == 0)
                    {
                        nonExistCols.Add(dt.Columns[i].ColumnName);
                    }
                }

                foreach (string col in nonExistCols)
                {
                    dt.Columns.Remove(col);
                }
            }
        }




        #region 主从表模式的公共方法 

        [HttpPost]
        public GridResponseDTO<JOItemDTO> QuickSelectItems([FromBody]JObject data)
        {
            GridResponseDTO<JOItemDTO> response = new GridResponseDTO<JOItemDTO>();

            try
            {
                // Each required key that is missing ends the call at once with success false and a
                // message naming that key.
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

                if (data["stockQtyGreaterThanZero"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "stockQtyGreaterThanZero");
                    return response;
                }

                int? pageSize = null;
                int? pageIndex = null;

                //查询本地库存， 前端不做分页，直接查询【前端做GRID查询的按钮根本无法调用到】

                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // Paging stays null when loadAll is true, so the service is asked for every row.
                pageSize = loadAll ? null : pageSize;
                pageIndex = loadAll ? null : pageIndex;

                // Sort is fixed to "cls" with an empty order; only branchNo comes from the
                // request.
                string order = "",      
                    sort = "cls", 
                    branchNo = data["branchNo"].ToObject<string>();
                Dictionary<string, object> dicParams = CreateQueryParamDic(data);
                int total = 0;
                // total comes back through the out parameter; "Standard" is passed to the service
                // unchanged.
                var rows = BusAS.LoadSelectItems(sort, order, branchNo, dicParams, this.CurrentOperId, this.CurrentBranchNo, pageIndex, pageSize, out total, "Standard");

                if (loadAll)
                {
                    // With loadAll the count is taken from the rows returned, not from the out
                    // value.
                    total = rows.Count;
                }

                // When no rows come back, rows stays empty and total is left as it was.
                if (rows != null && rows.Count > 0)
                {
                    response.rows.AddRange(rows);
                    response.total = total;
                }

                return response;
            }
            catch (Exception ex)
            {
                // Any exception becomes success false carrying the exception's message, so the
                // caller gets the same response shape as for a missing argument.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }


        #endregion
    }
}
