using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 表格类应用服务基类：查询条件参数、精确/模糊匹配、商品数据权限与 Excel 导出
    /// </summary>
    public class BaseGridAppService : BaseAppService
    {
        #region 查询参数

        /// <summary>
        /// 前台指定为精确匹配的字段（条件 exactFields）
        /// </summary>
        protected List<string> GetExactQueryFields(Dictionary<string, JToken> conditions)
        {
            if (conditions == null || !conditions.ContainsKey("exactFields") || conditions["exactFields"] == null
                || conditions["exactFields"].Type == JTokenType.Null)
            {
                return new List<string>();
            }
            return conditions["exactFields"].ToObject<List<string>>() ?? new List<string>();
        }

        /// <summary>
        /// 精确匹配的字段去掉参数值末尾的 %（前缀匹配变为精确匹配）
        /// </summary>
        protected void FilterExactQueryFields(Dictionary<string, JToken> conditions, IList<SqlParameter> parameters)
        {
            List<string> exactFields = GetExactQueryFields(conditions);
            foreach (SqlParameter p in parameters)
            {
                string value = p.Value as string;
                if (value != null && value.EndsWith("%") && exactFields.Contains(p.ParameterName.TrimStart('@')))
                {
                    p.Value = value.TrimEnd('%');
                }
            }
        }

        /// <summary>
        /// isPart 为 true 时返回前缀匹配的参数值（末尾加 %），否则原值
        /// </summary>
        protected string GetExactOrPartParam(string value, bool isPart)
        {
            return isPart ? value + "%" : value;
        }

        /// <summary>
        /// 由查询条件中非空的字段生成参数 @字段（前缀匹配，精确字段除外）
        /// </summary>
        protected List<SqlParameter> CreateSqlParametersFromJson(Dictionary<string, JToken> conditions, params string[] fields)
        {
            var parameters = new List<SqlParameter>();
            foreach (string field in fields)
            {
                if (conditions.ContainsKey(field) && conditions[field] != null && conditions[field].Type != JTokenType.Null)
                {
                    string value = conditions[field].ToObject<string>().Trim();
                    if (value.Length > 0)
                    {
                        parameters.Add(new SqlParameter("@" + field, value + "%"));
                    }
                }
            }
            FilterExactQueryFields(conditions, parameters);
            return parameters;
        }

        /// <summary>
        /// 追加商品数据权限条件（商品表别名 b）。启用数据权限而操作员无任何权限时返回 false。
        /// </summary>
        protected bool SetItemGrant(string currentOperId, StringBuilder where)
        {
            if (currentOperId == SupperOperId || !UsePriceDataAuthorization())
            {
                return true;
            }
            DataRightType type;
            string grantData;
            if (!CheckDataGrant(currentOperId, out type, out grantData))
            {
                return false;
            }
            if (string.IsNullOrEmpty(grantData))
            {
                return true;
            }
            if (type == DataRightType.Class)
            {
                where.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0}) OR b.item_clsno IN({0})) ", grantData);
            }
            else if (type == DataRightType.Brand)
            {
                where.AppendFormat(" AND (b.item_brand IN({0}) OR left(b.item_brand,2) IN({0}) OR left(b.item_brand,1) IN({0})) ", grantData);
            }
            return true;
        }

        #endregion

        #region 导出

        /// <summary>
        /// 列的格式化方法（按 formatter 名或字段名），子类按需添加
        /// </summary>
        protected virtual Dictionary<string, ExcelColumnFormatter> CreateExcelColumnFormatterDic()
        {
            return new Dictionary<string, ExcelColumnFormatter>();
        }

        /// <summary>
        /// 各类列（formatter 名）的单元格格式
        /// </summary>
        protected virtual Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            var dic = new Dictionary<string, string>
            {
                { "date", SysSettingSrv.GetDateFormat() },
                { "datetime", "yyyy-MM-dd HH:mm:ss" },
                { "qty", SysSettingSrv.GetQtyFormat() },
                { "price", SysSettingSrv.GetPriceFormat() },
                { "amount", SysSettingSrv.GetAmountFormat() },
                { "rate", SysSettingSrv.GetRateFormat() }
            };
            HandleExcelColumnStyleDic(dic);
            return dic;
        }

        /// <summary>
        /// 子类补充或修改列格式
        /// </summary>
        protected virtual void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
        }

        /// <summary>
        /// 生成 Excel 文件（65535 行起用 xlsx），返回客户端下载路径
        /// </summary>
        protected virtual string createExcel<T>(List<T> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters,
            Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            bool is2007 = rows.Count >= 65535;
            string reportName = conditions != null && conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            string fileName = CreateFileName(reportName, is2007);
            string excelFile = Path.Combine(GetServerExportPath(), fileName);
            ExcelHelper.GenerateExcel(rows, columns.OrderBy(e => e.orderIndex).ToList(), formatters, styles, excelFile, is2007);
            return GetClientExportFilePath(fileName);
        }

        protected string CreateFileName(string reportName, bool is2007 = false)
        {
            if (string.IsNullOrEmpty(reportName))
            {
                reportName = "report";
            }
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                reportName = reportName.Replace(c, '_');
            }
            return string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), is2007 ? "xlsx" : "xls");
        }

        protected string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// 站点下的 ExportFiles 目录（不在请求中时为程序目录下的 ExportFiles）
        /// </summary>
        protected string GetServerExportPath()
        {
            string pathName = HttpContext.Current != null
                ? HttpContext.Current.Server.MapPath("~/ExportFiles")
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFiles");
            if (!Directory.Exists(pathName))
            {
                Directory.CreateDirectory(pathName);
            }
            return pathName;
        }

        #endregion
    }
}
