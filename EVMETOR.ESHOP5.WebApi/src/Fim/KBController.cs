/*
 * Serves the KB sheet endpoints of the Web API on top of the generic business controller, which is
 * given a KBAppService at construction and reached again through a typed property. List queries
 * are narrowed by approval state, supplier, branch and the supermarket supplier list, and sort
 * keys from the request are mapped to order expressions. Other actions return supplier details,
 * import voucher order lines, fill price data for item numbers and reroute the detail and item
 * exports. ExportSheet loads one sheet's header and lines, reshapes the lines to the operator's
 * grid column settings and writes an .xls file under ExportFiles, returning its relative path.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// Controller for KB sheets; the type arguments tie the base controller's generic actions to
    /// the KB DTOs and the t_kb_sheet_master and t_kb_sheet_detail entities.
    /// </summary>
    public class KBController : BaseBusinessController<KBMasterDTO, KBDetailDTO, KBOrderDTO, KBItemDTO, BaseBarcodeQtyDTO, t_kb_sheet_master, t_kb_sheet_detail>
    {
        /// <summary>
        /// The service instance handed to the base becomes BaseAS, which HBSRV casts back.
        /// </summary>
        public KBController()
            : base(new KBAppService())
        {
        }

        /// <summary>
        /// The cast holds because the constructor always passes a KBAppService; it gives access to
        /// members that only the KB service has.
        /// </summary>
        protected KBAppService HBSRV
        {
            get { return (KBAppService)BaseAS; }
        }

        /// <summary>
        /// Adds KB-specific filters to the base conditions; each one is added only when its request
        /// field is present and usable.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_kb_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            //默认where条件集合
            List<System.Linq.Expressions.Expression<Func<t_kb_sheet_master, bool>>> whereExpressions = base.CreateWhereExpression(data);

            bool blApproved;
            // Boolean.TryParse accepts only "true" or "false", in any letter case; any other value
            // adds no approval filter.
            if (data["approved"] != null && Boolean.TryParse(data["approved"].ToString(), out blApproved))
            {
                if (blApproved)
                {
                    // An approve_flag of "1" counts as approved, and any other value counts as not
                    // approved.
                    whereExpressions.Add(x => x.approve_flag == "1");
                }
                else
                {
                    whereExpressions.Add(x => x.approve_flag != "1");
                }
            }

            //供应商编号
            if (data["customerNo"] != null)
            {
                // The request key customerNo filters on supcust_no; an empty string adds no
                // filter.
                string customerNo = data["customerNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(customerNo))
                {
                    whereExpressions.Add(m => m.supcust_no == customerNo);
                }
            }

            //业务单位
            if (data["branch_no"] != null)
            {
                string branch_no = data["branch_no"].ToObject<string>();
                if (!string.IsNullOrEmpty(branch_no))
                {
                    whereExpressions.Add(m => m.branch_no == branch_no);
                }
            }

            //极配超市供应商
            var supplierNo = SupermarketWhereExpression();
            // The helper's result is used as a list of supplier numbers; null or empty leaves the
            // supplier set unrestricted.
            if (supplierNo != null && supplierNo.Count > 0)
            {
                whereExpressions.Add(f => supplierNo.Contains(f.supcust_no));
            }
            return whereExpressions;
        }

        protected override System.Linq.Expressions.Expression<Func<KBOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            System.Linq.Expressions.Expression<Func<KBOrderDTO, object>> orderBy = null;
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact lowercase "asc" gives ascending order; a missing or different value
            // sorts descending.
            asc = order == "asc";

            // A missing or unrecognised sort key returns null, leaving the ordering to the caller.
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "approved":
                        orderBy = e => new { approved = e.approved };
                        break;
                    case "sup_name":
                        // The client key sup_name maps to the supcust_name property.
                        orderBy = e => e.supcust_name;
                        break;
                    case "oper_name":
                        orderBy = e => e.oper_name;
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
        /// 获取供应商信息，账期信息等等
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<t_bd_supcust_info> QuerySupinfo([FromBody]JObject data)
        {
            // Looks up one supplier record by supplier number for the client.
            QueryOneResponseDTO<t_bd_supcust_info> ret = new QueryOneResponseDTO<t_bd_supcust_info>();

            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }


                // Only a missing key is rejected; an empty supcust_no is still passed to the
                // lookup.
                if (data["supcust_no"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "supcust_no");
                    return ret;
                }

                ISupplyService supplyService = new SupplyService();
                string supcust_no = data["supcust_no"].ToObject<string>();
                // success is not set on this path, so it keeps the DTO's default value.
                ret.data = supplyService.GetSupply(supcust_no);

                return ret;
            }
            catch (Exception ex)
            {
                // Any exception from the lookup is returned as a failed response that carries the
                // exception message and no data.
                ret.success = false;
                ret.message = ex.Message;
                ret.data = null;

                return ret;
            }
        }

        /// <summary>
        /// Loads the lines of an existing voucher so the client can copy them into a KB sheet; both
        /// voucherNo and branchNo must be present.
        /// </summary>
        public override QueryListResponseDTO<KBDetailDTO> ImportVoucherOrderDetails([FromBody]JObject data)
        {
            QueryListResponseDTO<KBDetailDTO> retDTO = new QueryListResponseDTO<KBDetailDTO>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }

                if (data["voucherNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "voucherNo");
                    return retDTO;
                }

                if (data["branchNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }

                string branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }

                string voucherNo = data["voucherNo"].ToObject<string>();
                int row;
                List<KBDetailDTO> detailRet = new List<KBDetailDTO>();
                // The two nulls are passed for the service's optional arguments, and the row count
                // returned through row is not used.
                detailRet = this.HBSRV.ImportVoucherOrderDetails(voucherNo, branchNo, null, null, out row);
                if (detailRet.Count > 0)
                {
                    // The lines found are appended to the response's data list; when there are
                    // none, the response still reports no error.
                    retDTO.data.AddRange(detailRet);
                }
                return retDTO;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }

        /// <summary>
        /// Builds one detail per item number, holding only item_no, then lets the service fill
        /// price fields on those same objects; a duplicate item number yields a duplicate row and
        /// an empty list returns an empty result.
        /// </summary>
        protected override List<KBDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            List<KBDetailDTO> retDTO = new List<KBDetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new KBDetailDTO() { item_no = p }));

            this.HBSRV.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;
        }

        public override ExportResponseDTO ExportDetail(JObject data)
        {
            // Hands the detail export to the base class's item-number export.
            return base.ExportItemNo(data);
        }

        public override ExportResponseDTO ExportItemNo(JObject data)
        {
            ////获取用户自定义表格列
            if (data["gridFlag"] == null)
            {
                // When the client sends no grid flag, "POGrid" is used to pick the user's column
                // layout; the request object is changed in place before the base export reads it.
                data.Add("gridFlag", "POGrid");
            }
            return base.ExportDetail(data);
        }

        public override ExportResponseDTO ExportSheet([FromBody]JObject data)
        {
            // sheetNo and flag are read straight from the request; the flag picks which grid
            // column settings shape the export.
            string sheetNo = data["sheetNo"].ToString();
            string gridFlag = data["flag"].ToObject<string>();
            string path = string.Empty;
            ExportResponseDTO exportRet = new ExportResponseDTO();

            if (string.IsNullOrEmpty(sheetNo))
            {
                exportRet.success = false;
                exportRet.filePath = string.Empty;
                exportRet.message = string.Format(Message.ArgNull, "sheetNo");
                return exportRet;
            }

            if (string.IsNullOrEmpty(gridFlag))
            {
                exportRet.success = false;
                exportRet.filePath = string.Empty;
                exportRet.message = string.Format(Message.ArgNull, "flag");
                return exportRet;
            }

            // The trimmed sheet number is used for both queries, and the same trimmed value later
            // names the file.
            List<KBMasterDTO> mainRets = this.BusAS.GetMasterDTOBySheetNo(sheetNo.Trim());
            List<KBDetailDTO> detailRets = this.BusAS.GetDetailDTOBySheetNo(sheetNo.Trim());
            DataTable mainDataTable = mainRets.ToDataTable();
            if (mainDataTable.Rows.Count == 0)
            {
                exportRet.success = false;
                exportRet.filePath = string.Empty;
                exportRet.message = "没有查询到单据头数据";
                return exportRet;
            }
            // Header values come only from the first master row and are keyed by column name for
            // the workbook header.
            Dictionary<string, string> mainStr = new Dictionary<string, string>();
            foreach (DataColumn mainCol in mainDataTable.Columns)
            {
                // start_date and end_date are reduced to yyyy-MM-dd; a value that does not parse
                // as a date, such as an empty cell, is written as its raw text instead.
                if (mainCol.ColumnName.ToLower() == "start_date" || mainCol.ColumnName.ToLower() == "end_date")
                {
                    try
                    {
                        mainStr.Add(mainCol.ColumnName, DateTime.Parse(mainDataTable.Rows[0][mainCol.ColumnName].ToString()).ToString("yyyy-MM-dd"));
                    }
                    catch (Exception)
                    {
                        mainStr.Add(mainCol.ColumnName, mainDataTable.Rows[0][mainCol.ColumnName].ToString());
                        continue;
                    }
                }
                else
                {
                    mainStr.Add(mainCol.ColumnName, mainDataTable.Rows[0][mainCol.ColumnName].ToString());
                }
            }

            DataTable detailDataTable = detailRets.ToDataTable();
            if (detailDataTable.Rows.Count == 0)
            {
                exportRet.success = false;
                exportRet.filePath = string.Empty;
                exportRet.message = "没有查询到单据明细数据";
                return exportRet;
            }

            //先创建文件夹
            string root = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(root))
            {
                // The folder is created on first use, and IIS_IUSRS gets Modify rights;
                // ContainerInherit with InheritOnly makes this rule apply to child folders and not
                // to the folder itself.
                DirectoryInfo di = Directory.CreateDirectory(root);
                DirectorySecurity sec = new DirectorySecurity();
                sec.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                di.SetAccessControl(sec);
            }

            // The file name joins the sheet number with a timestamp to the second, so exports of
            // different sheets or at different seconds get distinct files.
            string fileNameWithOutExt = sheetNo.Trim() + "_" + System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            // path is the disk location that is written; relativePath is what the client gets back
            // to fetch the file.
            path = root + @"\" + fileNameWithOutExt + ".xls";
            string relativePath = @"ExportFiles/" + fileNameWithOutExt + ".xls";
            if (mainDataTable.Rows.Count > 0 && detailDataTable.Rows.Count > 0)
            {
                GridCommonAppService gridAS = new GridCommonAppService();
                // The first two characters of the sheet number are taken as the sheet type for the
                // column lookup; a sheet number shorter than two characters makes Substring throw.
                string sheetType = sheetNo.Substring(0, 2);
                // Column settings are specific to the grid flag, the sheet type and the current
                // operator, and without any of them nothing is exported.
                List<GridColumnDTO> rets = gridAS.LoadGridColumns(gridFlag, sheetType, this.CurrentOperId, null);
                if (rets == null || rets.Count <= 0)
                {
                    exportRet.success = false;
                    exportRet.filePath = string.Empty;
                    exportRet.message = "没有查询到单据列设置的数据";
                    return exportRet;
                }

                // The output table keeps the columns and order of the settings; qty, amount, price
                // and rate columns are typed Decimal so they hold numbers rather than text.
                DataTable newTableWithAll = new DataTable();
                foreach (GridColumnDTO dto in rets)
                {
                    DataColumn col = new DataColumn(dto.field);
                    //数量，金额，单价，采购价，换货价，扣率（系统上user_rate），扣点（系统上cust_rate），让入扣点（系统上rebate_rate）这些应该靠右
                    switch (rets.Where(c => c.field == col.ColumnName).Select(c => c.formatter).FirstOrDefault())
                    {
                        case "qty":
                        case "amount":
                        case "price":
                        case "rate":
                            col.DataType = Type.GetType("System.Decimal");
                            break;
                    }
                    newTableWithAll.Columns.Add(col);
                }
                // Each setting's field must also be a column of the detail table, because every
                // cell is read by that name.
                for (int row = 0; row < detailDataTable.Rows.Count; row++)
                {
                    DataRow rNew = newTableWithAll.NewRow();
                    foreach (DataColumn col in newTableWithAll.Columns)
                    {
                        string fmt = (from c in rets where c.field == col.ColumnName select c.formatter).FirstOrDefault();
                        if (fmt != null && !string.IsNullOrEmpty(fmt))
                        {
                            object cellValue;
                            // Cells that have a formatter go through the base conversion first;
                            // cells without one are copied unchanged.
                            GetConvertToFmtInfo(fmt, detailDataTable.Rows[row][col.ColumnName], out cellValue);
                            switch (fmt)
                            {
                                //数量，金额，单价，采购价，换货价，扣率（系统上user_rate），扣点（系统上cust_rate），让入扣点（系统上rebate_rate）这些应该靠右
                                case "qty":
                                case "amount":
                                case "price":
                                case "rate":
                                    // Numeric formats are parsed to double; text that does not
                                    // parse becomes 0, while a null result stays null.
                                    double tmp = 0;
                                    if (cellValue != null)
                                    {
                                        double.TryParse(cellValue.ToString(), out tmp);
                                        cellValue = tmp;
                                    }
                                    break;
                            }

                            rNew[col.ColumnName] = cellValue;
                        }
                        else
                        {
                            rNew[col.ColumnName] = detailDataTable.Rows[row][col.ColumnName];
                        }
                    }

                    if (rNew != null)
                    {
                        newTableWithAll.Rows.Add(rNew);
                    }
                }

                List<ExcelColumn> excelColumns = new List<ExcelColumn>();
                foreach (GridColumnDTO dto in rets)
                {
                    // The columns are renamed to their display titles only after all rows are
                    // filled, because the filling loop looks columns up by field name; two
                    // settings with the same title would make the rename throw.
                    newTableWithAll.Columns[dto.field].ColumnName = dto.title;
                    ExcelColumn excel = new ExcelColumn();
                    excel.title = dto.title;
                    excel.field = dto.field;
                    excel.formatter = dto.formatter;
                    excel.orderIndex = dto.orderIndex;
                    excelColumns.Add(excel);
                }
                Dictionary<string, string> dict = new Dictionary<string, string>();
                // The style dictionary from the base class goes to the Excel writer together with
                // the header values, the reshaped table and the column list.
                dict = base.CreateExcelColumnStyleDic();
                ExcelHelper.GenerateExcel(mainStr, newTableWithAll, excelColumns, dict, path);
                exportRet.success = true;
                // On success the caller receives the path relative to the site root, using forward
                // slashes.
                exportRet.filePath = relativePath;
                exportRet.message = string.Empty;
                return exportRet;
            }
            else
            {
                exportRet.success = false;
                exportRet.filePath = string.Empty;
                exportRet.message = "没有查询到任何数据";
                return exportRet;
            }
        }
    }
}
