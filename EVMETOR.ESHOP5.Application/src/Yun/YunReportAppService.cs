/*
 * Runs cloud reports backed by stored procedures. It finds a report by menu id in t_yun_report and
 * reads the procedure's parameter list from the SQL Server catalog. Query can first run the
 * procedure in sum mode to get the footer row and total count, then runs it again for the rows.
 * Each parameter is filled from paging, sort or login data, or from the client's JSON. On a
 * report's first query the result columns are passed to SysColumnDictionary and written out as a
 * grid file, and Export reuses Query to feed the base Excel writer.
 */
namespace EVMETOR.ESHOP5.Application.Yun
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;
    using System.Data.Entity;

    /// <summary>
    /// 云报表应用层
    /// </summary>
    public class YunReportAppService : BaseReportAppService<BaseReportDTO>
    {
        /// <summary>
        /// 获取报表 Sql语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Query and GetReportSum call the stored procedure named by the report rather than a
            // SQL string, so these base hooks return empty strings.
            return string.Empty;
        }

        /// <summary>
        /// 获取合计Sql语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }
        /// <summary>
        /// 获取默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

        /// <summary>
        /// 云报表处理通用查询
        /// </summary>
        /// <param name="data">客户端查询条件集合</param>
        /// <param name="queryParam">系统控制字段</param>
        /// <param name="sum">系统合计行，可空</param>
        public YunQueryDTO Query(JObject data, ReportQueryParam queryParam, ReportDynamicSumDTO<object> sum)
        {
            string menuId = data["menuId"].ToString();
            YunReportDTO report = this.GetReportInfo(menuId);
            if (report == null)
            {
                throw new Exception("未能找到报表参数信息！");
            }

            YunQueryDTO resultDto = new YunQueryDTO();

            // 读取存储过程的参数信息
            var procParams = ReadStoredProcedureParameters(report.QueryName);

            // 没有提供合计信息时，先查询一次合计行
            if (sum == null)
            {
                // A caller that already has the totals, for example from an earlier GetReportSum
                // call, can pass them in and so avoid a second sum run.
                sum = GetReportSum(report, data, queryParam, procParams);
            }

            resultDto.Feet = new List<object>();
            // When the procedure has no @_is_sum parameter, sum is an empty object: RowCount is
            // the int default 0 and Feet stays empty.
            resultDto.RowCount = sum.total;
            if (sum.row != null)
            {
                resultDto.Feet.Add(sum.row);
            }

            // 创建查询条件
            var sqlParams = CreateQueryParameters(report, data, queryParam, procParams, false);

            // 执行查询
            using (var dt = Repository.Database.SqlQueryForDatatable(report.QueryName, CommandType.StoredProcedure, sqlParams.ToArray()))
            {
                resultDto.Rows = new List<object>();
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        resultDto.Rows.Add(row.ToDynamicObject());
                    }
                }

                // 导出表格列
                if (dt != null && report.QueryType == 1 && !SysColumnDictionary.IsReportLoaded(report.Code))
                {
                    resultDto.Columns = this.GetColumns(report, dt);
                }
            }

            return resultDto;
        }

        /// <summary>
        /// 云报表处理合计值
        /// </summary>
        public ReportDynamicSumDTO<object> GetReportSum(JObject data, ReportQueryParam queryParam)
        {
            string menuId = data["menuId"].ToString();
            YunReportDTO report = this.GetReportInfo(menuId);
            if (report == null)
            {
                throw new Exception("未能找到报表参数信息！");
            }
            // 读取存储过程的参数信息
            var procParams = ReadStoredProcedureParameters(report.QueryName);

            return GetReportSum(report, data, queryParam, procParams);
        }

        /// <summary>
        /// 获取统计数据
        /// </summary>
        private ReportDynamicSumDTO<object> GetReportSum(YunReportDTO report, JObject data, ReportQueryParam queryParam, List<ReportParameter> procParams)
        {
            ReportDynamicSumDTO<object> result = new ReportDynamicSumDTO<object>();

            // 不支持统计直接返回
            if (!procParams.Exists(p => p.Name.Equals("@_is_sum", StringComparison.CurrentCultureIgnoreCase)))
            {
                return result;
            }

            var sqlParams = CreateQueryParameters(report, data, queryParam, procParams, true);

            using (var dt = Repository.Database.SqlQueryForDatatable(report.QueryName, CommandType.StoredProcedure, sqlParams.ToArray()))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row of the sum result is used. Its row_count column, when
                    // present, supplies the total row count.
                    result.row = dt.Rows[0].ToDynamicObject();
                    if (dt.Columns.Contains("row_count"))
                    {
                        result.total = dt.Rows[0]["row_count"].TryInt();
                    }
                    // 行号标记为0
                    var rowFake = (IDictionary<string, object>)result.row;
                    if (rowFake.ContainsKey("rn"))
                    {
                        rowFake["rn"] = 0;
                    }
                    else
                    {
                        rowFake.Add("rn", 0);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 获取存储过程参数
        /// </summary>
        private List<ReportParameter> ReadStoredProcedureParameters(string name)
        {
            // For a stored procedure, syscolumns lists its parameters. Joining systypes on
            // xusertype gives each parameter's name, including its @, and its type name. An
            // unknown procedure name makes OBJECT_ID yield null, so the list comes back empty.
            string sql = @"SELECT a.name AS Name, b.name AS SqlTypeName
FROM syscolumns a
INNER JOIN systypes b ON a.xusertype = b.xusertype
WHERE a.id = OBJECT_ID(@name, 'P')";

            return Repository.Database.SqlQuery<ReportParameter>(sql, new SqlParameter("@name", (object)name ?? DBNull.Value)).ToList();
        }

        /// <summary>
        /// 创建查询参数集合
        /// </summary>
        private List<SqlParameter> CreateQueryParameters(YunReportDTO report, JObject data, ReportQueryParam queryParam, List<ReportParameter> procParams, bool isSum)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            string sortField = string.Empty;
            string sortOrder = string.Empty;
            // 排序
            if (!string.IsNullOrEmpty(queryParam.SortField))
            {
                sortField = queryParam.SortField;
                sortOrder = queryParam.OrderType;
            }
            // 否则取默认排序
            else if (!string.IsNullOrEmpty(report.DefaultSort))
            {
                sortField = report.DefaultSort;
                sortOrder = report.SortOrder;
            }
            if (!sortOrder.Equals("DESC", StringComparison.CurrentCultureIgnoreCase))
            {
                sortOrder = "ASC";
            }

            // One SqlParameter is created per procedure parameter, so every parameter of the
            // procedure is sent. Any parameter not mapped below and not supplied by the client is
            // sent as DBNull.
            foreach (var procParam in procParams)
            {
                object sqlValue = DBNull.Value;
                var parmType = procParam.GetCShartType();

                string paramName = procParam.Name;
                // Names are compared without the leading @ and are given exactly one @ again when
                // the SqlParameter is built.
                if (paramName.StartsWith("@"))
                {
                    paramName = paramName.Substring(1);
                }
                // 特殊性系统参数
                switch (paramName)
                {
                    case "begin":
                        sqlValue = queryParam.BeginIndex;
                        break;
                    case "end":
                        sqlValue = queryParam.EndIndex;
                        break;
                    case "sort":
                        sqlValue = sortField;
                        break;
                    case "order":
                        sqlValue = sortOrder;
                        break;
                    // 登录登录编号
                    case "_oper_id":
                        sqlValue = queryParam.LoginOperId;
                        break;
                    // 当前门店编号
                    case "_branch_no":
                        sqlValue = queryParam.LoginBranchNo;
                        break;
                    // 经营方式
                    case "_trade_type":
                        sqlValue = queryParam.LoginBranchTradeType;
                        break;
                    // 所属区域
                    case "_area_no":
                        sqlValue = queryParam.LoginBranchArea;
                        break;
                    // 区域经理
                    case "_is_am":
                        sqlValue = queryParam.IsAreaManager;
                        break;
                    // 是否合计行
                    case "_is_sum":
                        sqlValue = isSum;
                        break;
                    // 客户特殊类型，这部分数据由客户端提供值
                    default:
                        // Client values are looked up by the bare name, so @branch_no reads
                        // data["branch_no"]. Each value is converted to the type derived from the
                        // SQL type; a failed conversion is swallowed and leaves DBNull.
                        if (data[paramName] != null)
                        {
                            try
                            {
                                sqlValue = data[paramName].ToObject(parmType);
                            }
                            catch { }
                        }
                        break;
                }

                SqlParameter sqlParam = new SqlParameter();
                sqlParam.ParameterName = $"@{paramName}";
                sqlParam.Value = sqlValue;

                sqlParams.Add(sqlParam);
            }

            return sqlParams;
        }

        /// <summary>
        /// 云报表处理导出 只支持同步方式，会长时间阻塞操作
        /// </summary>
        public YunResponseDTO Export(JObject data, ReportQueryParam queryParam, List<ExcelColumn> columns)
        {
            YunResponseDTO response = new YunResponseDTO();
            // Passing null forces a fresh sum run. The Query call may also build columns and
            // record the report as loaded.
            YunQueryDTO queryResult = Query(data, queryParam, null);

            // 判断是否有数据
            if (queryResult.Rows == null || queryResult.Rows.Count == 0)
            {
                response.message = "没有导出数据！";
                return response;
            }
            else
            {
                List<object> rows = queryResult.Rows;
                if (queryResult.Feet.Count > 0)
                {
                    // rows is the same list object as queryResult.Rows, so the footer appended
                    // here ends up last among the rows passed to createExcel.
                    rows.AddRange(queryResult.Feet);
                }
                Dictionary<string, ExcelColumnFormatter> formatterDic = base.CreateExcelColumnFormatterDic();
                Dictionary<string, string> styleDic = base.CreateExcelColumnStyleDic();
                // Columns are written in the orderIndex order supplied by the client.
                List<ExcelColumn> columnSet = columns.OrderBy(e => e.orderIndex).ToList();
                string reportName = "report";
                if (data["reportName"] != null)
                {
                    reportName = data["reportName"].ToString();
                }

                // On success, the message carries the file path returned by createExcel rather
                // than text.
                string filePath = this.createExcel(queryResult.Rows, columnSet, formatterDic, styleDic, new Dictionary<string, JToken> { { "reportName", reportName } });
                response.success = true;
                response.message = filePath;
            }
            return response;
        }

        /// <summary>
        /// 按菜单编号取本地云报表信息（含参数），没有时返回 null
        /// </summary>
        public YunReportDTO GetReportInfo(string menuId)
        {
            var entity = Repository.t_yun_report.FirstOrDefault(r => r.MenuId == menuId);
            if (entity == null)
            {
                return null;
            }
            // The explicit conversion builds the DTO from the entity. Parameters are materialized
            // with ToList before they are converted, so that cast runs in memory rather than
            // inside the database query.
            YunReportDTO report = (YunReportDTO)entity;
            report.Parameters = Repository.t_yun_report_param.Where(p => p.ReportId == entity.Id).ToList().Select(p => (ReportParameter)p).ToList();
            return report;
        }

        /// <summary>
        /// 获取报表列
        /// </summary>
        private List<GridColumnDTO> GetColumns(YunReportDTO report, DataTable data)
        {
            List<GridColumnDTO> dynamicCols = new List<GridColumnDTO>();

            // 查询表格列
            foreach (DataColumn column in data.Columns)
            {
                var col = new GridColumnDTO();
                // Only the field names come from the result columns. Titles, widths and formatters
                // are filled into these same DTO instances by SysColumnDictionary.
                col.field = column.ColumnName;

                dynamicCols.Add(col);
            }
            List<t_sys_grid_column_setting> list = SysColumnDictionary.ReloadColumns(report.Code, dynamicCols);
            // The merged settings are written as the report's grid file before the DTOs are
            // returned.
            YunReportUtils.CreateGridFile(report.Code, list);
            return dynamicCols;
        }
    }
}
