/*
 * Overrides the export, print and paged query endpoints of BaseReportController for RptTimeSaleDTO
 * so they call ReportAS.Export or RptTimeSaleAppService.QueryProc directly. Each method checks for
 * required keys in the posted JObject, derives sort direction the same way, builds the filter with
 * CreateDic, then passes the current operator, branch, trade type, area login flag and area
 * number. QueryProc's DataSet is read by position: table 0 holds rows, table 1 a footer row, and
 * in Query table 2 the total count. Failures, including exceptions, come back as a response with
 * success false and a message.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptTimeSaleController : BaseReportController<RptTimeSaleDTO>
    {
        public RptTimeSaleController()
            : base(new RptTimeSaleAppService())
        {
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public override ExportResponseDTO Export([FromBody]JObject data)
        {
            // Every path, including a thrown exception, returns this one response object; failures
            // set success to false and fill message.
            ExportResponseDTO response = new ExportResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // gridFlag is only checked for presence; this method never reads its value, though
                // it travels on inside data to CreateDic.
                if (data["gridFlag"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "gridFlag");
                    return response;
                }

                // columns is required because it is deserialized below into the ExcelColumn list
                // passed to ReportAS.Export.
                if (data["columns"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "columns");
                    return response;
                }
                // Both start empty because they are passed by ref to ReportAS.Export, which
                // reports its output through them.
                string filePath = string.Empty;

                string fileNameWithExtension = string.Empty;
                string sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                string order = data["order"] != null ? data["order"].ToObject<string>() : null;
                // Direction defaults to ascending and becomes descending only when sort is
                // non-empty and order is exactly "desc" (case-sensitive): sort "amount" with order
                // "desc" gives false, while an empty sort with "desc" stays true.
                bool ascending = true;

                if (!string.IsNullOrEmpty(sort))
                {
                    if (order == "desc")
                    {
                        ascending = false;
                    }
                }
                Dictionary<string, JToken> jFilter = CreateDic(data);
                List<ExcelColumn> columns = data["columns"].ToObject<List<ExcelColumn>>();

                // The third argument is null; this method treats fileNameWithExtension as the
                // error text on failure and returns only filePath on success.
                bool isSucceedExport = ReportAS.Export(sort, ascending, null, columns, jFilter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, ref filePath, ref fileNameWithExtension);
                if (!isSucceedExport)
                {
                    response.success = false;
                    response.filePath = string.Empty;
                    response.message = fileNameWithExtension;
                    return response;
                }

                response.filePath = filePath;
                return response;
            }
            catch (Exception ex)
            {
                // Exceptions from deserialization, the service or the DataSet become a failed
                // response carrying ex.Message alone.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override QueryListResponseDTO<RptTimeSaleDTO> QueryPrintData([FromBody]JObject data)
        {
            QueryListResponseDTO<RptTimeSaleDTO> response = new QueryListResponseDTO<RptTimeSaleDTO>();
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

                Dictionary<string, JToken> jFilter = CreateDic(data);
                string sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                string order = data["order"] != null ? data["order"].ToObject<string>() : null;
                bool ascending = true;

                if (!string.IsNullOrEmpty(sort))
                {
                    if (order == "desc")
                    {
                        ascending = false;
                    }
                }
                // Stays null for printing, whereas Query replaces it with DateTime.Now.
                DateTime? queryDate = null;
                // Null start and end numbers replace Query's page bounds; the as cast yields null
                // if ReportAS is not a RptTimeSaleAppService, and the NullReferenceException that
                // follows ends in the catch.
                DataSet ds = (ReportAS as RptTimeSaleAppService).QueryProc(null, null, sort, ascending, jFilter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, queryDate);
                var rows = SIConverter.ConvertToModel<RptTimeSaleDTO>(ds.Tables[0]).ToList();
                // Table 0 holds the detail rows and table 1 the footer; FirstOrDefault leaves
                // footerModel null when table 1 is empty.
                var footerModel = SIConverter.ConvertToModel<RptTimeSaleDTO>(ds.Tables[1]).FirstOrDefault();
                // An empty result fails with NotDataPrintAlert instead of returning an empty list.
                if (rows != null && rows.Count() > 0)
                {
                    response.data.AddRange(rows);
                }
                else
                {
                    response.success = false;
                    response.message = Message.NotDataPrintAlert;
                    return response;
                }
                if (footerModel != null)
                {
                    // The footer is appended after the detail rows in the same data list, so it is
                    // the last element when present.
                    response.data.Add(footerModel);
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
        /// 分页查询用于展示
        /// sample:
        /// {"rows":50,"page":1,"sort":"brandNo","order":"asc","filter":{"beginDate":"2015-01-01","endDate":"2015-12-14","period":[{"period":">=5","isSelected":true},{"period":"20~59","isSelected":true},{"period":"<=19","isSelected":true}]}}
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public override GridResponseDTO<RptTimeSaleDTO> Query([FromBody]JObject data)
        {
            GridResponseDTO<RptTimeSaleDTO> response = new GridResponseDTO<RptTimeSaleDTO>();
            try
            {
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

                // ToObject<int> throws on non-numeric values, and the catch returns that as a
                // failed response.
                int rows = data["rows"].ToObject<int>();
                int page = data["page"].ToObject<int>();
                string sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                string order = data["order"] != null ? data["order"].ToObject<string>() : null;
                bool ascending = true;
                DateTime? queryDate = null;

                if (!string.IsNullOrEmpty(sort))
                {
                    if (order == "desc")
                    {
                        ascending = false;
                    }
                }

                Dictionary<string, JToken> jFilter = CreateDic(data);

                #region 查询数据

                // Page and rows become a 1-based inclusive row range: rows 50, page 3 gives
                // startNum 101 and endNum 150; neither input is range-checked, so page 0 with rows
                // 50 gives -49 to 0.
                int startNum = (page - 1) * rows + 1;
                int endNum = startNum + rows - 1;
                // An absent sort becomes an empty string here, while QueryPrintData passes null.
                if (string.IsNullOrEmpty(sort))
                {
                    sort = "";
                }
                // queryDate is not assigned anywhere before this point, so QueryProc always
                // receives the current local time.
                if (queryDate == null)
                {
                    queryDate = DateTime.Now;
                }
                DataSet ds = (ReportAS as RptTimeSaleAppService).QueryProc(startNum, endNum, sort, ascending, jFilter, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, queryDate);
                var rows_s = SIConverter.ConvertToModel<RptTimeSaleDTO>(ds.Tables[0]).ToList();
                var footerModel = SIConverter.ConvertToModel<RptTimeSaleDTO>(ds.Tables[1]).FirstOrDefault();
                // The total comes from the first cell of table 2, with 0 as the TryInt fallback; a
                // table 2 with no rows throws and is caught.
                int total = SIConverter.TryInt(ds.Tables[2].Rows[0][0], 0);
                if (rows_s != null)
                {
                    response.rows = rows_s;
                }
                if (footerModel != null)
                {
                    // Here the footer goes into the separate footer list instead of being appended
                    // to the rows as in QueryPrintData.
                    response.footer.Add(footerModel);
                }
                response.total = total;

                return response;

                #endregion
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
