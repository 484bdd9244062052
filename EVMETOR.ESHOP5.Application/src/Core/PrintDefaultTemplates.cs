using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 系统内置的打印模板、打印列与纸张，取自站点下的 JSON 文件：
    /// PrintData/页面编号.template.json（模板）、PrintData/页面编号.columns.json（单据打印列）、PrintData/papers.json（纸张），
    /// 报表打印列为 ColumnsData/Print/页面编号.json（云报表的打印文件也写在那里，见 YunReportFile.LocalBasePath）。
    /// 打印列文件为打印单元格数组（fld、title、width、hidden、idx、fmt、valign、halign，同 YunReportUtils.CreateGridFile 写出的）。
    /// 每次取得的是新的副本；页面没有自己的模板时取通用的空白模板（SheetQuery），没有该页面的打印列文件时索引器抛出 KeyNotFoundException。
    /// </summary>
    public static class PrintDefaultTemplates
    {
        private const string TemplateFile = "PrintData/{0}.template.json";
        private const string ColumnsFile = "PrintData/{0}.columns.json";
        private const string ReportColumnsFile = "ColumnsData/Print/{0}.json";

        private static readonly ConcurrentDictionary<string, string> Files = new ConcurrentDictionary<string, string>();

        public static readonly DefaultSet<PrintTemplateDTO> DefaultTemplates = new DefaultSet<PrintTemplateDTO>(TemplateFile, Load<PrintTemplateDTO>, PlainTemplate);

        public static readonly DefaultSet<List<PrintGridColumnDTO>> DefaultColumns = new DefaultSet<List<PrintGridColumnDTO>>(ColumnsFile, LoadCells);

        public static readonly DefaultSet<List<PrintGridColumnDTO>> DefaultReportColumns = new DefaultSet<List<PrintGridColumnDTO>>(ReportColumnsFile, LoadCells);

        /// <summary>内置纸张</summary>
        public static List<PrintPaperDTO> PrintPapers
        {
            get { return Load<List<PrintPaperDTO>>("PrintData/papers.json") ?? new List<PrintPaperDTO>(); }
        }

        /// <summary>页面是否有内置的报表打印列</summary>
        public static bool DefaultExists(string pageId)
        {
            return !string.IsNullOrWhiteSpace(pageId) && Read(string.Format(ReportColumnsFile, pageId)) != null;
        }

        /// <summary>丢弃页面已读取的文件，下次重新读取</summary>
        public static void Remove(string pageId)
        {
            string text;
            foreach (string file in new[] { TemplateFile, ColumnsFile, ReportColumnsFile })
            {
                Files.TryRemove(string.Format(file, pageId), out text);
            }
        }

        private static string Read(string fileName)
        {
            string text;
            if (Files.TryGetValue(fileName, out text))
            {
                return text;
            }
            // 文件不存在时不记住，之后再取时重新查看
            string root = HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
            string path = Path.Combine(root, fileName);
            if (!File.Exists(path))
            {
                return null;
            }
            return Files.GetOrAdd(fileName, File.ReadAllText(path, Encoding.UTF8));
        }

        private static T Load<T>(string fileName) where T : class
        {
            string json = Read(fileName);
            return json == null ? null : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>页面没有自己的内置模板时：通用的空白模板，归属该页面</summary>
        private static PrintTemplateDTO PlainTemplate(string pageId)
        {
            PrintTemplateDTO template = Load<PrintTemplateDTO>(string.Format(TemplateFile, "SheetQuery"));
            if (template != null)
            {
                template.page_id = pageId;
            }
            return template;
        }

        private static List<PrintGridColumnDTO> LoadCells(string fileName)
        {
            List<PrintCell> cells = Load<List<PrintCell>>(fileName);
            return cells == null ? null : cells.Select(c => new PrintGridColumnDTO
            {
                field = c.fld,
                title = c.title,
                width = c.width,
                hidden = c.hidden,
                orderIndex = c.idx,
                align = c.valign,
                halign = c.halign,
                formatter = c.fmt
            }).ToList();
        }

        /// <summary>打印列文件中的一个单元格</summary>
        private class PrintCell
        {
            public string fld { get; set; }
            public string title { get; set; }
            public int? width { get; set; }
            public bool hidden { get; set; }
            public int? idx { get; set; }
            public string fmt { get; set; }
            public string valign { get; set; }
            public string halign { get; set; }
        }

        /// <summary>按页面编号取内置数据</summary>
        public class DefaultSet<T> where T : class
        {
            private readonly string _file;
            private readonly Func<string, T> _load;
            private readonly Func<string, T> _plain;

            public DefaultSet(string file, Func<string, T> load, Func<string, T> plain = null)
            {
                _file = file;
                _load = load;
                _plain = plain;
            }

            public T this[string pageId]
            {
                get
                {
                    T value = _load(string.Format(_file, pageId)) ?? (_plain == null ? null : _plain(pageId));
                    if (value == null)
                    {
                        throw new KeyNotFoundException(string.Format("没有页面【{0}】的内置打印设置", pageId));
                    }
                    return value;
                }
            }
        }
    }
}
