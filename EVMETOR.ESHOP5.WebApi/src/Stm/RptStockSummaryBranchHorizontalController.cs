/*
 * Serves a stock summary report laid out across branches: each branch the operator is granted
 * becomes its own quantity column, followed by total_qty. LoadGridColumns and LoadPrintGridColumns
 * build that same layout, adding the purchase-price column only when GetPriceGrant allows it for
 * the current operator. CreateReportSum computes the summary row and total and caches them in
 * session under reportSum_<gridFlag>; GetDynamicReportSum returns that cached copy or builds it
 * when absent. Query, QueryPrintData and Export all obtain the summary this way, then pass the
 * CreateDic dictionary, the sort settings and the current login context to the application
 * service.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// 动态报表
    /// </summary>
    public class RptStockSummaryBranchHorizontalController : BaseReportController<BaseReportDTO>
    {

        #region 关联对象构造、属性

        /// <summary>
        /// Typed view of BaseAS; the constructor supplies a
        /// RptStockSummaryBranchHorizontalAppService, so this cast holds for this controller.
        /// </summary>
        protected RptStockSummaryBranchHorizontalAppService AppService
        {
            get { return (RptStockSummaryBranchHorizontalAppService)BaseAS; }
        }

        #endregion

        public RptStockSummaryBranchHorizontalController()
            : base(new RptStockSummaryBranchHorizontalAppService())
        {
        }

        #region 方法

        /// <summary>
        /// 加载表格列
        /// </summary>
        /// <param name="data">json</param>
        [HttpPost]
        public LoadGridColumnsResponseDTO LoadGridColumns([FromBody]JObject data)
        {
            LoadGridColumnsResponseDTO resp = new LoadGridColumnsResponseDTO();
            List<GridColumnDTO> gridCols = new List<GridColumnDTO>();
            // Fixed item columns come first in this order: item_no, item_subno, item_name,
            // unit_no, item_size, season_name, year_no. Only item_no uses a formatter, itemNo.
            gridCols.Add(new GridColumnDTO()
            {
                field = "item_no",
                title = "款号",
                width = 100,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = "itemNo",
                editor = string.Empty,
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                editable = false
            });
            gridCols.Add(new GridColumnDTO()
            {
                field = "item_subno",
                title = "自编码",
                width = 100,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                editor = string.Empty,
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                editable = false
            });
            gridCols.Add(new GridColumnDTO()
            {
                field = "item_name",
                title = "品名",
                width = 120,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                editor = string.Empty,
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                editable = false
            });
            gridCols.Add(new GridColumnDTO()
            {
                field = "unit_no",
                title = "单位",
                width = 80,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                editor = string.Empty,
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                editable = false
            });
            gridCols.Add(new GridColumnDTO()
            {
                field = "item_size",
                title = "规格",
                width = 80,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                editor = string.Empty,
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                editable = false
            });
            gridCols.Add(new GridColumnDTO()
            {
                field = "season_name",
                title = "季节",
                width = 80,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                editor = string.Empty,
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                editable = false
            });
            gridCols.Add(new GridColumnDTO()
            {
                field = "year_no",
                title = "年份",
                width = 80,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                editor = string.Empty,
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                editable = false
            });
            // The purchase-price column is added only when GetPriceGrant approves the current
            // operator, so other operators never get a price column. LoadPrintGridColumns repeats
            // the same check, which keeps screen and print layouts matched.
            if (this.AppService.GetPriceGrant(this.CurrentOperId))
            {
                gridCols.Add(new GridColumnDTO()
                {
                    field = "price",
                    title = "参考进价",
                    width = 80,
                    align = GridColAlign.right.ToString(),
                    halign = GridColHeadAlign.center.ToString(),
                    formatter = GridFormaters.price.ToString(),
                    editor = string.Empty,
                    sortable = true,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    editable = false
                });
            }

            // Retail and member price columns are added for every operator, regardless of the
            // price grant.
            gridCols.Add(new GridColumnDTO()
            {
                field = "sale_price",
                title = "参考零售价",
                width = 80,
                align = GridColAlign.right.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = GridFormaters.price.ToString(),
                editor = string.Empty,
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                editable = false
            });
            gridCols.Add(new GridColumnDTO()
            {
                field = "vip_price",
                title = "参考会员价",
                width = 80,
                align = GridColAlign.right.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = GridFormaters.price.ToString(),
                editor = string.Empty,
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                editable = false
            });

            // All columns built so far sit outside the try, so a failure in the branch lookup
            // still returns them, together with success false and the exception message.
            List<t_bd_branch_info> infos;
            try
            {
                #region 授权机构集合/机构table列
                // The granted branches depend on the operator, the current branch, the area-login
                // flag and the area number.
                infos = this.AppService.GetGrantBranchInfo(this.CurrentOperId,this.CurrentBranchNo, this.IsAreaLogin, this.CurrentAreaNo);
                
                
                #endregion

                #region 机构table列
                // With no granted branches, neither branch columns nor the total column are added.
                // Example: branches 001 and 002 yield columns 001, 002, then total_qty.
                if (infos.Count > 0)
                {
                    foreach (var b in infos)
                    {
                        // Each branch gets a right-aligned quantity column whose field is the
                        // branch number and whose title is the branch name.
                        gridCols.Add(new GridColumnDTO()
                        {
                            field = b.branch_no,
                            title = b.branch_name,
                            width = 100,
                            align = GridColAlign.right.ToString(),
                            halign = GridColHeadAlign.center.ToString(),
                            formatter = GridFormaters.qty.ToString(),
                            editor = string.Empty,
                            sortable = true,
                            hidden = false,
                            checkbox = false,
                            isPrint = "1",
                            editable = false
                        });

                    }
                    // total_qty always follows the last branch column and uses the same quantity
                    // formatter.
                    gridCols.Add(new GridColumnDTO()
                    {
                        field = "total_qty",
                        title = "合计",
                        width = 100,
                        align = GridColAlign.right.ToString(),
                        halign = GridColHeadAlign.center.ToString(),
                        formatter = GridFormaters.qty.ToString(),
                        editor = string.Empty,
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        editable = false
                    });

                }

                #endregion
            }
            catch (Exception ex)
            {
                resp.success = false;
                resp.message = ex.Message;
            }

            // Columns are assigned even after a caught failure, so the caller still receives the
            // fixed columns.
            resp.columns = gridCols;
            return resp;
        }

        /// <summary>
        /// 生成ReportSum
        /// </summary>
        /// <param name="data" json</param>
        [HttpPost]
        public override QueryOneResponseDTO<bool> CreateReportSum([FromBody]JObject data)
        {
            QueryOneResponseDTO<bool> resp = new QueryOneResponseDTO<bool>();

            try
            {
                // A missing data or gridFlag makes this line throw, and the catch turns that into
                // success false.
                string gridFlag = data["gridFlag"].ToObject<string>();
                // The key is per gridFlag, so gridFlag "rpt1" gives reportSum_rpt1 and two grids
                // in one session keep separate summaries.
                string sessionKey = string.Format("reportSum_{0}", gridFlag);

                Dictionary<string, JToken> query = this.CreateDic(data);
                // The summary is always recomputed here, whatever is already cached in session.
                ReportDynamicSumDTO<object> s = this.AppService.CreateDynamicReportSum(query, this.CurrentOperId,
                    this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo);

                // This overwrites the cached summary that Query, QueryPrintData and Export read
                // through GetDynamicReportSum. Calling this after the filter changes is what
                // brings their footer and total in line with the new conditions.
                System.Web.HttpContext.Current.Session[sessionKey] = s;

                resp.data = true;
                return resp;
            }
            catch (Exception ex)
            {
                resp.success = false;
                // Messages containing 转换 (conversion) are replaced by a prompt asking for
                // correctly formatted input; any other message passes through unchanged.
                resp.message = (ex.Message.Contains("转换")) ? "请输入正确的数据格式！" : ex.Message;
                return resp;
            }
        }

        /// <summary>
        /// 获取ReportSum
        /// </summary>
        /// <param name="data" json</param>
        protected ReportDynamicSumDTO<object> GetDynamicReportSum(JObject data)
        {
            // gridFlag is read without a check here; Query, QueryPrintData and Export each check
            // for it before calling this method.
            string gridFlag = data["gridFlag"].ToObject<string>();
            string sessionKey = string.Format("reportSum_{0}", gridFlag);

            ReportDynamicSumDTO<object> s = new ReportDynamicSumDTO<object>();

            // The summary is computed and stored only when nothing is cached for this gridFlag;
            // otherwise the cached copy is returned even if the other query fields differ from the
            // ones it was built with.
            if (System.Web.HttpContext.Current.Session[sessionKey] == null)
            {
                Dictionary<string, JToken> query = this.CreateDic(data);

                s = this.AppService.CreateDynamicReportSum(query, this.CurrentOperId,
                    this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo);

                System.Web.HttpContext.Current.Session[sessionKey] = s;
            }
            else
            {
                // `as` yields null if the session holds another type under this key; Query and
                // QueryPrintData then skip the footer.
                s = System.Web.HttpContext.Current.Session[sessionKey] as ReportDynamicSumDTO<object>;
            }

            return s;
        }

        /// <summary>
        /// 查询 by数据字典（转 DTO 查询）
        /// </summary>
        /// <param name="data" json</param>
        [HttpPost]
        public override GridResponseDTO<BaseReportDTO> Query(JObject data)
        {
            YunGridResponseDTO<BaseReportDTO> resp = new YunGridResponseDTO<BaseReportDTO>();

            try
            {
                // Checks run in the order data, rows, page, gridFlag, and the first missing key is
                // the one named in the message.
                if (data == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                if (data["rows"] == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "rows");
                    return resp;
                }

                if (data["page"] == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "page");
                    return resp;
                }

                if (data["gridFlag"] == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "gridFlag");
                    return resp;
                }

                int rows = data["rows"].ToObject<int>();
                int page = data["page"].ToObject<int>();

                string sort = (data["sort"] != null) ? data["sort"].ToObject<string>() : null;
                string order = (data["order"] != null) ? data["order"].ToObject<string>() : null;
                // isAsc becomes false only when sort is given and order is exactly "desc". "DESC"
                // or a missing order keeps ascending, and with no sort isAsc stays true while sort
                // is passed as null.
                bool isAsc = true;
                if (!string.IsNullOrEmpty(sort))
                {
                    if (order == "desc")
                    {
                        isAsc = false;
                    }
                }

                // The summary is fetched before the page query, so the first Query in a fresh
                // session builds and caches it.
                var s = this.GetDynamicReportSum(data);

                //footer
                if (s != null)
                {
                    resp.footer.Add(s.row);
                    // resp.total comes from the summary rather than from counting the page rows
                    // returned below.
                    resp.total = s.total;
                }

                Dictionary<string, JToken> query = this.CreateDic(data);

                // Rows are numbered from 1 and both bounds are inclusive: page 3 with rows 20
                // gives firstRow 41 and lastRow 60.
                int firstRow = (page - 1) * rows + 1;
                int lastRow = firstRow + rows - 1;

                var items = this.AppService.DynamicQuery(firstRow, lastRow, sort, isAsc, query, this.CurrentOperId,
                    this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo);

                // A null result leaves resp.rows at the DTO's default.
                if (items != null)
                {
                    resp.rows = items;
                }

                return resp;
            }
            catch (Exception ex)
            {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }
        }

        /// <summary>
        /// 查询 data List<T>  不含合计 （打印数据）
        /// </summary>
        /// <param name="data" json</param>
        [HttpPost]
        public override QueryListResponseDTO<BaseReportDTO> QueryPrintData(JObject data)
        {
            YunQueryListResponseDTO<BaseReportDTO> resp = new YunQueryListResponseDTO<BaseReportDTO>();
            try
            {
                // Only data and gridFlag are required here; rows and page are not read, because
                // printing is not paged.
                if (data == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                if (data["gridFlag"] == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "gridFlag");
                    return resp;
                }

                // The summary is read first so that its row can be appended after the data rows.
                ReportDynamicSumDTO<object> s = this.GetDynamicReportSum(data);

                Dictionary<string, JToken> query = this.CreateDic(data);

                string sort = (data["sort"] != null) ? data["sort"].ToObject<string>() : null;
                string order = (data["order"] != null) ? data["order"].ToObject<string>() : null;
                bool isAsc = true;
                if (!string.IsNullOrEmpty(sort))
                {
                    if (order == "desc")
                    {
                        isAsc = false;
                    }
                }

                // Null row bounds are passed instead of the page range that Query computes.
                var items = this.AppService.DynamicQuery(null, null, sort, isAsc , query, this.CurrentOperId,
                    this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo);

                // An empty result ends with success false and the no-data-to-print message, and no
                // footer row is added.
                if (items.Count > 0)
                {
                    resp.data.AddRange(items);
                }
                else
                {
                    resp.success = false;
                    resp.message = Message.NotDataPrintAlert;
                    return resp;
                }

                //add footer
                if (s != null)
                {
                    // The summary row is appended as the last element, so print data ends with the
                    // totals line.
                    resp.data.Add(s.row);
                }

                return resp;
            }
            catch (Exception ex)
            {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }

        }

        /// <summary>
        /// 查询 加载打印表格列 
        /// </summary>
        /// <param name="data" json</param>
        [HttpPost]
        public override JObject LoadPrintGridColumns(JObject data)
        {
            JObject res = new JObject();
            List<PrintGridColumnDTO> gridCols = new List<PrintGridColumnDTO>();
            // The layout matches LoadGridColumns but uses PrintGridColumnDTO with temp_no -1 and
            // no editor or sort settings; here item_no has no formatter.
            gridCols.Add(new PrintGridColumnDTO()
            {
                field = "item_no",
                title = "款号",
                width = 100,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                hidden = false,
                temp_no = -1
            });
            gridCols.Add(new PrintGridColumnDTO()
            {
                field = "item_subno",
                title = "自编码",
                width = 100,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                hidden = false,
                temp_no = -1
            });
            gridCols.Add(new PrintGridColumnDTO()
            {
                field = "item_name",
                title = "品名",
                width = 120,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                hidden = false,
                temp_no = -1
            });
            gridCols.Add(new PrintGridColumnDTO()
            {
                field = "unit_no",
                title = "单位",
                width = 80,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                hidden = false,
                temp_no = -1
            });
            gridCols.Add(new PrintGridColumnDTO()
            {
                field = "item_size",
                title = "规格",
                width = 80,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                hidden = false,
                temp_no = -1
            });
            gridCols.Add(new PrintGridColumnDTO()
            {
                field = "season_name",
                title = "季节",
                width = 80,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                hidden = false,
                temp_no = -1
            });
            gridCols.Add(new PrintGridColumnDTO()
            {
                field = "year_no",
                title = "年份",
                width = 80,
                align = GridColAlign.left.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = string.Empty,
                hidden = false,
                temp_no = -1
            });
            // The price-grant check is the same one used for the screen grid, so print and screen
            // columns match for a given operator.
            if (this.AppService.GetPriceGrant(this.CurrentOperId))
            {
                gridCols.Add(new PrintGridColumnDTO()
                {
                    field = "price",
                    title = "参考进价",
                    width = 80,
                    align = GridColAlign.right.ToString(),
                    halign = GridColHeadAlign.center.ToString(),
                    formatter = GridFormaters.price.ToString(),
                    hidden = false,
                    temp_no = -1
                });
            }

            gridCols.Add(new PrintGridColumnDTO()
            {
                field = "sale_price",
                title = "参考零售价",
                width = 80,
                align = GridColAlign.right.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = GridFormaters.price.ToString(),
                hidden = false,
                temp_no = -1
            });
            gridCols.Add(new PrintGridColumnDTO()
            {
                field = "vip_price",
                title = "参考会员价",
                width = 80,
                align = GridColAlign.right.ToString(),
                halign = GridColHeadAlign.center.ToString(),
                formatter = GridFormaters.price.ToString(),
                hidden = false,
                temp_no = -1
            });

            List<t_bd_branch_info> infos;
            try
            {
                #region 授权机构集合/机构table列
                infos = this.AppService.GetGrantBranchInfo(this.CurrentOperId,this.CurrentBranchNo, this.IsAreaLogin, this.CurrentAreaNo);
                
                
                #endregion

                #region 机构table列
                // With no granted branches, only the fixed and price columns are printed, without
                // a total column.
                if (infos.Count > 0)
                {
                    foreach (var b in infos)
                    {
                        gridCols.Add(new PrintGridColumnDTO()
                        {
                            field = b.branch_no,
                            title = b.branch_name,
                            width = 100,
                            align = GridColAlign.right.ToString(),
                            halign = GridColHeadAlign.center.ToString(),
                            formatter = GridFormaters.qty.ToString(),
                            hidden = false,
                            temp_no = -1
                        });

                    }
                    gridCols.Add(new PrintGridColumnDTO()
                    {
                        field = "total_qty",
                        title = "合计",
                        width = 100,
                        align = GridColAlign.right.ToString(),
                        halign = GridColHeadAlign.center.ToString(),
                        formatter = GridFormaters.qty.ToString(),
                        hidden = false,
                        temp_no = -1
                    });

                }

                #endregion

                // success and columns are written only after the branch columns are built; on an
                // exception the result carries success false and message but no columns property
                // at all.
                res.Add(new JProperty("success", true));
                res.Add(new JProperty("columns", JArray.FromObject(gridCols)));
            }
            catch (Exception ex)
            {
                res.Add(new JProperty("success", false));
                res.Add(new JProperty("message", ex.Message));
            }
            return res;
        }

        /// <summary>
        /// 导出 by 数据字典（转 DTO 查询）
        /// </summary>
        /// <param name="data" json</param>
        [HttpPost]
        public override ExportResponseDTO Export(JObject data)
        {
            ExportResponseDTO resp = new ExportResponseDTO();
            try
            {
                // Checks run in the order data, gridFlag, columns, and the first missing key is
                // the one named in the message.
                if (data == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                if (data["gridFlag"] == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "gridFlag");
                    return resp;
                }

                if (data["columns"] == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "columns");
                    return resp;
                }

                string responseFilePath = string.Empty;
                string message = string.Empty;

                string sort = (data["sort"] != null) ? data["sort"].ToObject<string>() : null;
                string order = (data["order"] != null) ? data["order"].ToObject<string>() : null;
                // Direction follows the same rule as Query: descending only for a non-empty sort
                // with order exactly "desc".
                bool isAsc = true;
                if (!string.IsNullOrEmpty(sort))
                {
                    if (order == "desc")
                    {
                        isAsc = false;
                    }
                }

                // The cached summary for this gridFlag is passed to the service together with the
                // columns and query.
                var s = this.GetDynamicReportSum(data);

                Dictionary<string, JToken> query = this.CreateDic(data);

                List<ExcelColumn> columns = data["columns"].ToObject<List<ExcelColumn>>();

                // No row range is passed, so the export is not limited to one page; the file path
                // and any failure message come back through the ref arguments.
                bool ok = this.AppService.Export(sort, isAsc, s, columns, query, this.CurrentOperId,
                    this.CurrentBranchNo, this.CurrentBranchTradeType, this.IsAreaLogin, this.CurrentAreaNo, ref responseFilePath, ref message);

                // On failure filePath is cleared and the service's message is returned as the
                // response message.
                if (!ok)
                {
                    resp.success = false;
                    resp.filePath = string.Empty;
                    resp.message = message;
                    return resp;
                }

                resp.filePath = responseFilePath;
                return resp;
            }
            catch (Exception ex)
            {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }
        }
        #endregion
    }
}
