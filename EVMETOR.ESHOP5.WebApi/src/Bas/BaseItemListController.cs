/*
 * Exports the whole item master to zipped Excel files as a background job that clients poll.
 * ExportItemInfo checks system settings and licence flags, then either reports the caller's
 * existing job from the shared static job list or registers a new one and starts
 * SaveItemInfoToExcel on a worker task. The worker narrows the column list built in the
 * constructor to the operator's saved layout and price rights. It then pages rows from the app
 * service through EPPlusUtil's AppendData callback and writes progress, failure text or the
 * download path back into the same ExportResponseDTO that the poller receives.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using System.Web.Hosting;
using System.Security.AccessControl;
using System.IO;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class BaseItemListController : BaseController
    {
        private EVMETOR.ESHOP5.Application.Bas.BaseItemListAppService _appService;
        private SysSettingService _sysService = new SysSettingService();
        /// <summary>
        /// Export columns in output order, each pairing a query field with its sheet header; built
        /// per controller instance and later replaced or trimmed by SetColumns.
        /// </summary>
        private List<TColumn> _cols = new List<TColumn>();

        public BaseItemListController()
            : base(new BaseItemListAppService())
        {
            // BaseAS holds the service passed to the base constructor, so this cast always
            // succeeds and gives typed access to the item queries.
            _appService = (BaseItemListAppService)BaseAS;

            _cols.Add(new TColumn("item_no", "款号"));
            _cols.Add(new TColumn("item_name", "品名"));
            _cols.Add(new TColumn("item_subname", "简称"));
            _cols.Add(new TColumn("item_subno", "自编码"));
            _cols.Add(new TColumn("item_rem", "助记码"));
            _cols.Add(new TColumn("item_clsno", "类别编码"));
            _cols.Add(new TColumn("item_clsname", "类别名称"));
            _cols.Add(new TColumn("item_brand", "品牌编码"));
            _cols.Add(new TColumn("brand_name", "品牌名称"));
            _cols.Add(new TColumn("price", "进货价"));
            _cols.Add(new TColumn("base_price", "批发价"));
            _cols.Add(new TColumn("scheme_price", "配送价"));
            _cols.Add(new TColumn("sale_price", "零售价"));
            _cols.Add(new TColumn("avg_rate", "毛利率"));
            _cols.Add(new TColumn("vip_price", "会员价"));
            _cols.Add(new TColumn("sale_flag", "商品状态"));
            _cols.Add(new TColumn("year_no", "年份"));
            _cols.Add(new TColumn("season_name", "季节"));
            _cols.Add(new TColumn("age_name", "年龄段"));
            _cols.Add(new TColumn("item_size", "规格"));
            _cols.Add(new TColumn("unit_no", "单位"));
            _cols.Add(new TColumn("main_supcust", "供应商编码"));
            _cols.Add(new TColumn("supcust_name", "供应商名称"));
            _cols.Add(new TColumn("branch_price", "分店变价"));
            _cols.Add(new TColumn("build_date", "建档日期"));
            _cols.Add(new TColumn("modify_date", "修改日期"));
            _cols.Add(new TColumn("stock_qty", "总库存"));

            // User property columns are appended after the fixed ones, so they come last unless a
            // saved layout reorders them.
            LoadUserProperties();
        }

        /// <summary>
        /// Adds a column for each item property switched on in system settings. A setting is on
        /// when its value starts with "1/" and the rest is the header: "1/Color" gives the header
        /// "Color", while "1/" alone falls back to the setting id as header.
        /// </summary>
        private void LoadUserProperties()
        {
            var vars = new List<string> { "item_pro_code1", "item_pro_code2", "item_pro_code3", "item_pro_code4", "item_pro_code5", "item_pro_code6", "item_pro_code7", "item_pro_code8", "item_pro_code9", "item_pro_codeM", "item_pro_codeF", "item_pro_codeG", "item_pro_codeH", "item_pro_codeN", "item_pro_codeJ" };

            foreach (var varid in vars)
            {
                var value = _sysService.GetSystemValByVarId(varid, null);
                if (!string.IsNullOrEmpty(value) && value.StartsWith("1/"))
                {
                    value = value.Substring(2).Trim();
                    if (value.Length == 0)
                    {
                        value = varid;
                    }
                    var fieldname = varid;
                    // Codes 1 to 9 map to their field by dropping the five-character "item_"
                    // prefix ("item_pro_code3" becomes "pro_code3"); the six letter-suffixed codes
                    // map to pro_code10 through pro_code15.
                    switch (varid)
                    {
                        case "item_pro_codeM":
                            fieldname = "pro_code10";
                            break;
                        case "item_pro_codeF":
                            fieldname = "pro_code11";
                            break;
                        case "item_pro_codeG":
                            fieldname = "pro_code12";
                            break;
                        case "item_pro_codeH":
                            fieldname = "pro_code13";
                            break;
                        case "item_pro_codeN":
                            fieldname = "pro_code14";
                            break;
                        case "item_pro_codeJ":
                            fieldname = "pro_code15";
                            break;
                        default:
                            fieldname = fieldname.Substring(5);
                            break;
                    }
                    _cols.Add(new TColumn(fieldname, value));
                }
            }
        }

        /// <summary>
        /// Serves both as the start request and as the progress poll: repeated calls by the same
        /// operator return the same job object until it finishes.
        /// </summary>
        [HttpPost]
        public ExportResponseDTO ExportItemInfo([FromBody]JObject data)
        {
            // A value of "1" blocks export outright; when IsDemo or IsNoneDog is set, export is
            // also blocked unless print_demo_use is "1".
            var value = _sysService.GetSystemValByVarId("diabled_export", null);
            if (value == "1")
            {
                return new ExportResponseDTO { success = false, state = 2, message = "您的系统暂不支持导出功能！" };
            }

            value = _sysService.GetSystemValByVarId("print_demo_use", null);
            if (value != "1")
            {
                if (IsDemo || IsNoneDog)
                {
                    return new ExportResponseDTO { success = false, state = 2, message = "演示版或无锁状态下，不支持导出功能！" };
                }
            }

            // The static list is shared by every request, so lookup, removal and insertion happen
            // under one lock to keep a single item-info job per operator.
            lock (_exportList)
            {
                var result = _exportList.Find(x => x.id == CurrentOperId && x.dataType == "iteminfo");
                if (result != null)
                {
                    // A finished job (state 2) is removed as it is returned, so the poller sees
                    // the final result once and the next call starts a fresh export; a running job
                    // (state 1) is returned as is for progress.
                    if (result.state == 2)
                    {
                        _exportList.Remove(result);
                    }
                    return result;
                }

                result = new ExportResponseDTO();
                result.id = CurrentOperId;
                result.dataType = "iteminfo";
                result.state = 1;
                // With zero rows the job is answered as finished and failed without being stored
                // or started, so nothing lingers in the list.
                result.total = _appService.GetItemRowCount();
                if (result.total == 0)
                {
                    result.state = 2;
                    result.success = false;
                    result.message = "无导出数据";
                    return result;
                }

                _exportList.Add(result);
                // The worker receives the same DTO instance that was stored, so its updates to
                // index, state and message are what later polls return.
                Task.Factory.StartNew(TrySaveItemInfoToExcel, result);

                return result;
            }
        }

        /// <summary>
        /// Any exception from the worker becomes a finished, failed job, so the poller stops
        /// waiting instead of seeing state 1 indefinitely.
        /// </summary>
        private void TrySaveItemInfoToExcel(object state)
        {
            var result = state as ExportResponseDTO;
            try
            {
                SaveItemInfoToExcel(result);
            }
            catch (Exception ex)
            {
                result.success = false;
                result.state = 2; //异常
                result.message = string.Format("导出过程发生异常，错误信息：{0}", ex.Message);
            }
        }

        /// <summary>
        /// Runs on the worker task. Columns must be settled before the field list is taken, because
        /// Query is asked only for the fields left in _cols.
        /// </summary>
        private void SaveItemInfoToExcel(ExportResponseDTO result)
        {
            var grantSevice = new OperGrantService();
            var grants = grantSevice.GetPriceRights(CurrentOperId);
            var setting = _appService.GetColumnSettting(CurrentOperId);
            this.SetColumns(grants, setting);
            var fields = _cols.Select(c => c.FieldName).ToList();
            // Reached when the saved layout or price rights removed every column.
            if (fields.Count == 0)
            {
                result.success = false;
                result.state = 2; //异常
                result.message = "无有效导出列";
                return;
            }

            var exportPath = this.GetServerExportPath();
            EPPlusUtil epp = new EPPlusUtil();
            epp.FileName = "商品档案";
            epp.TotalCount = result.total;
            // EPPlusUtil calls this once per batch with row bounds; the first batch (startIndex 0)
            // renames the DataTable columns to header text, and endIndex is stored as progress for
            // polling.
            epp.AppendData += (startIndex, endIndex) =>
            {
                var data = _appService.Query(startIndex, endIndex, CurrentOperId, fields);
                if (data != null && data.Rows.Count > 0 && startIndex == 0)
                {
                    SetDataTableColumnName(data);
                }

                result.index = endIndex;
                return data;
            };
            // The first '|'-separated part of export_setting sets the rows per sheet, but only
            // values above 10000 override EPPlusUtil's own size: "20000|x" gives 20000, while
            // "5000|x" leaves the default.
            var size = _sysService.GetSystemValByVarId("export_setting", null);
            if (!string.IsNullOrEmpty(size))
            {
                var parts = size.Split(new char[] { '|' });
                var maxsize = Converter.Get<int>(parts[0]);
                if (maxsize > 10000)
                {
                    epp.MaxSheetSize = maxsize;
                }
            }
            var url = epp.SaveToZip(exportPath);
            // The job is marked finished before the result check, so both outcomes end polling.
            result.state = 2;
            if (string.IsNullOrEmpty(url))
            {
                result.success = false;
                result.message = "导出文件失败";
                return;
            }
            // On success the message carries the download path relative to the site root, matching
            // the folder from GetServerExportPath.
            result.message = string.Format("ExportFiles/{0}/{1}", CurrentOperId, url);
        }

        /// <summary>
        /// Applies the operator's saved grid layout, then price rights. col_id, col_name and
        /// col_visible are '&amp;'-joined lists aligned by position; col_id "price&amp;item_no"
        /// with col_visible "1&amp;0" leaves only price. Ids not in _cols and row_number are
        /// skipped, and columns absent from the layout are dropped because _cols is replaced by the
        /// new list.
        /// </summary>
        private void SetColumns(List<PriceGrantType> priceGrants, t_sys_columns colSetting)
        {
            if (colSetting != null && !string.IsNullOrEmpty(colSetting.col_id))
            {
                var cols = new List<TColumn>();
                var col_ids = colSetting.col_id.Split(new char[] { '&' });
                string[] col_names = null;
                string[] col_visibles = null;
                if (!string.IsNullOrEmpty(colSetting.col_name))
                {
                    col_names = colSetting.col_name.Split(new char[] { '&' });
                }

                if (!string.IsNullOrEmpty(colSetting.col_visible))
                {
                    col_visibles = colSetting.col_visible.Split(new char[] { '&' });
                }
                for (int i = 0; i < col_ids.Length; i++)
                {
                    var name = col_ids[i];
                    if (name == "row_number") continue;
                    // SingleOrDefault throws if two columns share a field name; because the match
                    // is removed, a repeated id in the layout finds nothing the second time.
                    var col = _cols.SingleOrDefault(c => c.FieldName == name);
                    if (col != null)
                    {
                        _cols.Remove(col);
                        // Hidden columns are removed and not re-added, so they are left out of the
                        // export.
                        if (col_visibles != null && i < col_visibles.Length && col_visibles[i] == "0") continue;//不可见列不导出

                        if (col_names != null && i < col_names.Length)
                        {
                            col.HeadText = col_names[i];
                        }
                        cols.Add(col);
                    }
                }
                _cols = cols;
            }

            // The routine right keeps every price column; otherwise each price right present in
            // the list drops its matching column.
            if (priceGrants.Contains(PriceGrantType.routine))
            {
                return;
            }

            if (priceGrants.Contains(PriceGrantType.price))
            {
                _cols.RemoveAll(c => c.FieldName == "price");
            }

            if (priceGrants.Contains(PriceGrantType.base_price))
            {
                _cols.RemoveAll(c => c.FieldName == "base_price");
            }

            if (priceGrants.Contains(PriceGrantType.scheme_price))
            {
                _cols.RemoveAll(c => c.FieldName == "scheme_price");
            }

            if (priceGrants.Contains(PriceGrantType.sale_price))
            {
                _cols.RemoveAll(c => c.FieldName == "sale_price");
            }

            if (priceGrants.Contains(PriceGrantType.vip_price))
            {
                _cols.RemoveAll(c => c.FieldName == "vip_price");
            }
        }

        /// <summary>
        /// Renames query columns to their header text; it needs a table column for each field in
        /// _cols, and the query is asked for exactly those fields.
        /// </summary>
        private void SetDataTableColumnName(DataTable data)
        {
            foreach (var col in _cols)
            {
                data.Columns[col.FieldName].ColumnName = col.HeadText;
            }
        }

        private string GetServerExportPath()
        {
            // Each operator gets a folder under ~/ExportFiles, matching the path placed in the
            // returned message.
            string exportPath = HostingEnvironment.MapPath(string.Format("~/ExportFiles/{0}", CurrentOperId));
            if (!Directory.Exists(exportPath))
            {
                var dir = Directory.CreateDirectory(exportPath);
                var dirSecurity = new DirectorySecurity();
                // Only on first creation: grants Modify to IIS_IUSRS, inherited by subfolders only
                // (ContainerInherit with InheritOnly), not by files or by the folder itself.
                dirSecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dir.SetAccessControl(dirSecurity);
            }

            return exportPath;
        }

        /// <summary>
        /// Static, so jobs outlive the per-request controller and are shared by all requests;
        /// lookups and changes go through lock(_exportList).
        /// </summary>
        private static List<ExportResponseDTO> _exportList = new List<ExportResponseDTO>();

        /// <summary>
        /// Pairs a query field name with the sheet header; HeadText may be replaced from the saved
        /// layout.
        /// </summary>
        private class TColumn
        {
            public string FieldName { get; set; }
            public string  HeadText { get; set; }

            public TColumn(string field, string text)
            {
                FieldName = field;
                HeadText = text;
            }
        }
    }
}
