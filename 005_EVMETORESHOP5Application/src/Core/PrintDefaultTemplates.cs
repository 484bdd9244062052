using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 系统内置的打印模板、打印列与纸张，取自站点下 PrintData 目录的 JSON 文件：
    /// 页面编号.template.json（模板）、页面编号.columns.json（单据打印列）、页面编号.report.json（报表打印列）、papers.json（纸张）。
    /// 每次取得的是新的副本；没有该页面的文件时索引器抛出 KeyNotFoundException。
    /// </summary>
    public static class PrintDefaultTemplates
    {
        private static readonly ConcurrentDictionary<string, string> Files = new ConcurrentDictionary<string, string>();

        public static readonly DefaultSet<PrintTemplateDTO> DefaultTemplates = new DefaultSet<PrintTemplateDTO>(".template.json");

        public static readonly DefaultSet<List<PrintGridColumnDTO>> DefaultColumns = new DefaultSet<List<PrintGridColumnDTO>>(".columns.json");

        public static readonly DefaultSet<List<PrintGridColumnDTO>> DefaultReportColumns = new DefaultSet<List<PrintGridColumnDTO>>(".report.json");

        /// <summary>内置纸张</summary>
        public static List<PrintPaperDTO> PrintPapers
        {
            get { return Load<List<PrintPaperDTO>>("papers.json") ?? new List<PrintPaperDTO>(); }
        }

        /// <summary>页面是否有内置的报表打印列</summary>
        public static bool DefaultExists(string pageId)
        {
            return !string.IsNullOrWhiteSpace(pageId) && Read(pageId + ".report.json") != null;
        }

        /// <summary>丢弃页面已读取的文件，下次重新读取</summary>
        public static void Remove(string pageId)
        {
            string text;
            foreach (string suffix in new[] { ".template.json", ".columns.json", ".report.json" })
            {
                Files.TryRemove(pageId + suffix, out text);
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
            string path = Path.Combine(root, "PrintData", fileName);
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

        /// <summary>按页面编号取内置数据</summary>
        public class DefaultSet<T> where T : class
        {
            private readonly string _suffix;

            public DefaultSet(string suffix)
            {
                _suffix = suffix;
            }

            public T this[string pageId]
            {
                get
                {
                    T value = Load<T>(pageId + _suffix);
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
