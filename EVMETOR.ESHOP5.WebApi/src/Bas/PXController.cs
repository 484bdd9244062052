/*
 * Serves the Web API for price-adjustment sheets (调价单) on top of the generic sheet base
 * controller. It overrides filtering, saving, approving, detail paging, batch querying,
 * print-column loading and front-end settings. Most actions check the posted JObject key by key,
 * call the PXAppService reached through PXAS (or the base _sheetAS and BaseAS services), and wrap
 * the result or an exception message in a response DTO with success and message fields. The Excel
 * exports turn the sheet's master and detail DTOs into DataTables, rename and type the columns
 * from grid column settings, write .xls files under ~/ExportFiles and return a site-relative path.
 * Import runs either in one step through ImportItemNo, or in two steps: UploadFile reads the
 * file's columns, then ImportData applies a column mapping. Operator, branch and area come from
 * base-class properties such as CurrentOperId and CurrentBranchNo; LoadSelectItems and GetItems
 * even overwrite the posted branchNo with CurrentBranchNo.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.WebApi.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Security.AccessControl;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    /// <summary>
    /// 调价单
    /// </summary>
    public class PXController : BaseSheetController<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        /// <summary>
        /// Grid column settings service that only ExportDetail uses, to turn detail field names
        /// into display titles. It is created once per controller instance in the constructor;
        /// ExportSheet creates its own instance instead.
        /// </summary>
        GridCommonAppService _gridAS;

        /// <summary>
        /// Hands a new PXAppService to the base controller. PXAS below depends on this, because it
        /// casts the base service back to that type.
        /// </summary>
        public PXController() : base(new PXAppService())
        {
            _gridAS = new GridCommonAppService();
        }

        #region 私有属性区域

        /// <summary>
        /// Typed view of BaseAS for calls that only PXAppService offers. The cast throws
        /// InvalidCastException if BaseAS holds any other service type.
        /// </summary>
        private PXAppService PXAS
        {
            get { return (PXAppService)BaseAS; }
        }

        #endregion

        [HttpGet]
        [HttpPost]
        public JObject StopSheet(string name)
        {
            return null;
        }

        #region 逻辑校验

        protected override Expression<Func<PXOrderDTO, object>> CreateOrderByExpression(JObject data, out Boolean asc)
        {
            // asc is an out parameter, so it must be set before returning; false asks the base
            // query for the descending direction together with the identity selector returned
            // here.
            asc = false;
            return x => x;
        }

        [HttpPost]
        public ExportResponseDTO ExportItemNo([FromBody]JObject data)
        {
            // sheetNo must be present in the body. A missing key makes the JObject indexer return
            // null, ToString then throws, and nothing in this method catches it.
            string sheetNo = data["sheetNo"].ToString();

            string filePath = string.Empty;
            string returnMessage = string.Empty;

            ExportResponseDTO returnDTO = new ExportResponseDTO();


            // The service performs the whole export and reports back through the two ref strings.
            // On true, filePath holds the relative path to return; on false, returnMessage carries
            // the reason and any path is dropped.
            bool dealResult = PXAS.DealExportItemNoData(sheetNo, ref filePath, ref returnMessage);
            if (!dealResult)
            {
                returnDTO.success = false;
                returnDTO.filePath = string.Empty;
                returnDTO.message = returnMessage;
                return returnDTO;
            }
            returnDTO.success = true;
            returnDTO.filePath = filePath;
            returnDTO.message = string.Empty;
            return returnDTO;
        }

        /// <summary>
        /// 导出明细数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // Exports only the detail rows of one sheet as a flat .xls. Headers come from the
            // PXGrid layout loaded with the fixed operator id "1001" and Standard mode, followed
            // by hard-coded Chinese titles, so the current operator's layout and formatters play
            // no part.
            string sheetNo = data["sheetNo"].ToString();
            string returnfilePath = string.Empty;
            string returnMessage = string.Empty;

            ExportResponseDTO returnDTO = new ExportResponseDTO();

            DataTable dataDetail = new DataTable();
            var listDetailDTO = PXAS.GetExcelDetailsBySheetNo(sheetNo);
            var dealResult = true;
            // Merging into the empty DataTable copies both the schema and the rows of the
            // converted DTO list, so dataDetail holds one row per detail that
            // GetExcelDetailsBySheetNo returned.
            dataDetail.Merge(listDetailDTO.ToDataTable<PXDetailDTO>());

            if (!dealResult)
            {
                returnDTO.success = false;
                returnDTO.filePath = string.Empty;
                returnDTO.message = returnMessage;
                return returnDTO;
            }

            // An unknown or empty sheet yields no rows and returns here, before any directory or
            // file is created.
            if (dataDetail.Rows.Count == 0)
            {
                returnDTO.success = false;
                returnDTO.filePath = string.Empty;
                returnDTO.message = "没有查询到任何数据";
                return returnDTO;
            }

            //单据名称
            string fileName = "调价单";
            //如果单号不为空
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                // Path.GetFileName keeps only the text after the last directory separator. For
                // example, a trimmed sheet number "a\PX01" contributes just "PX01", giving the
                // prefix "调价单PX01_".
                fileName = fileName + Path.GetFileName(sheetNo.Trim()) + "_";
            }
            // The finished name is prefix, "ItemDetails_", a yyyy-MM-dd_HHmmss timestamp and
            // ".xls". With a blank sheet number the prefix stays "调价单", so the name begins
            // "调价单ItemDetails_".
            fileName = fileName + "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";

            // HttpContext.Current is null outside an ASP.NET request context, so this export only
            // works while the action runs in the web-hosted pipeline.
            string serverPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(serverPath))
            {
                // The folder is created on the first export. It gets an Allow rule granting Modify
                // to IIS_IUSRS; with ContainerInherit combined with InheritOnly, that rule is
                // inherited by subfolders rather than applied to the folder itself.
                DirectoryInfo DictoryInfo = Directory.CreateDirectory(serverPath);
                DirectorySecurity Directorysecurity = new DirectorySecurity();
                Directorysecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                DictoryInfo.SetAccessControl(Directorysecurity);
            }
            string absDir = serverPath;
            // absPath is where the workbook is written on disk. returnfilePath is the
            // site-relative form sent back to the client, for example
            // "ExportFiles/调价单PX01_ItemDetails_" plus timestamp and ".xls".
            string absPath = absDir + "\\" + fileName;
            returnfilePath = "ExportFiles/" + fileName;


            //根据列配置的数据转换列名
            List<GridColumnDTO> colGridList = _gridAS.LoadGridColumns("PXGrid", "PX", "1001", "Standard");
            _gridAS.LoadGridColumns("CRGrid", "CR", "1001", "Detail");
            // Each detail column takes the title of the first grid setting whose field equals its
            // trimmed name. The field name stays when no setting matches or the title is blank;
            // for example, a setting with field "item_no" and title "Code" renames item_no to
            // Code.
            if (colGridList != null && colGridList.Count > 0)
            {
                foreach (DataColumn col in dataDetail.Columns)
                {
                    string colField = col.ColumnName.Trim();
                    string colTitle = colGridList
                        .Where(a => a.field == colField)
                        .Select(a => a.title)
                        .FirstOrDefault();
                    col.ColumnName = string.IsNullOrWhiteSpace(colTitle) ? colField : colTitle;
                }
            }

            //移除商品档案的字段
            if (colGridList != null && colGridList.Count > 0)
            {
                string itemColName;
                // Drops the columns pro_code1 through pro_code6, and only when grid settings were
                // found. Because renaming ran first, a pro_codeN column is still found under that
                // name only if no setting gave it a title.
                for (int i = 1; i <= 6; i++)
                {
                    itemColName = "pro_code" + i;
                    if (dataDetail.Columns.Contains(itemColName))
                    {
                        dataDetail.Columns.Remove(itemColName);
                    }
                }
            }

            #region 把已有的列进行转换

            // These fixed renames reach only columns that still carry their field names, meaning
            // those the grid settings left untitled. For example, if a setting titles memo as
            // "Note", Contains("memo") is false here and the column keeps "Note" rather than
            // becoming 备注.
            if (dataDetail.Columns.Contains("isValid"))
            {
                dataDetail.Columns["isValid"].ColumnName = "是否检测";
            }

            if (dataDetail.Columns.Contains("item_rem"))
            {
                dataDetail.Columns["item_rem"].ColumnName = "助记码";
            }

            if (dataDetail.Columns.Contains("item_supcust"))
            {
                dataDetail.Columns["item_supcust"].ColumnName = "第三方编码";
            }

            if (dataDetail.Columns.Contains("memo"))
            {
                dataDetail.Columns["memo"].ColumnName = "备注";
            }

            if (dataDetail.Columns.Contains("item_price"))
            {
                dataDetail.Columns["item_price"].ColumnName = "单   价";
            }

            if (dataDetail.Columns.Contains("spec"))
            {
                dataDetail.Columns["spec"].ColumnName = "规   格";
            }

            if (dataDetail.Columns.Contains("tax"))
            {
                dataDetail.Columns["tax"].ColumnName = "税  率";
            }

            if (dataDetail.Columns.Contains("large_qty"))
            {
                dataDetail.Columns["large_qty"].ColumnName = "箱   数";
            }

            if (dataDetail.Columns.Contains("real_qty"))
            {
                dataDetail.Columns["real_qty"].ColumnName = "数   量";
            }

            if (dataDetail.Columns.Contains("cost_price"))
            {
                dataDetail.Columns["cost_price"].ColumnName = "成本价";
            }

            if (dataDetail.Columns.Contains("sub_amt"))
            {
                dataDetail.Columns["sub_amt"].ColumnName = "费用金额";
            }

            if (dataDetail.Columns.Contains("tax_amt"))
            {
                dataDetail.Columns["tax_amt"].ColumnName = "税额";
            }

            if (dataDetail.Columns.Contains("combine_sta"))
            {
                dataDetail.Columns["combine_sta"].ColumnName = "商品类型";
            }

            if (dataDetail.Columns.Contains("flow_id"))
            {
                dataDetail.Columns["flow_id"].ColumnName = "序列号";
            }

            if (dataDetail.Columns.Contains("row_id"))
            {
                dataDetail.Columns["row_id"].ColumnName = "行  号";
            }

            if (dataDetail.Columns.Contains("sheet_no"))
            {
                dataDetail.Columns["sheet_no"].ColumnName = "单  号";
            }
            #endregion

            // The DataTable extension receives the table with the column names as renamed above.
            // The relative path is returned only after it completes without throwing.
            dataDetail.GenerateExcel(absPath);

            returnDTO.success = true;
            returnDTO.filePath = returnfilePath;
            returnDTO.message = string.Empty;
            return returnDTO;
        }

        #region 导出Excel

        public virtual ExportResponseDTO ExportSheet([FromBody]JObject data)
        {
            // Exports a whole sheet. Master fields come from the first master row, and the detail
            // rows are rebuilt in the column order, titles and formats of the operator's grid
            // layout for the posted flag and the sheet type.
            string sheetNo = data["sheetNo"].ToString();
            // flag must be present as well; a missing key makes ToObject throw before validation.
            // Only empty strings reach the two checks below, and they return ArgNull messages
            // naming the field.
            string flag = data["flag"].ToObject<String>();
            string returnfilePath = string.Empty;
            ExportResponseDTO returnDTO = new ExportResponseDTO();
            //验证数据合法性
            if (string.IsNullOrEmpty(sheetNo))
            {
                returnDTO.success = false;
                returnDTO.filePath = string.Empty;
                returnDTO.message = string.Format(Message.ArgNull, "sheetNo");
                return returnDTO;
            }

            if (string.IsNullOrEmpty(flag))
            {
                returnDTO.success = false;
                returnDTO.filePath = string.Empty;
                returnDTO.message = string.Format(Message.ArgNull, "flag");
                return returnDTO;
            }

            //获取数据
            var listMasterDTO = PXAS.GetMasterBySheetNo(sheetNo.Trim());
            // Both lookups use the trimmed sheet number, so surrounding whitespace in the posted
            // value does not change which sheet is read.
            var listDetailDTO = PXAS.GetExcelDetailsBySheetNo(sheetNo.Trim());


            DataTable dataMaster = listMasterDTO.ToDataTable<PXMasterDTO>();
            // Without a master row the export stops here with no directory created, even though
            // the details were already queried.
            if (dataMaster.Rows.Count == 0)
            {
                returnDTO.success = false;
                returnDTO.filePath = string.Empty;
                returnDTO.message = "没有查询到单据头数据";
                return returnDTO;
            }

            // masterDic maps each master column name to the string form of its value in row 0, for
            // example sheet_no to "PX01". Add never meets a duplicate key, because DataTable
            // column names are unique.
            Dictionary<string, string> masterDic = new Dictionary<string, string>();
            foreach (DataColumn column in dataMaster.Columns)
            {
                masterDic.Add(column.ColumnName, dataMaster.Rows[0][column.ColumnName].ToString());
            }

            DataTable dataDetail = listDetailDTO.ToDataTable<PXDetailDTO>();
            if (dataDetail.Rows.Count == 0)
            {
                returnDTO.success = false;
                returnDTO.filePath = string.Empty;
                returnDTO.message = "没有查询到单据明细数据";
                return returnDTO;
            }

            string serverPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(serverPath))
            {
                DirectoryInfo DictoryInfo = Directory.CreateDirectory(serverPath);
                DirectorySecurity Directorysecurity = new DirectorySecurity();
                Directorysecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                DictoryInfo.SetAccessControl(Directorysecurity);
            }

            // Unlike ExportDetail, the name has no fixed prefix: the sheet number, an underscore,
            // a yyyy-MM-dd_HHmmss timestamp, then ".xls" appended in the next lines.
            string fileName = Path.GetFileName(sheetNo.Trim()) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss");

            string absDir = serverPath;
            string absPath = absDir + "\\" + fileName + ".xls";
            returnfilePath = "ExportFiles/" + fileName + ".xls";

            #region 整单
            //整单

            if (dataMaster.Rows.Count > 0 && dataDetail.Rows.Count > 0)
            {
                // The sheet type is the first two characters of the trimmed sheet number, for
                // example "PX" from "PX0001". A trimmed number shorter than two characters makes
                // Substring throw ArgumentOutOfRangeException, which this method does not catch.
                string filterType = sheetNo.Trim().Substring(0, 2);
                GridCommonAppService grdAS = new GridCommonAppService();
                //获取表格的列
                var gridCols = grdAS.LoadGridColumns(flag, filterType, CurrentOperId);
                // The layout is looked up by flag, sheet type and CurrentOperId. A null or empty
                // result ends the export with an error message instead of a file.
                if (gridCols == null || gridCols.Count <= 0)
                {
                    returnDTO.success = false;
                    returnDTO.filePath = string.Empty;
                    returnDTO.message = "没有查询到单据列设置的数据";
                    return returnDTO;
                }

                DataTable dtSource = new DataTable();
                //重新赋值，用列设置的值为列名
                foreach (GridColumnDTO gridColDTO in gridCols)
                {
                    // dtSource gets one column per grid setting, in the settings' order. Columns
                    // are named by field for now so detail values can be copied by name; titles
                    // replace the names only after all rows are filled.
                    DataColumn col = new DataColumn(gridColDTO.field);
                    var colType = gridCols
                        .Where(c => c.field == col.ColumnName)
                        .Select(c => c.formatter).FirstOrDefault();
                    // The numeric formatters qty, amount, price and rate make the column Decimal,
                    // so the writer gets numbers. Every other formatter leaves the DataColumn at
                    // its default String type.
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
                    // Fields must be unique across the settings, because DataColumnCollection.Add
                    // throws DuplicateNameException when a name repeats.
                    dtSource.Columns.Add(col);
                }
                // Each dtSource column is read from the detail row under the same name, so every
                // grid field must also be a detail column; otherwise the DataRow indexer throws
                // ArgumentException.
                for (int j = 0; j < dataDetail.Rows.Count; j++)
                {
                    DataRow newRow = dtSource.NewRow();
                    foreach (DataColumn col in dtSource.Columns)
                    {
                        var colType = gridCols
                            .Where(c => c.field == col.ColumnName)
                            .Select(c => c.formatter).FirstOrDefault();
                        if (colType != null && !string.IsNullOrEmpty(colType))
                        {
                            // Columns that have a formatter first get their display text from
                            // GetConvertToFmtInfo; columns without one copy the raw detail value
                            // in the else branch.
                            object newValue = "";
                            //转换Fmt格式
                            GetConvertToFmtInfo(colType, dataDetail.Rows[j][col.ColumnName], out newValue);
                            //将数值格式的值再转成数值
                            switch (colType)
                            {
                                case "qty":
                                case "amount":
                                case "price":
                                case "rate":
                                    // Numeric values make a round trip: they are formatted with
                                    // the configured pattern, then parsed back to double, which
                                    // rounds them to the configured precision. For example, if
                                    // QtyFormat were "0.00", 1.236 becomes "1.24" and then 1.24. A
                                    // DBNull cell becomes "", fails TryParse and is stored as 0.
                                    double convertToDoubleVal = 0;
                                    if (newValue != null)
                                    {
                                        double.TryParse(newValue.ToString(), out convertToDoubleVal);
                                        newValue = convertToDoubleVal;
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // Date-type formatters store the formatted string, so dates reach the
                            // String column as text in the system date format.
                            newRow[col.ColumnName] = newValue;
                        }
                        else
                        {
                            newRow[col.ColumnName] = dataDetail.Rows[j][col.ColumnName];
                        }
                    }
                    if (newRow != null)
                    {
                        dtSource.Rows.Add(newRow);
                    }
                }
                //设置导出需要的列数据
                var colListTemp = new List<ExcelColumn>();
                foreach (GridColumnDTO colDTO in gridCols)
                {
                    //改列名
                    dtSource.Columns[colDTO.field].ColumnName = colDTO.title;
                    // The column list carries field, title, formatter and order index to the
                    // writer, alongside colStyle, whose keys are the formatter names.
                    var newCol = new ExcelColumn();
                    newCol.title = colDTO.title;
                    newCol.field = colDTO.field;
                    newCol.formatter = colDTO.formatter;
                    newCol.orderIndex = colDTO.orderIndex;
                    colListTemp.Add(newCol);
                }
                //创建明细样式
                Dictionary<string, string> colStyle = CreateExcelColumnStyleDic();
                // The writer receives the master dictionary, the titled detail table, the column
                // list and the format map together. The relative path goes back to the client only
                // if this call does not throw.
                ExcelHelper.GenerateExcel(masterDic, dtSource, colListTemp, colStyle, absPath);
                returnDTO.success = true;
                returnDTO.filePath = returnfilePath;
                returnDTO.message = string.Empty;
                return returnDTO;
            }
            else
            {
                returnDTO.success = false;
                returnDTO.filePath = string.Empty;
                returnDTO.message = "没有查询到任何数据";
                return returnDTO;
            }
            #endregion
        }

        /// <summary>
        /// 把数据转换成设置的格式
        /// </summary>
        /// <param name="fmt"></param>
        /// <param name="colVal"></param>
        /// <param name="returnColVal"></param>
        public void GetConvertToFmtInfo(string fmt, object colVal, out object returnColVal)
        {
            // Turns one cell into display form by formatter name. qty, amount, price and rate are
            // converted to double and printed with the matching _sheetAS format. date and
            // outOfDate are converted to DateTime and printed with DateFormat. Any other
            // formatter, including null, returns the value unchanged, and DBNull becomes "" for
            // every listed formatter. Convert throws on text it cannot parse, and the exception
            // reaches the caller.
            string retFmt = "";
            returnColVal = "";
            switch (fmt)
            {
                case "qty":
                    retFmt = _sheetAS.QtyFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(retFmt);
                    break;
                case "amount":
                    retFmt = _sheetAS.AmountFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(retFmt);
                    break;
                case "price":
                    retFmt = _sheetAS.PriceFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(retFmt);
                    break;
                case "date":
                    retFmt = _sheetAS.DateFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDateTime(colVal).ToString(retFmt);
                    break;
                case "outOfDate":
                    retFmt = _sheetAS.DateFormat;
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDateTime(colVal).ToString(retFmt);
                    break;
                case "rate":
                    retFmt = _sheetAS.RateFormat;
                    if (colVal != DBNull.Value)
                    {
                        // Rate text has all whitespace removed first, so a stored value such as
                        // "0. 17" converts as 0.17; no other formatter gets this cleanup.
                        string cellVal = System.Text.RegularExpressions.Regex.Replace(colVal.ToString(), @"\s", "");
                        colVal = cellVal;
                    }
                    returnColVal = colVal == DBNull.Value ? "" : Convert.ToDouble(colVal).ToString(retFmt);
                    break;
                default:
                    returnColVal = colVal;
                    break;
            }
        }

        /// <summary>
        /// 创建Excel单元对应的数据格式
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // Keys match formatter names from the grid settings. Six entries take their pattern
            // from _sheetAS, while datetime, percent and dateNotBySetting use fixed patterns
            // whatever the system settings say.
            Dictionary<string, string> colStyle = new Dictionary<string, string>
            {
                {"date",_sheetAS.DateFormat},
                {"datetime","yyyy-MM-dd HH:mm:ss"},
                {"outOfDate",_sheetAS.DateFormat},
                {"qty",_sheetAS.QtyFormat},
                {"amount",_sheetAS.AmountFormat},
                {"price",_sheetAS.PriceFormat},
                {"rate",_sheetAS.RateFormat},
                {"percent","0.00%"},
                {"dateNotBySetting","yyyy-MM-dd"}
            };
            return colStyle;
        }

        #endregion


        #endregion

        #region 重载父类通用方法

        /// <summary>
        /// 创建条件表达式集合
        /// 默认的条件为日期段条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override List<Expression<Func<t_pc_price_flow_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Appends further predicates to the list built by the base. The body must contain both
            // branchNo and approved, because a missing key makes the indexer return null and
            // ToString throw.
            var retList = base.CreateWhereExpression(data);

            //机构号
            var branchno = data["branchNo"].ToString();

            // The branch filter matches branch_flag, not branch_no; an empty branchNo adds no
            // condition.
            if (!string.IsNullOrEmpty(branchno))
            {
                retList.Add(x => x.branch_flag == branchno);
            }


            //查询是否复核
            bool IsApproved;
            // bool.TryParse accepts "true" or "false" in any case. True keeps sheets with
            // approve_flag "1" and false keeps every other value; anything else, such as an empty
            // string, leaves approval unfiltered.
            if (bool.TryParse(data["approved"].ToString(), out IsApproved))
            {
                if (IsApproved)
                {
                    retList.Add(x => x.approve_flag == "1");
                }
                else
                {
                    retList.Add(x => x.approve_flag != "1");
                }
            }

            //设置作业范围条件(做单机构作业范围条件)
            if (CurrentOperId != "1001")
            {
                // Operator "1001" skips this whole block and is limited only by the conditions
                // above. For others, lstBranch starts from branches with trade_type "1", which the
                // comment below links to distribution-centre login; the cases that follow include
                // or exclude these branches.
                var res = new EvmetorRepository();
                var lstBranch = new List<string>();
                var branchList = res.t_bd_branch_info.Where(a => a.trade_type == "1");
                //如果配送中心登陆
                if (CurrentBranchTradeType == "1")
                {
                    //只能直接看到自己的单据
                    branchList = branchList.Where(a => a.branch_no == CurrentBranchNo);
                }
                // Any and ToList each run a query against the repository. When no such branch
                // exists, lstBranch stays empty and every lstBranch.Contains test below is false.
                if (branchList.Any())
                {
                    lstBranch = branchList.ToList().ConvertAll(a => a.branch_no);
                    var bra = res.t_bd_branch_info.Where(a => lstBranch.Contains(a.branch_header));
                    if (bra.Any())
                    {
                        // Adds every branch whose branch_header is one of those centres. For
                        // example, centres C1 and C2, with B1 and B2 headed by C1, give lstBranch
                        // = [C1, C2, B1, B2].
                        lstBranch.AddRange(bra.ToList().ConvertAll(s => s.branch_no).ToArray());
                    }
                }
                if (IsAreaLogin)
                {
                    // In area login, the operator's granted branches for sheets are fetched once,
                    // and the trade_type "1" branches are removed from them inside the predicate
                    // below.
                    var grantBraList = new OperGrantService().GetGrantBranchForSheet(this.CurrentOperId, this.CurrentBranchNo, this.IsAreaLogin, this.CurrentAreaNo).GrantBranchNoList();
                    var brlist = res.t_bd_branch_info.Where(a => a.trade_type == "1").ToList().ConvertAll(a => a.branch_no);
                    // The number of granted branches found in branch_list must equal a count
                    // derived from its length, using integer division. A 4-character list gives
                    // 4/4 = 1, so 1. A 9-character list gives 9/4 = 2, so 9/5 + 1 = 2. A
                    // 14-character list gives 14/5 + 1 = 3. Lengths 5 to 7 also give 1. So one
                    // granted branch found in a 9-character list fails the test.
                    retList.Add(m => grantBraList.Where(x => !brlist.Contains(x)).Where(p => m.branch_list.Contains(p)).Count() == (m.branch_list.Length / 4 == 1 ? 1 : m.branch_list.Length / 5 + 1));
                    // branch_list is compared as a whole string here. This excludes sheets whose
                    // entire branch_list equals a lstBranch member, not lists that merely contain
                    // one.
                    retList.Add(e => !lstBranch.Contains(e.branch_no) && !lstBranch.Contains(e.branch_list));
                }
                else if (CurrentBranchNo == "0000")
                {//本部级别登陆	
                    var list = res.t_bd_branch_info.Where(a => a.trade_type == "1").ToList().ConvertAll(a => a.branch_no);
                    foreach (var str in list)
                    {
                        // One predicate per trade_type "1" branch rejects sheets whose branch_list
                        // contains that number as a substring; for example, "0001" rejects a list
                        // holding "0001". Each lambda captures its own str, because C# 5 and later
                        // create a fresh foreach variable for each iteration.
                        retList.Add(e => !e.branch_list.Contains(str));
                    }
                    retList.Add(e => !lstBranch.Contains(e.branch_no) && !lstBranch.Contains(e.branch_list));
                }
                else if (CurrentBranchTradeType == "1")
                {
                    // In distribution-centre login, lstBranch holds the current centre and the
                    // branches it heads. A sheet passes if its branch_no or whole branch_list is
                    // in that set, or if the current operator created it.
                    retList.Add(e => lstBranch.Contains(e.branch_no) || lstBranch.Contains(e.branch_list) || e.oper_id == CurrentOperId);
                }
                else
                {
                    // Any other branch sees sheets whose branch_flag starts with its number. It
                    // also sees approved sheets whose branch_no starts with its number while
                    // characters 2 to 5 of sheet_no differ from it; for example, "PX0001" gives
                    // "0001".
                    retList.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo ||
                        (m.sheet_no.Substring(2, 4) != CurrentBranchNo && m.branch_no.Substring(0, 4) == CurrentBranchNo && m.approve_flag == "1"));
                }
            }

            return retList;
        }

        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override SaveResponseDTO<PXMasterDTO> SaveSheet(JObject data)
        {
            // Failures return success false with a message: a missing data or master, missing
            // details on a normal sheet, a null service result, or any exception thrown while
            // saving.
            var ret = new SaveResponseDTO<PXMasterDTO>();
            try
            {
                //参数校验
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }


                if (data["master"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "master");
                    return ret;
                }

                // master is read before the details check because import_flag decides whether
                // details are mandatory. Null or any value other than "1" counts as a normal
                // sheet.
                var master = data["master"].ToObject<PXMasterDTO>();
                if (string.IsNullOrEmpty(master.import_flag) || master.import_flag != "1")
                {
                    if (data["details"] == null)
                    {
                        ret.success = false;
                        ret.message = string.Format(Message.ArgNull, "details");
                        return ret;
                    }

                }

                var details = new List<PXDetailDTO>();
                // For an imported sheet (import_flag "1"), details stays an empty list, and only
                // the change lists below carry rows to the service.
                if (string.IsNullOrEmpty(master.import_flag) || master.import_flag != "1")
                {
                    details = data["details"].ToObject<List<PXDetailDTO>>();
                }
                // Each change list is optional and stays null, not empty, when its key is absent,
                // so the service receives null for each missing list.
                var insertedDetails = data["insertedDetails"] != null ? data["insertedDetails"].ToObject<List<PXDetailDTO>>() : null;
                var deletedDetails = data["deletedDetails"] != null ? data["deletedDetails"].ToObject<List<PXDetailDTO>>() : null;
                var updatedDetails = data["updatedDetails"] != null ? data["updatedDetails"].ToObject<List<PXDetailDTO>>() : null;
                string returnMessage = "";
                FocusHelper focus = new FocusHelper();

                //保存单据
                PXMasterDTO saveResult = PXAS.SaveSheet(master, details, insertedDetails, deletedDetails, updatedDetails,
                    CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref returnMessage, focus);

                // A null result from PXAS.SaveSheet means failure, with returnMessage as the
                // reason. The FocusHelper passed in is returned to the client only when both its
                // key and field were set.
                if (saveResult == null)
                {
                    if (focus.key != null && !string.IsNullOrEmpty(focus.field))
                    {
                        ret.focus = focus;
                    }
                    ret.success = false;
                    ret.message = returnMessage;
                    return ret;
                }

                ret.master = saveResult;
                // On success the service message is returned as well, so a saved sheet can come
                // back with a non-empty message.
                ret.message = returnMessage;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }


        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override ApproveResponseDTO<PXMasterDTO> ApproveSheet([FromBody]JObject data)
        {
            // Applies the same checks as SaveSheet, but approval goes through the base _sheetAS
            // service rather than PXAS. Missing details become an empty list instead of null.
            var ret = new ApproveResponseDTO<PXMasterDTO>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }

                if (data["master"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "master");
                    return ret;
                }

                var pxMaster = data["master"].ToObject<PXMasterDTO>();
                if (string.IsNullOrEmpty(pxMaster.import_flag) || pxMaster.import_flag != "1")
                {
                    if (data["details"] == null)
                    {
                        ret.success = false;
                        ret.message = string.Format(Message.ArgNull, "details");
                        return ret;
                    }
                }
                string returnMessage = "";
                FocusHelper focus = new FocusHelper();
                var details = data["details"] != null ? data["details"].ToObject<List<PXDetailDTO>>() : new List<PXDetailDTO>();

                PXMasterDTO saveResult = _sheetAS.ApproveSheet(pxMaster, details, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref returnMessage, focus);

                if (saveResult == null)
                {
                    if (focus.key != null && !string.IsNullOrEmpty(focus.field))
                    {
                        ret.focus = focus;
                    }
                    ret.success = false;
                    ret.message = returnMessage;
                    return ret;
                }

                ret.master = saveResult;
                ret.message = returnMessage;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }

        }
        #endregion

        #region 查询相关

        /// <summary>
        /// 加载明细信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>

        [HttpGet]
        [HttpPost]
        public List<PXDetailDTO> LoadDetails([FromBody]JObject data)
        {
            // item_nos must be a JSON array of strings; a missing key throws, since nothing here
            // catches exceptions. Details are built for CurrentBranchNo, and no branch from the
            // body is used.
            var itemNos = data["item_nos"].ToObject<String[]>();
            return PXAS.LoadDetails(itemNos, CurrentBranchNo);
        }

        #endregion

        /// <summary>
        /// 加载选择商品
        /// 用于地区级别的选择商品功能
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<PXItemDTO> LoadSelectItems([FromBody]JObject data)
        {
            // The posted branchNo is replaced with the login branch, so the value the client sent
            // is never used.
            data["branchNo"] = CurrentBranchNo;
            var ret = new GridResponseDTO<PXItemDTO>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }

                if (data["rows"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "rows");
                    return ret;
                }

                if (data["page"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "page");
                    return ret;
                }

                if (data["id"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "id");
                    return ret;
                }

                if (data["type"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "type");
                    return ret;
                }

                if (data["branchNo"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "branchNo");
                    return ret;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<Boolean>() : false;

                // loadAll sets both paging values to null so the service returns every match. The
                // total is then taken from the list length below instead of the service's count.
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                string id = data["id"].ToObject<String>();
                string type = data["type"].ToObject<string>();
                string branchNo = data["branchNo"].ToObject<String>();

                //扩展属性
                var queryParams = CreateQueryParamDic(data);

                // The two global switches go into the extra query parameters as "1" or "0".
                // Dictionary.Add throws if CreateQueryParamDic already produced either key from
                // the body.
                queryParams.Add("isProjectRole", PublicComponent.GlobalContext.Gvar.IsProjectRole ? "1" : "0");
                queryParams.Add("isSupermarketMode", PublicComponent.GlobalContext.Gvar.IsSupermarketMode ? "1" : "0");

                int totalCount = 0;
                List<PXItemDTO> items = PXAS.LoadSelectItems(type, id, branchNo,queryParams, CurrentOperId, IsAreaLogin, CurrentAreaNo, CurrentBranchNo, page, rows, out totalCount);

                if (loadAll)
                {
                    totalCount = items.Count;
                }

                // When nothing matches, rows and total keep their initial values.
                if (items != null && items.Count > 0)
                {
                    ret.rows.AddRange(items);
                    ret.total = totalCount;
                }

                return ret;

            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// 加载参考信息  总部类型才有
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<ReferenceInfoDTO> LoadReferenceInfo([FromBody]JObject data)
        {
            var ret = new QueryOneResponseDTO<ReferenceInfoDTO>();
            try
            {                
                // success is set before the lookup and reset only by an exception, so a lookup
                // that returns null data still counts as success. item_no is required, since a
                // missing key throws inside the try.
                ret.success = true;
                ret.data = PXAS.LoadReferenceInfo(data["item_no"].ToString(), CurrentOperId);
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
            }
            return ret;
        }

        public override BatchPrintResponseDTO<PXMasterDTO, PXDetailDTO> BatchQuerySheet([FromBody] JObject data)
        {
            // Gathers masters and details for several sheets in one reply, flattened into two
            // lists.
            var ret = new BatchPrintResponseDTO<PXMasterDTO, PXDetailDTO>();
            try
            {
                #region 参数校验


                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }

                if (data["sheetNos"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "sheetNos");
                    return ret;
                }

                #endregion

                // sheetNos must be a JSON string; an array would make ToObject<string> throw,
                // which the catch returns as the message.
                string sheetNoStringArr =
                    data["sheetNos"] != null ? data["sheetNos"].ToObject<string>() : string.Empty;
                if (string.IsNullOrEmpty(sheetNoStringArr))
                {
                    ret.success = false;
                    ret.message = "没有获取到需要打印的单据！";
                    return ret;
                }

                // Sheet numbers are joined by "|"; for example, "PX01|PX02" becomes ["PX01",
                // "PX02"], and both service calls receive that list.
                var sheetNoArr = sheetNoStringArr.Split('|').ToList();
                var masterRet = _sheetAS.GetMasters(sheetNoArr);
                var detailRet = _sheetAS.GetDetails(sheetNoArr);
                List<PXDetailDTO> footers = new List<PXDetailDTO>();

                if (masterRet.Any())
                {
                    ret.masters.AddRange(masterRet);
                }

                if (detailRet.Any())
                {
                    ret.details.AddRange(detailRet);
                }

                if (footers.Any())
                {
                    ret.footers.AddRange(footers);
                }
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// 选择商品，获取商品的信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual GetItemsResponseDTO<InnerItemInfo> GetItems([FromBody]JObject data)
        {
            // As in LoadSelectItems, the posted branchNo is overwritten with the login branch
            // before validation.
            data["branchNo"] = CurrentBranchNo;
            var ret = new GetItemsResponseDTO<InnerItemInfo>();
            InnerItemInfo itemInfo = null;
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "data");
                    return ret;
                }

                if (data["branchNo"] == null)
                {
                    ret.success = false;
                    ret.message = string.Format(Message.ArgNull, "branchNo");
                    return ret;

                }

                //返回的信息
                string message = "";

                //机构号
                var branchNo = data["branchNo"].ToObject<string>();

                //扩展属性
                var queryParams = CreateQueryParamDic(data);

                // The returned count decides the reply. Exactly one match sets item, zero sets the
                // service message, and any other count returns only itemCount.
                var count = PXAS.GetItems(branchNo, CurrentAreaNo, IsAreaLogin, queryParams, CurrentOperId, CurrentBranchNo, out itemInfo, ref message);
                if (count == 1)
                {
                    ret.item = itemInfo;
                }

                if (count == 0)
                {
                    ret.message = message;
                }
                ret.itemCount = count;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }

        /// <summary>
        /// 根据地区获取下面机构
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        [HttpGet]
        public object LoadBranchByArea(String area)
        {
            // Only the area comes from the query string. The caller's login branch, area flag,
            // login area, trade type and operator are passed with it, and the service's object is
            // returned as the body.
            var data = PXAS.LoadBranchByArea(CurrentBranchNo, IsAreaLogin, area, CurrentAreaNo, CurrentBranchTradeType, CurrentOperId);
            return data;
        }

        /// <summary>
        /// 递增打印次数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override IncPrintNumResponseDTO<PXMasterDTO> IncPrintNum(JObject data)
        {
            // Echoes the posted master unchanged, while the service increments the print counter
            // for its sheet_no. success turns false only if that call throws. A missing master
            // throws before the try.
            var ret = new IncPrintNumResponseDTO<PXMasterDTO>();

            var master = data["master"].ToObject<PXMasterDTO>();

            ret.success = true;
            ret.master = master;

            try
            {
                PXAS.SetPrintNumber(master.sheet_no);
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
            }

            return ret;
        }

        [HttpPost]
        public virtual async Task<HttpResponseMessage> ImportItemNo()
        {
            // The reply carries serialised JSON in a text/html body; UploadFile replies the same
            // way.
            HttpResponseMessage result = Request.CreateResponse();
            ImportResponseDTO<PXDetailDTO> ret = new ImportResponseDTO<PXDetailDTO>();

            try
            {
                // Form fields are read before the upload is processed, and each key keeps only its
                // first value.
                Dictionary<string, object> formData = this.GetImportFormData();
                string serverPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
                UploadResult dto = await Upload();
                // A failed upload returns the upload result itself as the body, skipping the
                // import.
                if (!dto.success)
                {
                    result.Content = new StringContent(JObject.FromObject(dto).ToString(), System.Text.Encoding.UTF8, "text/html");
                    return result;
                }
                String fileServerPath = dto.fileServerPath;
                String fileExtension = dto.fileExtension;
                // barIndex is always passed empty on this import path.
                var barIndex = string.Empty;
                int totalCnt = 0;
                var message = string.Empty;
                bool isLastInvalid = false;

                // totalCnt counts records read from the file, isLastInvalid marks a last record
                // that should not be counted, and message holds the service's notes on rejected
                // rows.
                List<PXDetailDTO> details = PXAS.GetImportNo(fileServerPath, fileExtension, barIndex, formData, CurrentOperId, CurrentBranchNo, out totalCnt, out message, serverPath, out isLastInvalid);

                int ImportNoCount = 0;
                if (details != null && details.Count > 0)
                {
                    ImportNoCount = details.Count;
                    ret.details.AddRange(details);

                    if (isLastInvalid)
                    {
                        // Example: 10 records read with the last one flagged gives totalCnt 9;
                        // with 7 imported, the message reports 7 imported and 2 invalid, then "|"
                        // and the service message.
                        totalCnt--;
                    }

                    // When every counted record was imported, the difference is 0 and the service
                    // message is left out.
                    if (totalCnt - ImportNoCount == 0)
                    {

                        ret.message = "成功导入" + ImportNoCount + "个记录,"
                                         + (totalCnt - ImportNoCount) + "个记录无效,没有导入！";
                    }
                    else
                    {
                        ret.message = "成功导入" + ImportNoCount + "个记录,"
                                         + (totalCnt - ImportNoCount) + "个记录无效,没有导入！" + "|" + message;
                    }

                }
                else
                {
                    // No details at all, whether null or empty, gives this message without
                    // changing success.
                    ret.message = "导入文件中都为无效记录，没有数据导入，请确认！";
                }
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
            }
            string returnJson = JObject.FromObject(ret).ToString();
            result.Content = new StringContent(returnJson, System.Text.Encoding.UTF8, "text/html");
            return result;
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public virtual async Task<HttpResponseMessage> UploadFile()
        {
            // First step of the mapped import: saves the file and returns its server path,
            // extension and the columns the service reads from it. ImportData later takes that
            // path back together with a column mapping and hasColumnHeader.
            HttpResponseMessage result = Request.CreateResponse();
            UploadFileResponseDTO ret = new UploadFileResponseDTO();

            try
            {
                Dictionary<string, object> formData = this.GetUploadFormData();
                // hasColumnHeader must be a form field. Without it the reply is a plain message
                // string rather than JSON, and the upload is not processed.
                if (!formData.ContainsKey("hasColumnHeader"))
                {
                    result.Content = new StringContent("参数【hasColumnHeader】缺失！", System.Text.Encoding.UTF8, "text/html");
                    return result;
                }

                UploadResult dto = await Upload();
                if (!dto.success)
                {
                    result.Content = new StringContent(JObject.FromObject(dto).ToString(), System.Text.Encoding.UTF8, "text/html");
                    return result;
                }

                String fileServerPath = dto.fileServerPath;
                String fileExtension = dto.fileExtension;
                // Convert.ToBoolean accepts "true" or "false" in any case and throws
                // FormatException on other text; that exception is caught and returned as the
                // message.
                var hasColumnHeader = Convert.ToBoolean(formData["hasColumnHeader"]);
                var columns = PXAS.GetImportColumns(fileServerPath, fileExtension, hasColumnHeader);
                if (columns != null && columns.Count > 0)
                {
                    ret.columns.AddRange(columns);
                }
                ret.fileServerPath = fileServerPath;
                ret.fileExtension = fileExtension;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
            }
            string returnJson = JObject.FromObject(ret).ToString();
            result.Content = new StringContent(returnJson, System.Text.Encoding.UTF8, "text/html");
            return result;
        }

        [HttpPost]
        public virtual ImportResponseDTO<PXDetailDTO> ImportData([FromBody]JObject data)
        {
            // Second step of the mapped import: reads the uploaded file through the column
            // mapping, returns the valid details, and summarises rejected rows from falseMesgList.
            ImportResponseDTO<PXDetailDTO> ret = new ImportResponseDTO<PXDetailDTO>();

            if (data == null)
            {
                ret.success = false;
                ret.message = string.Format(Message.ArgNull, "data");
                return ret;
            }

            if (data["fileServerPath"] == null)
            {
                ret.success = false;
                ret.message = string.Format(Message.ArgNull, "fileServerPath");
                return ret;
            }

            if (data["columnMaps"] == null)
            {
                ret.success = false;
                ret.message = string.Format(Message.ArgNull, "columnMap");
                return ret;
            }

            if (data["hasColumnHeader"] == null)
            {
                ret.success = false;
                ret.message = string.Format(Message.ArgNull, "hasColumnHeader");
                return ret;
            }
            String fileServerPath = data["fileServerPath"].ToObject<String>();
            List<ImportColumnMap> columnMaps = data["columnMaps"].ToObject<List<ImportColumnMap>>();
            var hasColumnHeader = data["hasColumnHeader"].ToObject<Boolean>();
            var barIndex = String.Empty;

            // branchNo is optional here and is passed to the service as barIndex.
            if (data["branchNo"] != null)
            {
                barIndex = data["branchNo"].ToObject<string>();
            }

            Dictionary<string, object> queryParams = CreateQueryParamDic(data);

            List<string> falseMesgList;


            List<PXDetailDTO> details = PXAS.GetImportData(fileServerPath, hasColumnHeader, columnMaps, barIndex, queryParams, CurrentOperId, CurrentBranchNo, out falseMesgList);
            if (details == null || details.Count == 0)
            {
                ret.message = String.Format("导入文件中都为无效记录，没有数据导入，请确认！");
            }
            else
            {
                ret.details.AddRange(details);
            }

            if (falseMesgList.Count > 0)
            {
                if (details.Count == 0)
                {
                    ret.message = String.Format("导入文件中都为无效记录，没有数据导入，请确认！");
                }
                else
                {
                    // Example: 12 valid details and 3 rejects whose first entry is "A01" produce
                    // "成功导入12个记录，款号【A01...】3个记录无效，没有导入！".
                    ret.message = String.Format("成功导入{0}个记录，款号【{1}...】{2}个记录无效，没有导入！", details.Count, falseMesgList.First(), falseMesgList.Count);
                }
            }
            return ret;
        }

        [HttpGet]
        public object QueryPriceCheck(string sheet_no)
        {
            //五格价的检测
            bool prc_1 = false;
            bool prc_2 = false;
            bool prc_3 = false;
            bool prc_4 = false;
            bool prc_5 = false;


            //尺码组检测
            bool size_1 = false;
            bool size_2 = false;
            bool size_3 = false;
            bool size_4 = false;
            bool size_5 = false;
            bool size_6 = false;

            bool is_start_at_hq = false;
            bool is_end_at_hq = false;

            bool cost_price = false;
            bool item_price = false;
            bool item_price1 = false;
            bool item_price2 = false;
            bool item_price3 = false;
            // isBaseBranch is true when the global trade type is "0", the same test that
            // BuildSubOrderSystemSetting labels headquarters. isBaseContor is true when setting
            // chang_price_hq returns "1", which is also the fallback passed in.
            bool isBaseBranch = PublicComponent.GlobalContext.Gvar.TradeType == "0";
            var configSer = new SysSettingService();
            var isBaseContor = configSer.GetSystemValByVarId("chang_price_hq", "1").Equals("1");
            // With no sheet number, the flags come from setting bd_px_usestring; otherwise they
            // come from the sheet's own string through GetPriceList. Each of the 18 character
            // positions maps to one flag, and a '0' there sets that flag true.
            if (string.IsNullOrEmpty(sheet_no))
            {
                var visible_check = "111010000000000000";
                var check = configSer.GetSystemValByVarId("bd_px_usestring", visible_check);
                // A short setting is padded with '0' to 18 characters, so missing trailing
                // positions turn their flags on; longer strings are used as they are, and extra
                // characters are ignored. For example, "10" becomes "100000000000000000", and
                // every flag except prc_1 is true.
                check = check.PadRight(18, '0');

                // Here indexes 1 to 4 map to prc_3, prc_2, prc_5 and prc_4. The sheet branch below
                // maps them to prc_2, prc_4, prc_3 and prc_5; from index 5 on, both branches map
                // the same way.
                prc_1 = check[0].ToString() == "0";
                prc_3 = check[1].ToString() == "0";
                prc_2 = check[2].ToString() == "0";
                prc_5 = check[3].ToString() == "0";
                prc_4 = check[4].ToString() == "0";

                size_1 = check[5].ToString() == "0";
                size_2 = check[6].ToString() == "0";
                size_3 = check[7].ToString() == "0";
                size_4 = check[8].ToString() == "0";
                size_5 = check[9].ToString() == "0";
                size_6 = check[10].ToString() == "0";

                is_start_at_hq = check[11].ToString() == "0";
                is_end_at_hq = check[12].ToString() == "0";
                item_price = check[13].ToString() == "0";
                item_price1 = check[14].ToString() == "0";
                item_price2 = check[15].ToString() == "0";
                item_price3 = check[16].ToString() == "0";
                cost_price = check[17].ToString() == "0";
            }
            else
            {
                var check1 = PXAS.GetPriceList(sheet_no);
                if (check1.Length == 0)
                {
                    // An empty sheet string is padded with '1', which turns every flag off. A
                    // non-empty one is padded with '0', so only its missing tail positions turn
                    // on.
                    check1 = check1.PadRight(18, '1');
                }
                else
                {

                    check1 = check1.PadRight(18, '0');
                }
                prc_1 = check1[0].ToString() == "0";
                prc_2 = check1[1].ToString() == "0";
                prc_4 = check1[2].ToString() == "0";
                prc_3 = check1[3].ToString() == "0";
                prc_5 = check1[4].ToString() == "0";

                size_1 = check1[5].ToString() == "0";
                size_2 = check1[6].ToString() == "0";
                size_3 = check1[7].ToString() == "0";
                size_4 = check1[8].ToString() == "0";
                size_5 = check1[9].ToString() == "0";
                size_6 = check1[10].ToString() == "0";

                is_start_at_hq = check1[11].ToString() == "0";
                is_end_at_hq = check1[12].ToString() == "0";
                item_price = check1[13].ToString() == "0";
                item_price1 = check1[14].ToString() == "0";
                item_price2 = check1[15].ToString() == "0";
                item_price3 = check1[16].ToString() == "0";
                cost_price = check1[17].ToString() == "0";
            }

            // Serialised as an object with a check object holding the 18 flags, plus isBaseBranch
            // and isBaseContor beside it.
            return new
            {
                check = new
                {
                    prc_1 = prc_1,
                    prc_2 = prc_2,
                    prc_3 = prc_3,
                    prc_4 = prc_4,
                    prc_5 = prc_5,

                    size_1 = size_1,
                    size_2 = size_2,
                    size_3 = size_3,
                    size_4 = size_4,
                    size_5 = size_5,
                    size_6 = size_6,

                    is_start_at_hq = is_start_at_hq,
                    is_end_at_hq = is_end_at_hq,

                    item_price = item_price,
                    item_price1 = item_price1,
                    item_price2 = item_price2,
                    item_price3 = item_price3,
                    cost_price = cost_price
                },
                isBaseBranch = isBaseBranch,
                isBaseContor= isBaseContor


            };
        }

        /// <summary>
        /// 重写配置传给前端
        /// </summary>
        /// <param name="setting"></param>
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            //设置参数setDefaultBranchNo
            if (CurrentBranchNo != "0000")//根据本部的号来判断是不是本部级别
            {
                // setDefaultBranchNo is true for every login branch except "0000", which the
                // comment above treats as head-office level.
                setting.Add(new JProperty("setDefaultBranchNo", true));
            }
            else
            {
                setting.Add(new JProperty("setDefaultBranchNo", false));
            }
            //是否总部
            bool isOrNotBaseBranch = PublicComponent.GlobalContext.Gvar.TradeType == "0";
            // The same two tests that QueryPriceCheck returns as isBaseBranch and isBaseContor are
            // sent here under the names isOrNotBaseBranch and isOrNotBaseContor.
            setting.Add(new JProperty("isOrNotBaseBranch", isOrNotBaseBranch));

            var _sysSettingSer = new SysSettingService();
            var isOrNotBaseContor = _sysSettingSer.GetSystemValByVarId("chang_price_hq", "1").Equals("1");
            setting.Add(new JProperty("isOrNotBaseContor", isOrNotBaseContor));

            setting.Add(new JProperty("priceRight", PublicComponent.GlobalContext.Gvar.PriceRight));

            // Sheet behaviour switches are copied from _sheetAS under camel-case names for the
            // front end.
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
            var priceNumSetting = new SysSettingService();
            // The price-slot counts are sent as the raw setting strings, with "5" and "8" as the
            // fallback arguments, so the front end receives text rather than numbers.
            var vipPriceNum = priceNumSetting.GetSystemValByVarId("vip_price_num", "5");
            var wsPriceNum = priceNumSetting.GetSystemValByVarId("ws_price_num", "8");
            setting.Add(new JProperty("vipPriceNum", vipPriceNum));
            setting.Add(new JProperty("wsPriceNum", wsPriceNum));

            // The base runs after these keys are added. JObject.Add throws on a duplicate property
            // name, so each name may be added to setting only once.
            base.BuildSubOrderSystemSetting(setting);
        }

        /// <summary>
        /// 完善商品价格信息
        /// 条码录入后对应的价格
        /// </summary>
        /// <returns>结果</returns>
        [HttpPost]
        public QueryListResponseDTO<PXDetailDTO> CompletePriceInfo([FromBody]JObject data)
        {
            // branchNo and itemNos are required. itemNos is parsed from its JSON text as a list of
            // strings, so it must be a JSON array of strings.
            QueryListResponseDTO<PXDetailDTO> retDTO = new QueryListResponseDTO<PXDetailDTO>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["branchNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }
                if (data["itemNos"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "itemNos");
                    return retDTO;
                }
                //是否处理已有的款号
                bool dealSelectItems = data["dealSelectItems"] != null ? data["dealSelectItems"].ToObject<Boolean>() : false;

                //货号开关
                bool isProCodeOpen = data["isProCodeOpen"] != null ? data["isProCodeOpen"].ToObject<Boolean>() : false;

                //必须显示实物货位
                bool requirePlace = data["requirePlace"] != null ? data["requirePlace"].ToObject<Boolean>() : false;

                var branchNo = data["branchNo"].ToObject<string>();
                var itemNos = JsonConvert.DeserializeObject<List<string>>(data["itemNos"].ToString());
                //扩展属性
                var queryParams = CreateQueryParamDic(data);
                //加工
                var list = CompleteItemsValidPriceInfo(branchNo, CurrentOperId, CurrentBranchNo, queryParams, itemNos);
                retDTO.data = list;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            return retDTO;
        }

        /// <summary>
        /// 完善价格信息
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        protected virtual List<PXDetailDTO> CompleteItemsValidPriceInfo(String branchNo, String curOperId, String curBranchNo, Dictionary<string, object> queryParams, List<String> itemNos)
        {
            // Builds one detail per item number, carrying only item_no, in input order; duplicate
            // numbers give duplicate details. The same list handed to PXAS.CompletePriceInfo is
            // returned, so the caller sees whatever the service set on these objects.
            var retDTO = new List<PXDetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new PXDetailDTO { item_no = p }));
            PXAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }



        /// <summary>
        /// 获取明细
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<PXDetailDTO> QueryDetails([FromBody]JObject data)
        {
            // Pages the details of one sheet. rows and page are required even with loadAll;
            // loadAll then sets both to null and uses the returned count as the total.
            var retDTO = new GridResponseDTO<PXDetailDTO>();
            try
            {
                #region 参数校验
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }
                if (data["sheetNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "sheetNo");
                    return retDTO;
                }

                if (data["rows"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "rows");
                    return retDTO;
                }
                if (data["page"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "page");
                    return retDTO;
                }

                string branchNo = string.Empty;
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }
                string sheetNo = data["sheetNo"].ToObject<string>();
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<Int32?>();

                Boolean loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<Boolean>() : false;

                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                String sort = data["sort"] != null ? data["sort"].ToObject<String>() : null;
                String order = data["order"] != null ? data["order"].ToObject<String>() : null;

                // Descending order needs both a sort field and order "desc". Every other
                // combination sorts ascending, including "desc" with no sort.
                bool isAsc = true;
                if (!string.IsNullOrEmpty(sort) && order == "desc")
                {
                    isAsc = false;
                }
                #endregion

                //扩展属性
                var queryParams = CreateQueryParamDic(data);
                var totalCnt = 0;

                //分页参数				
                var items = new List<PXDetailDTO>();

                items = _sheetAS.GetDetails(queryParams, sheetNo, branchNo, page, rows, sort, isAsc, out totalCnt);

                if (loadAll)
                {
                    totalCnt = items.Count;
                }

                if (items.Count > 0)
                {
                    retDTO.rows.AddRange(items);


                    // For systype "MP", barcode quantities that the base GetDetailOfBarodesQty
                    // computes for the returned items go into otherInfo, unless that result is
                    // null or empty.
                    if (data["systype"] != null && data["systype"].ToString().Trim() == "MP")
                    {
                        var barodesQty = GetDetailOfBarodesQty(items, "0");

                        if (barodesQty != null && barodesQty.Count > 0)
                        {
                            retDTO.otherInfo = barodesQty;
                        }
                    }
                }

                retDTO.total = totalCnt;

                // The footer is built from the returned items alone, so when paging it covers the
                // current page rather than the whole sheet.
                var footer = _sheetAS.GetFooterDTO(items);
                retDTO.footer.AddRange(footer);
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
            }
            return retDTO;
        }

        /// <summary>
        /// 加载打印列
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override JObject LoadPrintGridColumns(JObject data)
        {
            // Builds the print columns by starting from default columns, overlaying the template's
            // settings by field, then filtering by operator rights. Missing data, page_id or
            // temp_no returns success false before any lookup.
            JObject ret = new JObject();
            if (data == null)
            {
                ret.Add(new JProperty("success", false));
                ret.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return ret;
            }
            if (data["page_id"] == null)
            {
                ret.Add(new JProperty("success", false));
                ret.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return ret;
            }
            if (data["temp_no"] == null)
            {
                ret.Add(new JProperty("success", false));
                ret.Add(new JProperty("message", string.Format(Message.ArgNull, "temp_no")));
                return ret;
            }

            try
            {
                //默认的打印列设置信息
                var defCols = new List<PrintGridColumnDTO>();

                //页面Id
                var menuPid = data["page_id"].ToObject<string>();

                //模板编号
                var temp_no = data["temp_no"].ToObject<decimal>();

                var menuId = data["menuId"] == null ? "" : data["menuId"].ToObject<string>();

                // With a menuId, saved older settings for that menu and operator are used first,
                // and the built-in template is the fallback. Without one, the built-in template is
                // used directly.
                if (!string.IsNullOrEmpty(menuId))
                {
                    if (menuPid == "VipGiftGoodsVip1")
                    {                       
                        // The page VipGiftGoodsVip1 loads older settings with the extra argument
                        // 2; every other page uses the shorter overload.
                        defCols = BaseAS.LoadOldSettingCols(menuId, CurrentOperId, 2);
                    }
                    else
                    {
                        defCols = BaseAS.LoadOldSettingCols(menuId, CurrentOperId);
                    }

                    if (defCols == null || defCols.Count == 0)
                    {
                        // The dictionary indexer throws KeyNotFoundException for an unknown page
                        // id; the catch returns it as the message.
                        defCols = PrintDefaultTemplates.DefaultColumns[menuPid];
                    }

                    // Only the menuId path sorts by orderIndex; the template-only path keeps the
                    // stored order.
                    defCols = defCols.OrderBy(e => e.orderIndex).ToList();
                }
                else
                {
                    defCols = PrintDefaultTemplates.DefaultColumns[menuPid];
                }



                //获取打印列设置
                var printCols = BaseAS.LoadPrintGridColumns(temp_no, menuPid);

                BaseAS.DealItemAdditionalProps(menuPid, temp_no, defCols);               

                // Template columns are matched to defaults by field. A match takes the template's
                // number, visibility, title, width and order, except size_group, which is always
                // hidden. Template fields with no default column are dropped.
                foreach (var c in printCols)
                {
                    var curCol = defCols.FirstOrDefault(e => e.field == c.field);
                    if (curCol != null)
                    {

                        if (curCol.field == "size_group")
                        {
                            curCol.hidden = true;
                        }
                        else
                        {
                            curCol.temp_no = c.temp_no;
                            curCol.hidden = c.hidden;
                            curCol.title = c.title;
                            curCol.width = c.width;
                            curCol.orderIndex = c.orderIndex;
                        }
                        
                    }
                }

                //打印列加上权限过滤
                var dealDefCols = dealColumnsWithOperRights("PXGrid", CurrentOperId, menuPid, defCols);

                // Rights filtering always uses the grid flag PXGrid and passes the page id as the
                // sheet type.
                ret.Add(new JProperty("success", true));
                ret.Add(new JProperty("columns", JArray.FromObject(dealDefCols)));
            }
            catch (Exception ex)
            {
                ret.Add(new JProperty("success", false));
                ret.Add(new JProperty("message", ex.Message));
            }
            return ret;
        }

        #region 处理列的显示和加工

        /// <summary>
        /// 用权限设置打印设置
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="operId"></param>
        /// <param name="sheetType"></param>
        /// <param name="defCols"></param>
        /// <returns></returns>
        private List<PrintGridColumnDTO> dealColumnsWithOperRights(string gridFlag, string operId, string sheetType, List<PrintGridColumnDTO> defCols)
        {
            // Filters columns through a grid column control chosen by grid flag and sheet type;
            // with no control for that pair, every column passes. The control works on setting
            // rows that hold only field names, and the fields left after the call decide which
            // defCols remain, in defCols order.
            var colSetList = new List<t_sys_grid_column_setting>();

            IGridColumnCtrl rightCtrl = GridColumnGrantCtrlFactory.CreateGridColumnCtrl(gridFlag, sheetType);
            if (rightCtrl == null)
            {
                return defCols;
            }

            foreach (var col in defCols)
            {
                colSetList.Add(new t_sys_grid_column_setting { field = col.field });
            }

            rightCtrl.DealColumnsWithOperRights(operId, colSetList);

            var columns = colSetList.Select(c => c.field).ToList();

            var reCols = defCols.Where(c => columns.Contains(c.field));

            return reCols.ToList();
        }

        #endregion

        #region 表单数据

        /// <summary>
        /// 读取导入请求的表单数据
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> GetImportFormData()
        {
            // Reads the form from the ASP.NET HttpContextBase stored under the MS_HttpContext
            // request property, which exists when Web API runs on the ASP.NET host. Each key maps
            // to its first value, or to null when it has none.
            var formData = new Dictionary<string, object>();
            var form = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request.Form;
            foreach (var key in form.Keys)
            {
                var values = form.GetValues(key.ToString());
                formData.Add(key.ToString(), values.Any() ? values[0] : null);
            }
            return formData;
        }

        /// <summary>
        /// 读取上传请求的表单数据
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> GetUploadFormData()
        {
            // Does the same extraction as GetImportFormData; UploadFile uses it to read
            // hasColumnHeader.
            var formData = new Dictionary<string, object>();
            var form = ((HttpContextBase)Request.Properties["MS_HttpContext"]).Request.Form;
            foreach (var key in form.Keys)
            {
                var values = form.GetValues(key.ToString());
                formData.Add(key.ToString(), values.Any() ? values[0] : null);
            }
            return formData;
        }

        #endregion
    }
}
