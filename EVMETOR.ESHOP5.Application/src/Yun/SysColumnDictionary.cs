/*
 * Keeps a process-wide dictionary of grid column settings, read from ColumnsData/_syscols.json
 * under the application root and overlaid with a per-report JSON file. It uses this dictionary to
 * turn a report's raw field list into formatted column settings. ReloadColumns holds _syncLock
 * while DoReloadColumns loads the files, matches each field to a setting, fills in defaults and
 * picks formatters from the field names. Each code that is processed is then recorded in
 * _loadList, which IsReportLoaded and RemoveReport read and edit under a lock on that same list.
 */
namespace EVMETOR.ESHOP5.Application.Yun
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using Newtonsoft.Json;
    using EVMETOR.ESHOP5.Entity;
    using IOPath = System.IO.Path;
    using IOFile = System.IO.File;

    /// <summary>
    /// 报表Api接口相关的帮助类
    /// <para>警告：不是线程安全的。</para>
    /// </summary>
    public class SysColumnDictionary
    {
        /// <summary>
        /// Taken only by ReloadColumns, around the whole load-and-merge of _cols. The other public
        /// methods lock _loadList instead.
        /// </summary>
        private static object _syncLock = new object();
        /// <summary>
        /// Holds the merged settings. It stays null until the base file is read successfully, so
        /// LoadFile() tries again on each call until then.
        /// </summary>
        private static List<t_sys_grid_column_setting> _cols = null;
        /// <summary>
        /// Report codes whose columns DoReloadColumns has already built.
        /// </summary>
        private static List<string> _loadList = new List<string>();
        /// <summary>
        /// 对应文件名
        /// </summary>
        private const string _fileName = "_syscols.json";

        /// <summary>
        /// 报表是否已经加载
        /// </summary>
        /// <param name="code">报表代号</param>
        public static bool IsReportLoaded(string code)
        {
            // Monitor.Enter sets gotLock only once the lock is actually taken, so the finally
            // block releases it only in that case.
            bool gotLock = false;
            try
            {
                System.Threading.Monitor.Enter(_loadList, ref gotLock);
                return _loadList.Contains(code);
            }
            finally
            {
                if (gotLock)
                {
                    System.Threading.Monitor.Exit(_loadList);
                }
            }
        }

        /// <summary>
        /// 移除已加载的报表
        /// </summary>
        /// <param name="code">报表代号</param>
        public static void RemoveReport(string code)
        {
            bool gotLock = false;
            try
            {
                System.Threading.Monitor.Enter(_loadList, ref gotLock);
                _loadList.Remove(code);
            }
            finally
            {
                if (gotLock)
                {
                    System.Threading.Monitor.Exit(_loadList);
                }
            }
        }

        /// <summary>
        /// 设置列信息默认值
        /// </summary>
        private static void SetColDefaultValue(t_sys_grid_column_setting col)
        {
            // Fills only values that are null or empty, so values from the JSON files are kept.
            // For example, a setting with width null and align "right" ends with width 100 and
            // align "right".
            if (String.IsNullOrEmpty(col.checkbox))
            {
                col.checkbox = "0";
            }
            if (String.IsNullOrEmpty(col.sortable))
            {
                col.sortable = "1";
            }
            if (String.IsNullOrEmpty(col.hidden))
            {
                col.hidden = "0";
            }
            if (String.IsNullOrEmpty(col.editable))
            {
                col.editable = "0";
            }
            if (String.IsNullOrEmpty(col.isPrint))
            {
                col.isPrint = "1";
            }
            if (!col.width.HasValue)
            {
                col.width = 100;
            }
            if (String.IsNullOrEmpty(col.halign))
            {
                col.halign = "center";
            }
            if (String.IsNullOrEmpty(col.align))
            {
                col.align = "left";
            }
            if (String.IsNullOrEmpty(col.styler))
            {
                col.styler = String.Empty;
            }
            if (String.IsNullOrEmpty(col.formatter))
            {
                col.formatter = String.Empty;
            }
        }

        /// <summary>
        /// Reads the base dictionary at most once per process. If _cols already exists it returns
        /// at once; a missing file, empty text or a logged read or parse failure leaves _cols null.
        /// </summary>
        private static void LoadFile()
        {
            if (_cols != null)
            {
                return;
            }
            try
            {
                string fp = IOPath.Combine(HttpRuntime.AppDomainAppPath, "ColumnsData", _fileName);
                if (!IOFile.Exists(fp))
                {
                    return;
                }
                string json = IOFile.ReadAllText(fp, System.Text.Encoding.UTF8);
                if (String.IsNullOrEmpty(json))
                {
                    return;
                }
                _cols = JsonConvert.DeserializeObject<List<t_sys_grid_column_setting>>(json);
            }
            catch (Exception exc)
            {
                EVMETOR.ESHOP5.Common.Logger.Error(String.Format("系统列字典读取出错：{0}", exc.Message));
            }
        }

        /// <summary>
        /// Overlays a report's own file on the base dictionary. An entry with the same flag and
        /// field replaces the base entry at its position; other entries are appended. The file is
        /// read and merged on every call, so edits to it take effect on the next reload.
        /// </summary>
        private static bool LoadFile(string path)
        {
            LoadFile();
            try
            {
                if (!IOFile.Exists(path))
                {
                    return false;
                }
                string json = IOFile.ReadAllText(path, System.Text.Encoding.UTF8);
                if (String.IsNullOrEmpty(json))
                {
                    return false;
                }
                var cols = JsonConvert.DeserializeObject<List<t_sys_grid_column_setting>>(json);
                foreach (var item in cols)
                {
                    // This match is exact and case-sensitive on both flag and field, unlike the
                    // case-insensitive field lookup in DoReloadColumns.
                    int index = _cols.FindIndex(c => c.flag == item.flag && c.field == item.field);
                    if (index > -1)
                    {
                        _cols[index] = item;
                    }
                    else
                    {
                        _cols.Add(item);
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                EVMETOR.ESHOP5.Common.Logger.Error(String.Format("系统列字典读取出错：{0}", exc.Message));
                return false;
            }
        }

        /// <summary>
        /// 重整报表列信息，将自定义的信息载入报表列信息中。
        /// </summary>
        /// <param name="code">报表代号</param>
        /// <param name="cols">报表列数据集合</param>
        /// <returns>返回有列格式的集合</returns>
        public static List<t_sys_grid_column_setting> ReloadColumns(string code, List<GridColumnDTO> cols)
        {
            // Serializes reloads so that two requests never read and merge into _cols at the same
            // moment.
            bool gotLock = false;
            try
            {
                // lock
                System.Threading.Monitor.Enter(_syncLock, ref gotLock);
                return DoReloadColumns(code, cols);
            }
            finally
            {
                if (gotLock)
                {
                    System.Threading.Monitor.Exit(_syncLock);
                }
            }
        }

        /// <summary>
        /// 重整报表列信息，将自定义的信息载入报表列信息中。
        /// </summary>
        /// <param name="code">报表代号</param>
        /// <param name="cols">报表列数据集合</param>
        /// <returns>返回有列格式的集合</returns>
        private static List<t_sys_grid_column_setting> DoReloadColumns(string code, List<GridColumnDTO> cols)
        {
            // The per-report file name comes from YunReportUtils. Its LocalFileBaseName is also
            // the flag stamped on every returned setting.
            YunReportFile file = YunReportUtils.GetReportFileInfo(code, YunReportFileType.GridJson);
            string fp = IOPath.Combine(HttpRuntime.AppDomainAppPath, "ColumnsData", file.LocalDynamicName);
            LoadFile(fp);
            List<t_sys_grid_column_setting> loadedCols = new List<t_sys_grid_column_setting>();
            // With no dictionary loaded, the result is empty and the code is not recorded in
            // _loadList.
            if (_cols == null || _cols.Count == 0)
            {
                return loadedCols;
            }
            int order = 0;
            foreach (var item in cols)
            {
                // 特殊处理 行号
                if (item.field.Equals("rn", StringComparison.CurrentCultureIgnoreCase))
                {
                    item.title = "行号";
                    item.width = 50;
                    item.halign = "center";
                    item.align = "center";
                    item.formatter = "sum";

                    continue;
                }

                t_sys_grid_column_setting csetting;

                // Lookup order: first a setting for this field under this report's flag, then the
                // same field under any flag, then a blank setting titled with the field name.
                csetting = _cols.Find(c => c.field.Equals(item.field, StringComparison.CurrentCultureIgnoreCase) && c.flag == file.LocalFileBaseName);
                if (csetting == null)
                {
                    csetting = _cols.Find(c => c.field.Equals(item.field, StringComparison.CurrentCultureIgnoreCase));
                }
                if (csetting == null)
                {
                    csetting = new t_sys_grid_column_setting();
                    csetting.title = item.field;
                }

                SetColDefaultValue(csetting);

                // csetting may be the instance held in _cols. The new orderIndex and flag, and the
                // formatter and align written below, therefore stay in the cached dictionary and
                // are seen by later reloads.
                csetting.orderIndex = order++;
                csetting.flag = file.LocalFileBaseName;

                item.orderIndex = csetting.orderIndex;
                item.title = csetting.title;
                item.flag = csetting.flag;
                // Only the exact string "1" maps to true; any other value, including "true", gives
                // false.
                item.checkbox = csetting.checkbox == "1" ? true : false;
                item.sortable = csetting.sortable == "1" ? true : false;
                item.hidden = csetting.hidden == "1" ? true : false;
                item.editable = csetting.editable == "1" ? true : false;
                item.isPrint = csetting.isPrint;
                item.width = csetting.width;
                item.halign = csetting.halign;
                item.align = csetting.align;
                item.styler = csetting.styler;
                item.formatter = csetting.formatter;

                // These corrections apply only when no formatter is set. The field name
                // checks run in sequence, so the last match wins; for example "rate_amt" ends up
                // as "percent".
                if (String.IsNullOrEmpty(csetting.formatter))
                {
                    // 格式相关的校正
                    if (item.field.Contains("qty") || item.field.Contains("qnty"))
                    {
                        // Quantity fields are the only case that also changes alignment. Amount,
                        // rate and date fields keep the alignment that came from the setting.
                        item.formatter = "qty";
                        item.align = "right";
                    }
                    if (item.field.Contains("amt") || item.field.Contains("amount") || item.field.Contains("money"))
                    {
                        item.formatter = "amount";
                    }
                    if (item.field.Contains("rate"))
                    {
                        item.formatter = "percent";
                    }
                    if (item.field.Contains("date"))
                    {
                        item.formatter = "datetime";
                    }
                    // 把最后的格式添加以备用
                    csetting.formatter = item.formatter;
                    csetting.align = item.align;
                }

                loadedCols.Add(csetting);
            }
            // 对该报表进行标记
            lock (_loadList)
            {
                // The code is recorded even when some fields had no dictionary entry, so
                // IsReportLoaded returns true after any reload that found a non-empty dictionary.
                _loadList.Add(code);
            }
            return loadedCols;
        }
    }
}
