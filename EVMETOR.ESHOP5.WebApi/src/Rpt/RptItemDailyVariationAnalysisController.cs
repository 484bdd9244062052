/*
 * Serves the item daily variation report. Four lookup actions pass the request JObject to the
 * base's service and return its result unchanged. QueryNew checks the paging arguments and turns
 * page and rows into a 1-based row range. It then queries a freshly created service with the
 * current operator, branch and area context, and packs the rows, summary footer and total into a
 * grid response. Export overrides the base export to validate the request, derive the sort and
 * columns, and return the file path produced by ReportAS.Export. Errors in the two grid actions
 * are reported through success and message instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 商品日增减汇总报表
    /// </summary>
    public class RptItemDailyVariationAnalysisController : BaseReportController<RptItemDailyVariationAnalysisDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptItemDailyVariationAnalysisController"/> class. 
        /// </summary> 
        public RptItemDailyVariationAnalysisController() : base(new RptItemDailyVariationAnalysisAppService())
        { }

        /// <summary>
        /// Like the next three actions, this casts BaseAS to the concrete service type. It only
        /// works because the parameterless constructor supplies that type, and any exception from
        /// the cast or the service reaches the caller uncaught.
        /// </summary>
        [HttpPost]
        public object GetItemInventory([FromBody] JObject args)
        {
            object currentInv = ((RptItemDailyVariationAnalysisAppService)BaseAS).GetItemInventory(args);
            return currentInv;
        }

        [HttpPost]
        public object GetItemPurchaseInfo([FromBody] JObject args)
        {
            object purchaseInfo = ((RptItemDailyVariationAnalysisAppService)BaseAS).GetItemPurchaseInfo(args);
            return purchaseInfo;
        }

        [HttpPost]
        public object GetItemSaleInfo([FromBody] JObject args)
        {
            object saleInfo = ((RptItemDailyVariationAnalysisAppService)BaseAS).GetItemSaleInfo(args);
            return saleInfo;
        }

        [HttpPost]
        public object GetItemInfo([FromBody] JObject args)
        {
            object itemInfo = ((RptItemDailyVariationAnalysisAppService)BaseAS).GetItemInfo(args);
            return itemInfo;
        }

        /// <summary>
        /// Answers a paged grid request. It requires rows, page and gridFlag, and optionally takes
        /// sort and order. gridFlag is only checked for presence here, while the whole data object
        /// goes to CreateDic to build the filter.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<RptItemDailyVariationAnalysisDTO> QueryNew([FromBody]JObject data)
        {
            // Created before the try block so the catch can still fill in and return it.
            GridResponseDTO<RptItemDailyVariationAnalysisDTO> responseDTO = new GridResponseDTO<RptItemDailyVariationAnalysisDTO>();
            // A non-numeric rows or page value throws inside ToObject and ends up in the catch as
            // ex.Message, not as an ArgNull message.
            try
            {
                // 判断数据是否为空
                if (data == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "data");
                    return responseDTO;
                }

                // 判断数据中rows是否为空
                if (data["rows"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "rows");
                    return responseDTO;
                }

                // 判断数据中page是否为空
                if (data["page"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "page");
                    return responseDTO;
                }

                // 判断数据中gridFlag是否为空
                if (data["gridFlag"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "gridFlag");
                    return responseDTO;
                }

                // 每页记录个数
                int rows = data["rows"].ToObject<int>();

                // 当前第几页
                int page = data["page"].ToObject<int>();

                // 排序字段
                string sort = (data["sort"] != null) ? data["sort"].ToObject<string>() : null;

                // 排序方式
                string order = (data["order"] != null) ? data["order"].ToObject<string>() : null;

                // 排序方向
                bool asc = true;
                // Sorting is descending only when a sort field is given and order is exactly the
                // lowercase "desc". Any other combination stays ascending.
                if (!string.IsNullOrEmpty(sort) && order == "desc") asc = false;

                // 创建查询参数字典
                Dictionary<string, JToken> whereParam = CreateDic(data);

                // 开始序号
                int beginNumber = (page - 1) * rows + 1;

                // 结束序号
                int endNumber = beginNumber + rows - 1;

                // 创建应用层实例
                RptItemDailyVariationAnalysisAppService RptItemDailyVariationAS = new RptItemDailyVariationAnalysisAppService();

                #region 查询业务逻辑

                // Uses a new service instance rather than BaseAS. The range is inclusive and
                // 1-based, so page 3 with 20 rows gives beginNumber 41 and endNumber 60. The call
                // also passes the current time as the report's reference moment.
                ResultResponse<RptItemDailyVariationAnalysisDTO> result =
                    RptItemDailyVariationAS.QueryNew(beginNumber,
                                                  endNumber,
                                                  sort,
                                                  asc,
                                                  whereParam,
                                                  CurrentOperId,
                                                  CurrentBranchNo,
                                                  CurrentBranchTradeType,
                                                  IsAreaLogin,
                                                  CurrentAreaNo,
                                                  DateTime.Now);

                // On failure the service's message is returned and rows, footer and total are left
                // unset.
                if (!result.IsSuccess)
                {
                    responseDTO.success = false;
                    responseDTO.message = result.Message;
                    return responseDTO;
                }

                #endregion

                responseDTO.success = true;
                responseDTO.message = "操作成功！";
                responseDTO.rows = result.Rows;
                // The service's summary becomes the single footer row of the grid.
                responseDTO.footer.Add(result.Summary);
                // Taken from the service's Total, not from the number of rows returned for this
                // page.
                responseDTO.total = result.Total;

                return responseDTO;
            }
            catch (Exception ex)
            {
                responseDTO.success = false;
                responseDTO.message = ex.Message;
                return responseDTO;
            }
        }

        /// <summary>
        /// Overrides the base export. It requires gridFlag and columns, applies the same sort rule
        /// as QueryNew, and calls ReportAS rather than a new service instance. Unlike QueryNew, it
        /// passes no paging range.
        /// </summary>
        [HttpPost]
        public override ExportResponseDTO Export([FromBody] JObject data)
        {
            ExportResponseDTO responseDTO = new ExportResponseDTO();
            try
            {
                // 判断数据是否为空
                if (data == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "data");
                    return responseDTO;
                }

                // 判断数据中gridFlag是否为空
                if (data["gridFlag"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "gridFlag");
                    return responseDTO;
                }

                // 判断数据中columns是否为空
                if (data["columns"] == null)
                {
                    responseDTO.success = false;
                    responseDTO.message = string.Format(Message.ArgNull, "columns");
                    return responseDTO;
                }
                #region 获取查询条件对象

                // The request's gridFlag is not read into this local. It starts empty and is
                // filled by ReportAS.Export through its ref argument.
                string gridFlag = string.Empty;
                string message = string.Empty;

                // 排序字段
                string sort = (data["sort"] != null) ? data["sort"].ToObject<string>() : null;

                // 排序方式
                string order = (data["order"] != null) ? data["order"].ToObject<string>() : null;

                // 排序方向
                bool isAsc = true;
                // Same rule as QueryNew: descending only with a sort field and order "desc".
                if (!string.IsNullOrEmpty(sort) && order == "desc") isAsc = false;

                // 合计结果
                ReportSumDTO<RptItemDailyVariationAnalysisDTO> reportSum = new ReportSumDTO<RptItemDailyVariationAnalysisDTO>();
                
                // 导出列
                List<ExcelColumn> exportColumns = (data["columns"] != null)
                                                   ? data["columns"].ToObject<List<ExcelColumn>>()
                                                   : new List<ExcelColumn>();

                // 条件对象
                Dictionary<string, JToken> whereDc = CreateDic(data);

                #endregion

                // reportSum is created empty and passed to the service; gridFlag and message come
                // back through the ref arguments.
                bool flag = ReportAS.Export(sort,
                                            isAsc,
                                            reportSum,
                                            exportColumns,
                                            whereDc,
                                            CurrentOperId,
                                            CurrentBranchNo,
                                            CurrentBranchTradeType,
                                            IsAreaLogin,
                                            CurrentAreaNo,
                                            ref gridFlag,
                                            ref message);
                // A false return clears filePath and passes on the message the service wrote
                // through ref.
                if (!flag)
                {
                    responseDTO.success = false;
                    responseDTO.filePath = string.Empty;
                    responseDTO.message = message;
                    return responseDTO;
                }
                // The gridFlag value set by the service is what the client receives as the export
                // file path.
                responseDTO.filePath = gridFlag;
                return responseDTO;
            }
            catch (Exception ex)
            {
                responseDTO.success = false;
                responseDTO.message = ex.Message;
                return responseDTO;
            }
        }
    }
}
