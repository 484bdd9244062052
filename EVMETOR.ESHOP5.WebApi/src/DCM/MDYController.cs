/*
 * Serves the DY sheet module over Web API. It narrows the inherited sheet list to masters whose
 * trans_no is "DY", maps grid sort keys to order expressions, and adds endpoints for an
 * image-display setting, a plain order list and a paged import of detail lines. Requests arrive as
 * JObject bodies. Failed validation and exceptions come back as response objects with success
 * false and a message, not as HTTP errors. MQueryOrders combines the CreateWhereExpression and
 * CreateOrderByExpression hooks before calling _sheetAS.GetOrders. ImportFromDY works through the
 * base FSBusAS cast to DYAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    public class MDYController : BaseFSBusinessController<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {

        private IPOSetting _poSet;

        /// <summary>
        /// The base controller receives a new DYAppService, and ImportFromDY later casts FSBusAS
        /// back to that type.
        /// </summary>
        public MDYController()
            : base(new DYAppService())
        {
            _poSet = new POSetting();
        }

        /// <summary>
        /// Builds the export file name by putting the fixed text 要货单 in front of the sheet number,
        /// so "D001" becomes "要货单D001".
        /// </summary>
        public override string ResetFileName(string sheetNo)
        {
            sheetNo = "要货单" + sheetNo;
            return sheetNo;
        }

        /// <summary>
        /// Delegates to a fresh DYAppService and passes the flag "0" whatever isVoucher holds;
        /// ImportFromDY asks the service for the same data with "1".
        /// </summary>
        public override List<object> GetDetailOfBarodesQty(List<DYDetailDTO> detDTOs, string isVoucher = "0")
        {
            return new DYAppService().GetDetailOfBarodesQty(detDTOs, "0");
        }


        /// <summary>
        /// Maps the grid's sort key (sheet_no, branch_name or oper_date) to a member selector; any
        /// other key, or a missing one, yields null. asc is true only when order is exactly "asc",
        /// so an order of "", "ASC" or none gives false.
        /// </summary>
        protected override Expression<Func<DYOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<DYOrderDTO, object>> orderExpression = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = (order == "asc");
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderExpression = e => e.sheet_no;
                        break;
                    case "branch_name":
                        orderExpression = e => e.branch_name;
                        break;
                    case "oper_date":
                        // Like the other keys, this sorts on the bare oper_date value.
                        orderExpression = e => e.oper_date;
                        break;
                    default:
                        break;
                }
            }
            return orderExpression;
        }

        /// <summary>
        /// Adds two filters to the base filters: a fixed trans_no of "DY" and, for a non-empty
        /// searchVal, a match on a sheet number substring or an exact branch number. For example,
        /// "012" finds sheet "DY0120" and also branch "012".
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            List<Expression<Func<t_pm_sheet_master, bool>>> where = base.CreateWhereExpression(data);
            where.Add(m => m.trans_no == "DY");
            if (data["searchVal"] != null)
            {
                string searchVal = data["searchVal"].ToObject<string>();
                if (!string.IsNullOrEmpty(searchVal))
                {
                    where.Add(m => m.sheet_no.Contains(searchVal) || m.branch_no == searchVal);
                }
            }

            return where;
        }

        /// <summary>
        /// Exposes the M_DY_SHOW_IMG system setting to the client as a plain string; the "0" is
        /// handed through to GetSystemValByVarId.
        /// </summary>
        [HttpGet]
        public string QueryDYShowImg()
        {
            return _sheetAS.GetSystemValByVarId("M_DY_SHOW_IMG", "0");
        }

        /// <summary>
        /// Returns order rows filtered by CreateWhereExpression and ordered by
        /// CreateOrderByExpression. A null body returns an ArgNull message naming "data", and any
        /// exception becomes success false with its message.
        /// </summary>
        [HttpPost]
        public QueryListResponseDTO<DYOrderDTO> MQueryOrders([FromBody]JObject data)
        {
            QueryListResponseDTO<DYOrderDTO> result = new QueryListResponseDTO<DYOrderDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                List<Expression<Func<t_pm_sheet_master, bool>>> where = CreateWhereExpression(data);

                bool asc;
                Expression<Func<DYOrderDTO, object>> orderExpress = CreateOrderByExpression(data, out asc);
                int totalCount;
                List<DYOrderDTO> temp = _sheetAS.GetOrders(where, null, null, orderExpress, asc, out totalCount);
                result.data.AddRange(temp);
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Loads detail lines for import from a DY sheet. It checks the required keys in a fixed
        /// order (data, sheetNo, rows, page, gridPattern), so the message names the first one
        /// missing. It then fetches a page of lines, converts them to the requested grid pattern,
        /// re-sorts them and attaches a footer.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<DYDetailDTO> ImportFromDY([FromBody]JObject data)
        {
            GridResponseDTO<DYDetailDTO> result = new GridResponseDTO<DYDetailDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["sheetNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sheetNo");
                    return result;
                }
                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }
                if (data["page"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "page");
                    return result;
                }
                if (data["gridPattern"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "gridPattern");
                    return result;
                }

                string branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }
                string sheetNo = data["sheetNo"].ToObject<string>();
                // rows and page must exist as keys, but their values may still be JSON null, which
                // gives a null int?; loadAll below forces both to null.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string gridPatternStr = data["gridPattern"].ToObject<string>();
                GridPattern gridPattern;
                // Enum.TryParse accepts a GridPattern member name or a numeric string; any other
                // text ends the request here with a failure.
                if (!Enum.TryParse(gridPatternStr,out gridPattern))
                {
                    result.success = false;
                    result.message = string.Format("gridPattern类型无效！");
                    return result;
                }
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }

                string sortName = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                string order = data["order"] != null ? data["order"].ToObject<string>() : null;
                // Unlike CreateOrderByExpression, this defaults to ascending. asc turns false only
                // when a sort name is given and order is exactly "desc". For example, a sort name
                // with order "" stays ascending here, where the other method would give false.
                bool asc = true;
                if (!string.IsNullOrEmpty(sortName) && order == "desc")
                {
                    asc = false;
                }
                Dictionary<string, object> queryData = this.CreateQueryParamDic(data);

                // The cast throws InvalidCastException if FSBusAS is not a DYAppService; the catch
                // below reports that as a failed response.
                DYAppService appService = (DYAppService)this.FSBusAS;
                int totalCount = 0;

                List<DYDetailDTO> detDTOs = appService.ImportFromDY(queryData, sheetNo, branchNo, page, rows, sortName, asc, out totalCount);
                // The service sorts and pages first. After the lines are converted from the raw
                // pattern string, ReSortDetail applies sortName and asc again using the parsed
                // GridPattern.
                List<DYDetailDTO> detVOs = this.CovertDetailDTOsForGridPattern(detDTOs, gridPatternStr, false);
                detVOs = ReSortDetail(detVOs, gridPattern, sortName, asc);
                //加载全部时返回总数，否则，前台的分页数会出现问题。用此总数用来判断                
                if (loadAll)
                {
                    // With loadAll set, the service's count is replaced by the list length, so 37
                    // lines loaded report a total of 37.
                    totalCount = detVOs.Count;
                }
                if (detVOs.Count > 0)
                {
                    result.rows.AddRange(detVOs);
                    // Barcode quantities are fetched only when systype is "MP" (surrounding spaces
                    // ignored) and lines exist. They are stored in otherInfo only when the list is
                    // non-empty.
                    bool isMp = data["systype"] != null && data["systype"].ToString().Trim() == "MP";
                    if (isMp)
                    {
                        var barodesqty = appService.GetDetailOfBarodesQty(detVOs, "1");
                        if (barodesqty != null && barodesqty.Count > 0)
                        {
                            result.otherInfo = barodesqty;
                        }
                    }
                }
                result.total = totalCount;

                //表尾计算
                List<DYDetailDTO> footerDTO = _sheetAS.GetFooterDTO(detVOs);
                result.footer.AddRange(footerDTO);
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }




    }
}
