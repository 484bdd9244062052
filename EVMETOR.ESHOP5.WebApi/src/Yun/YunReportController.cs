/*
 * Serves Yun reports by overriding the shared report controller and routing calls through the
 * YunReportAppService obtained from BaseAS. The query actions copy the login operator, branch,
 * trade type, area and area-manager flag into a ReportQueryParam, plus sort and order where given.
 * CreateReportSum computes a summary and caches it in the session under yun_rpt_sum_{menuId}, and
 * Query reuses that cached summary for the same menu, so the sum should be created before paging.
 * QueryPrintData and Export compute what they need on each call, and LoadDefaultPrintGridColumns
 * reads the default print templates.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Yun;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Yun
{
    public class YunReportController : BaseReportController<BaseReportDTO>
    {
        public YunReportController()
            : base(new YunReportAppService())
        {
        }

        /// <summary>
        /// Adds the report definition for menuId under the key report on top of the base settings;
        /// without menuId the base result is returned unchanged.
        /// </summary>
        [HttpPost]
        public override JObject LoadSystemSetting(JObject data)
        {
            var json = base.LoadSystemSetting(data);

            if (data["menuId"] == null)
                return json;
            var menuId = data["menuId"].ToString();

            // The as cast yields null if BaseAS is not a YunReportAppService, and the next call
            // would then throw.
            var ys = BaseAS as YunReportAppService;
            var report = ys.GetReportInfo(menuId);

            json["report"] = JObject.FromObject(report);
            return json;
        }

        public override GridResponseDTO<BaseReportDTO> Query(JObject data)
        {
            // Each missing argument returns at once with success false and a message naming it,
            // checked in the order data, rows, page, menuId.
            var rs = new YunGridResponseDTO<BaseReportDTO>();
            if (data == null)
            {
                rs.success = false;
                rs.message = string.Format(Message.ArgNull, "data");
                return rs;
            }
            if (data["rows"] == null)
            {
                rs.success = false;
                rs.message = string.Format(Message.ArgNull, "rows");
                return rs;
            }
            if (data["page"] == null)
            {
                rs.success = false;
                rs.message = string.Format(Message.ArgNull, "page");
                return rs;
            }
            if (data["menuId"] == null)
            {
                rs.success = false;
                rs.message = string.Format(Message.ArgNull, "menuId");
                return rs;
            }

            var queryParam = new ReportQueryParam();
            // These conversions run outside the try, so a non-numeric page or rows throws out of
            // the action instead of coming back as success false.
            queryParam.PageIndex = data["page"].ToObject<int>();
            queryParam.PageSize = data["rows"].ToObject<int>();
            if (data["sort"] != null)
                queryParam.SortField = data["sort"].ToString();
            if (data["order"] != null)
                queryParam.OrderType = data["order"].ToString();

            queryParam.LoginOperId = CurrentOperId;
            queryParam.LoginBranchNo = CurrentBranchNo;
            queryParam.LoginBranchTradeType = CurrentBranchTradeType;
            queryParam.LoginBranchArea = CurrentAreaNo;
            queryParam.IsAreaManager = IsAreaLogin;

            // Converts the 1-based page into an inclusive row range: page 3 with 20 rows gives
            // BeginIndex 41 and EndIndex 60, and page 1 gives 1 to 20.
            queryParam.BeginIndex = (queryParam.PageIndex - 1) * queryParam.PageSize + 1;
            queryParam.EndIndex = queryParam.BeginIndex + queryParam.PageSize - 1;

            var ys = BaseAS as YunReportAppService;

            // Uses the same key format CreateReportSum writes, so the summary created for this
            // menu in this session is reused.
            var key = string.Format("yun_rpt_sum_{0}", data["menuId"].ToString());
            ReportDynamicSumDTO<object> systemDataDto = null;
            try
            {
                // With no cached summary, or a cached object of another type, null is passed to
                // the service.
                if (HttpContext.Current.Session[key] != null)
                    systemDataDto = HttpContext.Current.Session[key] as ReportDynamicSumDTO<object>;

                var qr = ys.Query(data, queryParam, systemDataDto);

                rs.rows = qr.Rows;
                rs.footer = qr.Feet;
                rs.total = qr.RowCount;
                // Column definitions are sent in otherInfo only when the service supplies them.
                if (qr.Columns != null)
                {
                    rs.otherInfo = new List<object>();
                    rs.otherInfo.AddRange(qr.Columns);
                }

                return rs;
            }
            catch (Exception ex)
            {
                rs.success = false;
                rs.message = ex.Message;

                return rs;
            }
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            var response = new QueryOneResponseDTO<bool>();
            if (data == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "data");
                return response;
            }
            if (data["menuId"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "menuId");
                return response;
            }
            // No paging, sort or order is set here; only the login context goes to the summary.
            var queryParam = new ReportQueryParam();
            queryParam.LoginOperId = CurrentOperId;
            queryParam.LoginBranchNo = CurrentBranchNo;
            queryParam.LoginBranchTradeType = CurrentBranchTradeType;
            queryParam.LoginBranchArea = CurrentAreaNo;
            queryParam.IsAreaManager = IsAreaLogin;

            var ys = BaseAS as YunReportAppService;
            try
            {
                var sumRs = ys.GetReportSum(data, queryParam);

                //生成本次汇总缓存对象
                var key = string.Format("yun_rpt_sum_{0}", data["menuId"].ToString());
                // Overwrites any earlier summary for this menu in the session; Query picks it up
                // on later pages.
                HttpContext.Current.Session[key] = sumRs;
                response.data = true;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                // Messages containing 转换 (conversion) are replaced by a prompt to enter data in
                // the right format; other messages pass through.
                response.message = ex.Message.Contains("转换") ? "请输入正确的数据格式！" : ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 平台报表 查询报表列表
        /// </summary>
        public override QueryListResponseDTO<BaseReportDTO> QueryPrintData(JObject data)
        {
            // Builds one unpaged list: the query rows followed by the summary row.
            var rs = new YunQueryListResponseDTO<BaseReportDTO>();
            if (data == null)
            {
                rs.success = false;
                rs.message = string.Format(Message.ArgNull, "data");
                return rs;
            }
            if (data["menuId"] == null)
            {
                rs.success = false;
                rs.message = string.Format(Message.ArgNull, "menuId");
                return rs;
            }

            // No page or rows are read, so the paging fields keep their defaults.
            var queryParam = new ReportQueryParam();
            if (data["sort"] != null)
                queryParam.SortField = data["sort"].ToString();
            if (data["order"] != null)
                queryParam.OrderType = data["order"].ToString();

            queryParam.LoginOperId = CurrentOperId;
            queryParam.LoginBranchNo = CurrentBranchNo;
            queryParam.LoginBranchTradeType = CurrentBranchTradeType;
            queryParam.LoginBranchArea = CurrentAreaNo;
            queryParam.IsAreaManager = IsAreaLogin;

            var ys = BaseAS as YunReportAppService;
            ReportDynamicSumDTO<object> sumRs = null;
            try
            {
                // The summary is computed fresh for this call and is neither read from nor written
                // to the session.
                sumRs = ys.GetReportSum(data, queryParam);

                var qr = ys.Query(data, queryParam, sumRs);

                rs.data.AddRange(qr.Rows);
                // The summary row is appended last, and only when the service returned one.
                if (sumRs.row != null)
                    rs.data.Add(sumRs.row);
                return rs;
            }
            catch (Exception ex)
            {
                rs.success = false;
                rs.message = ex.Message;
                return rs;
            }
        }

        /// <summary>
        /// 导出平台报表
        /// </summary>
        public override ExportResponseDTO Export(JObject data)
        {
            // Requires gridFlag, menuId and columns; gridFlag is not read here but reaches the
            // service inside data.
            var response = new ExportResponseDTO();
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
            if (data["menuId"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "menuId");
                return response;
            }
            if (data["columns"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "columns");
                return response;
            }

            var queryParam = new ReportQueryParam();
            if (data["sort"] != null)
                queryParam.SortField = data["sort"].ToString();
            if (data["order"] != null)
                queryParam.OrderType = data["order"].ToString();

            queryParam.LoginOperId = CurrentOperId;
            queryParam.LoginBranchNo = CurrentBranchNo;
            queryParam.LoginBranchTradeType = CurrentBranchTradeType;
            queryParam.LoginBranchArea = CurrentAreaNo;
            queryParam.IsAreaManager = IsAreaLogin;

            var ys = BaseAS as YunReportAppService;
            try
            {
                // This runs inside the try, so malformed column data comes back as a failure
                // message.
                var columns = data["columns"].ToObject<List<ExcelColumn>>();
                var rs = ys.Export(data, queryParam, columns);
                if (!rs.success)
                {
                    response.message = rs.message;
                    response.success = false;
                }
                else
                {
                    // On success the service's message carries the exported file path, which is
                    // returned as filePath.
                    response.filePath = rs.message;
                }
            }
            catch (Exception ex)
            {
                response.message = ex.Message;
                response.success = false;
            }

            return response;
        }

        /// <summary>
        /// 读取离线打印+预览时生成的打印字段
        /// </summary>
        [HttpPost]
        public override JObject LoadDefaultPrintGridColumns(JObject data)
        {
            var json = new JObject();

            if (data == null)
            {
                json.Add(new JProperty("success", false));
                json.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return json;
            }
            // Only data and page_id are checked up front; the template lookup uses sheet_type, and
            // if that is missing the exception is caught and returned as the message.
            if (data["page_id"] == null)
            {
                json.Add(new JProperty("success", false));
                json.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return json;
            }

            try
            {
                // Resolves the report file for the sheet type in its Stimulsoft form; its
                // LocalFileBaseName is the key into the default-template dictionary.
                YunReportFile file = YunReportUtils.GetReportFileInfo(data["sheet_type"].ToString(),
                            YunReportFileType.Stimulsoft);

                //如果没有templet中
                var templetName = file.LocalFileBaseName;

                // Without a default entry for the template, the request fails with a fixed message
                // instead of an empty column list.
                if (!PrintDefaultTemplates.DefaultExists(templetName))
                {
                    json.Add(new JProperty("success", false));
                    json.Add(new JProperty("message", string.Format("没有设置默认打印列信息！")));
                    return json;
                }
                // Columns come back sorted by orderIndex, so indexes 3, 1, 2 return as 1, 2, 3.
                List<PrintGridColumnDTO> columns = PrintDefaultTemplates.DefaultReportColumns[templetName]
                                                                        .OrderBy(p => p.orderIndex)
                                                                        .ToList();
                json.Add(new JProperty("success", true));
                json.Add(new JProperty("columns", JArray.FromObject(columns)));

                return json;
            }
            catch (Exception ex)
            {
                json.Add(new JProperty("success", false));
                json.Add(new JProperty("message", ex.Message));
                return json;
            }
        }
    }
}
