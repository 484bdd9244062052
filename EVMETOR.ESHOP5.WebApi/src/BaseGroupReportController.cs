/*
 * Adds grouped-report support to the report controller: the group app service builds a
 * grouping-and-sum mapping for one grid, and that mapping and its sum row are kept in the HTTP
 * session under keys derived from the posted gridFlag. CreateReportSum always rebuilds and stores
 * both entries. Query, QueryPrintData and Export get the mapping through GetReportMapping, which
 * rebuilds it only when the session has none or the is_save_group_mess setting is not "1". Each
 * action catches exceptions and reports them as success=false with the exception message, so
 * callers must check the success flag rather than the HTTP status.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 可分组报表Controller基类
    /// </summary>
    /// <typeparam name="TReportDTO"></typeparam>
    public class BaseGroupReportController<TReportDTO> : BaseReportController<TReportDTO>
        where TReportDTO : BaseReportDTO, new()
    {
        /// <summary>
        /// The app service is handed to the base controller, which exposes it as BaseAS; GroupAS
        /// below relies on BaseAS still being the group service passed here.
        /// </summary>
        public BaseGroupReportController(BaseGroupReportAppService<TReportDTO> groupAS) : base(groupAS) { }

        public BaseGroupReportAppService<TReportDTO> GroupAS
        {
            get
            {
                // The cast succeeds as long as BaseAS holds the object given to the constructor.
                return (BaseGroupReportAppService<TReportDTO>)BaseAS;
            }
        }

        /// <summary>
        /// 生成报表、分组、求和映射方法  
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override QueryOneResponseDTO<bool> CreateReportSum([FromBody]JObject data)
        {
            QueryOneResponseDTO<bool> response = new QueryOneResponseDTO<bool>();

            try
            {
                // A null data or a missing gridFlag makes this line throw; the catch below turns
                // that into an error response.
                string gridFlag = data["gridFlag"].ToObject<string>();
                // Keys are per grid, so several grids share one session without clashing, e.g.
                // gridFlag "sale" gives reportMapping_sale and reportSum_sale. GetReportMapping
                // builds the same key formats, and the two must stay identical.
                string sessionMapKey = string.Format("reportMapping_{0}", gridFlag);
                string sessionsumKey = string.Format("reportSum_{0}", gridFlag);
                //创建报表、分组、求和映射方法
                ReportSumDTO<TReportDTO> reportSum;
                Dictionary<string, JToken> dicParameter = CreateDic(data);
                // The mapping comes back as the return value and the sum row through the out
                // parameter; the operator, branch, trade type and area values of the current login
                // are passed along with the request fields.
                Dictionary<int, Object> reportMapping = GroupAS.CreateReportMapping(dicParameter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, out reportSum);
                //添加到session
                System.Web.HttpContext.Current.Session[sessionMapKey] = reportMapping;
                // Both entries are overwritten together, so later calls for this grid read a
                // mapping and a sum from the same build.
                System.Web.HttpContext.Current.Session[sessionsumKey] = reportSum;

                // True only signals that the mapping was built and stored; no report rows are
                // returned here.
                response.data = true;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 可分页报表、分组查询数据方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<TReportDTO> Query(JObject data)
        {
            GridResponseDTO<TReportDTO> response = new GridResponseDTO<TReportDTO>();

            try
            {
                // Each required field is checked explicitly so the client gets a message naming
                // the missing argument through Message.ArgNull; sort and order are optional.
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "rows");
                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "page");
                    return response;
                }
                if (data["gridFlag"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "gridFlag");
                    return response;
                }
                int rows = data["rows"].ToObject<int>();
                int page = data["page"].ToObject<int>();

                string sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                string order = data["order"] != null ? data["order"].ToObject<string>() : null;

                // Ascending is the default. Descending applies only when a sort column is given
                // and order is exactly "desc". The check is case-sensitive, so sort="amt" with
                // order="DESC" still sorts ascending.
                bool asc = true;
                if (!string.IsNullOrEmpty(sort))
                {
                    if (order == "desc")
                    {
                        asc = false;
                    }
                }

                // The sum row becomes the grid footer and its total becomes the row count for
                // paging. Without a sum, response.total keeps its default.
                ReportSumDTO<TReportDTO> reportSum = GetReportSum(data);
                // In this action time is passed to the service as null; only QueryPrintData fills
                // it from the stored sum.
                DateTime? time = null;
                if (reportSum!=null)
                {
                    response.footer.Add(reportSum.row);
                    response.total = reportSum.total;
                }
                //获取sessionMap
                Dictionary<int, Object> reportMapping = GetReportMapping(data);
                Dictionary<string, JToken> dicParameter = CreateDic(data);
                //分组查询数据以及分页处理
                List<TReportDTO> list = GroupAS.Query(reportMapping, page, rows, sort, asc, dicParameter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, time);
                // Rows are replaced only when the service returns a list, so a null result keeps
                // the response's default rows while the footer stays set.
                if (list != null)
                {
                    response.rows = list;
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 打印预览查询数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override QueryListResponseDTO<TReportDTO> QueryPrintData(JObject data)
        {
            QueryListResponseDTO<TReportDTO> response = new QueryListResponseDTO<TReportDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["gridFlag"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "gridFlag");
                    return response;
                }

                // Unlike Query, paging and sorting are not read here: the print preview asks the
                // service for all grouped rows, passing null page, null rows, no sort column and
                // ascending order.
                ReportSumDTO<TReportDTO> reportSum = GetReportSum(data);
                //获取sessionMap
                Dictionary<int, Object> reportMapping = GetReportMapping(data);
                Dictionary<string, JToken> dicParameter = CreateDic(data);
                DateTime? time = null;
                if (reportSum!=null)
	            {
		             // The time recorded on the stored sum is forwarded to the service; with no
		             // sum it stays null.
		             time = reportSum.time;
	            }
                //分组查询数据(非分页)
                List<TReportDTO> list = GroupAS.Query(reportMapping, null, null,null,true, dicParameter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, time);
                if (list != null)
                {
                    response.data = list;
                }
                //将求和行添加至data集合
                if (reportSum != null )
                {
                    // The sum row is appended as the last element of data, so the printed list
                    // ends with the totals line instead of carrying it as a separate footer.
                    response.data.Add(reportSum.row);
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 导出报表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ExportAuthorize]
        [HttpPost]
        public override ExportResponseDTO Export(JObject data)
        {
            ExportResponseDTO response=new ExportResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["gridFlag"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "gridFlag");
                    return response;
                }
                // columns describes the Excel layout and is required only by this action.
                if (data["columns"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "columns");
                    return response;
                }

                string outputFileFullName=string.Empty;
                string errorMsg=string.Empty;

                // A columns value that does not deserialize into ExcelColumn objects throws, and
                // the catch reports it.
                List<ExcelColumn> columns = data["columns"].ToObject<List<ExcelColumn>>();
                ReportSumDTO<TReportDTO> reportSum = GetReportSum(data);
                //获取sessionMap
                Dictionary<int, Object> reportMapping = GetReportMapping(data);
                Dictionary<string, JToken> dicParameter = CreateDic(data);

                // The service writes the file itself. It reports the outcome as a bool and returns
                // the file path and any error text through out parameters; the controller only
                // relays them.
                bool isOk = GroupAS.Export(reportMapping, reportSum, columns, dicParameter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, out outputFileFullName, out errorMsg);

                if (!isOk)
                {
                    response.success = false;
                    // filePath is cleared on failure so the client gets no download path.
                    response.filePath = string.Empty;
                    response.message = errorMsg;
                    return response;
                }
                response.filePath = outputFileFullName;

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 获取ReportMapping对象的方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Dictionary<int, Object> GetReportMapping([FromBody]JObject data)
        {
            // Every caller checks gridFlag for null before calling, so the check is not repeated
            // here.
            string gridFlag = data["gridFlag"].ToObject<string>();
            string sessionMapKey = string.Format("reportMapping_{0}", gridFlag);
            //是否需要重新生成报表、分组、求和映射方法标志
            Dictionary<int, Object> reportMapping = new Dictionary<int, object>();
            ISysSettingService sysSettingService = new SysSettingService();
            //报表分管理组信息
            string isSaveGroupMess = sysSettingService.GetSystemValByVarId("is_save_group_mess", "1");
            if (System.Web.HttpContext.Current.Session[sessionMapKey] == null || isSaveGroupMess != "1")
            {
                //创建报表、分组、求和映射方法
                string sessionsumKey = string.Format("reportSum_{0}", gridFlag);
                ReportSumDTO<TReportDTO> reportSum;
                Dictionary<string, JToken> dicParameter = CreateDic(data);
                // The rebuild mirrors CreateReportSum, and it also refreshes the stored sum under
                // the matching reportSum_ key.
                reportMapping = GroupAS.CreateReportMapping(dicParameter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, out reportSum);

                System.Web.HttpContext.Current.Session[sessionMapKey] = reportMapping;
                //添加到session
                System.Web.HttpContext.Current.Session[sessionsumKey] = reportSum;
            }
            else
            {
                // The as-cast yields null if the session entry holds some other type, and that
                // null is returned to the caller.
                reportMapping = (System.Web.HttpContext.Current.Session[sessionMapKey] as Dictionary<int, Object>);
            }
            return reportMapping;
        }
    }
}
