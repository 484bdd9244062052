/*
 * Holds the metadata, helpers and response shapes for cloud reports. Extension methods on
 * YunReportDTO pick out system reports by type number, build a report's menu URL from its query
 * type and code, and read typed values from the report's SystemData JSON. YunReportFile maps a
 * file type to the local folder that stores it. YunReportDTO and ReportParameter are built from
 * the t_yun_report and t_yun_report_param entities through explicit casts. ReportParameter also
 * turns a SQL type name into a CLR type and a SqlDbType for building query parameters.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Yun
{
    /// <summary>
    /// Helpers that classify a report, route it to a page and read its JSON system properties.
    /// </summary>
    public static class YunReportExtension
    {
        /// <summary>
        /// 判断是否系统报表
        /// </summary>
        /// <param name="reportDTO"></param>
        /// <returns></returns>
        public static bool IsSystemReport(this YunReportDTO reportDTO)
        {
            // The comparison is ordinal and case-sensitive, so only a TypeNo of exactly "100A"
            // counts; "100a", a null TypeNo or a null report all give false.
            return reportDTO != null &&
                string.Equals(reportDTO.TypeNo, "100A");
        }

        /// <summary>
        /// 获取云报表菜单的URL
        /// </summary>
        /// <param name="reportDTO"></param>
        /// <returns></returns>
        public static string GetYunReportMenuUrl(this YunReportDTO reportDTO)
        {
            // The page depends only on QueryType, and Code is inserted into the query string as it
            // is; for example, QueryType 1 with Code "R01" gives
            // "~/WebPages/Yun/DynamicYunRpt.html?flag=R01".
            switch (reportDTO.QueryType)
            {
                //列表
                case 0:
                    return string.Format("~/WebPages/Yun/YunReport.html?flag={0}", reportDTO.Code);
                //图表
                case 1:
                    return string.Format("~/WebPages/Yun/DynamicYunRpt.html?flag={0}", reportDTO.Code);
                // Any QueryType other than 0 or 1 throws instead of returning a URL, so callers
                // must handle NotSupportedException.
                default:
                    throw new NotSupportedException("不支持的云报表类型");
            }
        }

        /// <summary>
        /// Reads one top-level property of SystemData and converts it to T, or returns default(T)
        /// when there is nothing to read.
        /// </summary>
        public static T GetSystemData<T>(this YunReportDTO reportDTO, string key)
        {
            // Falls back to default(T) for a null report, a report that is not a system report, a
            // blank key or empty SystemData.
            if (reportDTO != null &&
                reportDTO.IsSystemReport() &&
                !string.IsNullOrWhiteSpace(key) &&
                !string.IsNullOrEmpty(reportDTO.SystemData))
            {
                // SystemData is parsed again on every call; text that is not a JSON object makes
                // JObject.Parse throw.
                var jobj = JObject.Parse(reportDTO.SystemData);
                // The key is matched exactly as given, and a missing property also leads to
                // default(T).
                if (jobj[key] != null)
                {
                    // ToObject throws if the JSON value cannot be converted to T, for example the
                    // text "abc" read as int.
                    return jobj[key].ToObject<T>();
                }
            }

            return default(T);
        }
    }

    /// <summary>
    /// Describes one file belonging to a cloud report, giving its server name, local names and the
    /// local folder for its type.
    /// </summary>
    public class YunReportFile
    {
        private const string _dirGrid = "~/ColumnsData";
        private const string _dirPrint = "~/ColumnsData/Print";

        public YunReportFileType FileType { get; set; }

        /// <summary>
        /// 服务器指定名
        /// </summary>
        public string ServerName { set; get; }

        /// <summary>
        /// 本地指定名(除了本地的配置文件是固定命名外, 其
        /// </summary>
        public string LocalName { get; set; }

        /// <summary>
        /// 本地模板文件名, 得考虑到目前的模板与字典模板机制不一样, 所有的本地配置文件, 都得考虑到动态条件模板事先, 配置文件名称 + Temp
        /// </summary>
        public string LocalFileBaseName { set; get; }

        /// <summary>
        /// 本地只超存在动态报表的json数据文件, 一个报表重用一个或者多个, 
        /// 则这个属性给哪个动态报表使用了, 空则不参与动态报表使用
        /// </summary>
        public string LocalDynamicName { set; get; }

        /// <summary>
        /// 不同的文件类型, 定义了不同的本地存储的路径, grid配置文件是存储在 ~/ColumnsData目录下
        /// 打印的配置文件 ~/ColumnsData/Print
        /// </summary>
        public string LocalBasePath
        {
            // GridJson files go to "~/ColumnsData" and PrintJson files to "~/ColumnsData/Print";
            // RawSql and Stimulsoft files get an empty string, so callers must deal with a type
            // that has no folder.
            get
            {
                if (FileType == YunReportFileType.GridJson)
                    return _dirGrid;
                else if (FileType == YunReportFileType.PrintJson)
                    return _dirPrint;
                else
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Result envelope with a success flag and a message; the generic subclass adds a data payload.
    /// </summary>
    public class YunResponseDTO
    {
        public bool success { get; set; }
        public string message { get; set; }
    }

    public class YunResponseDTO<T> : YunResponseDTO
    {
        public T data { get; set; }
    }
    
    /// <summary>
    /// Metadata of one cloud report; Code and QueryType decide the menu URL built by
    /// GetYunReportMenuUrl.
    /// </summary>
    public class YunReportDTO: BaseEntityDTO
    {
        public string Id { set; get; }

        /// <summary>
        /// 报表标题，显示在列表上的，随便配置
        /// </summary>
        public string Title { set; get; }
        
        /// <summary>
        /// 报表标记，不能重复（配置时用户填写），用于指定查询的3个返回行之一，目前是作为网格数据的事件对比
        /// </summary>
        public string Code { set; get; }
        
        /// <summary>
        /// 报表分类ID
        /// </summary>
        public string TypeNo { set; get; }
        
        /// <summary>
        /// 调用的查询名称
        /// </summary>
        public string QueryName { set; get; }
        
        /// <summary>
        /// 查询返回值类型，0=网格，1=图表
        /// </summary>
        public int QueryType { set; get; }
        
        /// <summary>
        /// 网格默认排序，多字段以逗号分隔，倒序为字段加“DESC”
        /// </summary>
        public string DefaultSort { set; get; }

        /// <summary>
        /// 网格默认排序方向，ASC,DESC
        /// </summary>
        public string SortOrder { get; set; }
        
        /// <summary>
        /// 报表说明
        /// </summary>
        public string Desc { set; get; }
        
        /// <summary>
        /// 报表创建者
        /// </summary>
        public string Author { set; get; }
        
        /// <summary>
        /// 报表创建日期
        /// </summary>
        public DateTime UploadDate { set; get; }
        
        /// <summary>
        /// 报表下载次数
        /// </summary>
        public int DownloadCount { set; get; }

        /// <summary>
        /// 模块是否被引用
        /// </summary>
        public bool Used { get; set; }
        
        /// <summary>
        /// 缩略图
        /// </summary>
        public string Thumbnail { set; get; }
        
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { set; get; }
        
        /// <summary>
        /// 本程序要求的版本号
        /// </summary>
        public string RequiredVer { set; get; }

        /// <summary>
        /// 本地的版本号
        /// </summary>
        public string LocalVersion { get; set; }

        /// <summary>
        /// 是否有新版本
        /// </summary>
        public bool HasNewVersion { get; set; }

        /// <summary>
        /// 系统属性Json 特殊模块添加特殊属性
        /// </summary>
        public string SystemData { get; set; }

        /// <summary>
        /// Parameters of the report's query; the constructor leaves this null.
        /// </summary>
        public List<ReportParameter> Parameters { set; get; }

        public YunReportDTO()
        {
            // Only reports built with this constructor start as ascending; the explicit cast below
            // replaces the value with the entity's SortOrder, even when that is null.
            SortOrder = "ASC";//默认正序
        }

        /// <summary>
        /// Copies twelve fields from the stored entity; Used, LocalVersion, HasNewVersion,
        /// SystemData, Thumbnail, UploadDate, DownloadCount and Parameters keep their defaults and
        /// must be filled elsewhere.
        /// </summary>
        public static explicit operator YunReportDTO(t_yun_report item)
        {
            return new YunReportDTO
            {
                Id = item.Id,
                Title = item.Title,
                TypeNo = item.TypeNo,
                Code = item.Code,
                QueryName = item.QueryName,
                QueryType = item.QueryType,
                Desc = item.Desc,
                Author = item.Author,
                DefaultSort = item.DefaultSort,
                SortOrder = item.SortOrder,
                Version = item.Version,
                RequiredVer = item.RequiredVer
            };
        }
    }

    /// <summary>
    /// One query parameter of a report, with the SQL metadata used to pick its CLR type and
    /// SqlDbType.
    /// </summary>
    public class ReportParameter
    {
        public string ReportId { set; get; }

        public string Name { set; get; }
        
        public string Desc { set; get; }
        
        public string DataType { set; get; }
        
        public bool IsUserInput { set; get; }

        public string SqlTypeName { set; get; }

        public int Length { set; get; }

        public int MaxLength { set; get; }

        public int Order { set; get; }

        public bool IsOutParam { set; get; }

        public bool IsNullable { set; get; }

        public byte Precision { set; get; }

        public byte? Scale { set; get; }

        /// <summary>
        /// Maps the SQL type name to a CLR type, choosing the nullable form when IsNullable is set;
        /// for example "Decimal" with IsNullable true gives decimal?.
        /// </summary>
        public Type GetCShartType()
        {
            // String is the fallback for a blank type name and for any name not listed below, such
            // as "varchar" or "bigint".
            Type valueType = typeof(string);
            if (!string.IsNullOrWhiteSpace(SqlTypeName))
            {
                // Lower-casing lets "INT", "Int" and "int" all match.
                switch (SqlTypeName.ToLower())
                {
                    // All three integer sizes map to int, so a tinyint or smallint value is read
                    // as a full int.
                    case "int":
                    case "tinyint":
                    case "smallint":
                        valueType = IsNullable ? typeof(int?) : typeof(int);
                        break;
                    case "decimal":
                    case "numeric":
                        valueType = IsNullable ? typeof(decimal?) : typeof(decimal);
                        break;
                    // SQL float maps to double; decimal and numeric map to decimal.
                    case "float":
                        valueType = IsNullable ? typeof(double?) : typeof(double);
                        break;
                    case "bit":
                        valueType = IsNullable ? typeof(bool?) : typeof(bool);
                        break;
                    case "datetime":
                        valueType = IsNullable ? typeof(DateTime?) : typeof(DateTime);
                        break;
                    case "uniqueidentifier":
                        valueType = IsNullable ? typeof(Guid?) : typeof(Guid);
                        break;
                }
            }
            return valueType;
        }

        /// <summary>
        /// Unlike GetCShartType, IsNullable plays no part here; the same name always gives the same
        /// SqlDbType.
        /// </summary>
        public SqlDbType GetSqlDbType()
        {
            // VarChar is returned for a blank name and for any unlisted name, including "varchar"
            // itself.
            SqlDbType sqlDbType = SqlDbType.VarChar;
            if (!string.IsNullOrWhiteSpace(SqlTypeName))
            {
                switch (SqlTypeName.ToLower())
                {
                    // "text" and "nvarchar" have their own cases here, while GetCShartType maps
                    // both to string through its fallback.
                    case "text": return SqlDbType.Text;
                    case "nvarchar": return SqlDbType.NVarChar;
                    case "int": return SqlDbType.Int;
                    case "tinyint": return SqlDbType.TinyInt;
                    case "smallint": return SqlDbType.SmallInt;
                    case "decimal":
                    case "numeric":
                        return SqlDbType.Decimal;
                    case "float": return SqlDbType.Float;
                    case "bit": return SqlDbType.Bit;
                    case "datetime": return SqlDbType.DateTime;
                    case "uniqueidentifier": return SqlDbType.UniqueIdentifier;
                }
            }
            return sqlDbType;
        }

        /// <summary>
        /// Copies only the five descriptive fields; SqlTypeName and IsNullable stay unset, so a
        /// parameter built this way gives string from GetCShartType and VarChar from GetSqlDbType
        /// until they are filled in.
        /// </summary>
        public static explicit operator ReportParameter(t_yun_report_param item)
        {
            return new ReportParameter
            {
                ReportId = item.ReportId,
                Name = item.Name,
                Desc = item.Desc,
                DataType = item.DataType,
                IsUserInput = item.IsUserInput
            };
        }
    }
}
