/*
 * Serves HTTP POST lookups that feed pickers and grids for item classes, brands, counters,
 * seasons, units and branches, each reading its arguments from a JSON body. Every action follows
 * the same path: check the body and required keys, read optional keys with defaults, call the
 * matching ComAS query with the current operator and session values, then copy the results into a
 * response DTO. Paged actions pass page and rows through, and when loadAll is set they pass nulls
 * instead and report the returned count as the total. An optional HasAllItem flag puts a synthetic
 * "ALL" row at the top of the rows. Any exception is caught and returned as an unsuccessful
 * response carrying the exception message instead of being thrown to the caller.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    public partial class CommonController : BaseController
    {
        #region 類別

        /// <summary>
        /// 根據編號獲取項目類別
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<ItemClassDTO> QueryClassByClsNo([FromBody] JObject data)
        {
            // Returns at most one item class for a code. The response reports how many classes the
            // service matched, so the caller can tell a unique hit from an ambiguous or missing
            // one.
            QueryOneResponseDTO<ItemClassDTO> response = new QueryOneResponseDTO<ItemClassDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // A missing "id" key is rejected here, before ToObject runs, so the later
                // conversion always has a token to work on.
                if (data["id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "id");
                    return response;
                }
                string clsNo = data["id"].ToObject<string>();
                // A code made only of spaces, such as "   ", trims to empty and is rejected with a
                // prompt message rather than sent to the service.
                if (string.IsNullOrEmpty(clsNo.Trim()))
                {
                    response.success = false;
                    response.message = "请输入类别编码！";
                    return response;
                }
                // The lookup is scoped by CurrentOperId, so two operators can get different
                // results for the same code.
                List<ItemClassDTO> items = ComAS.QueryClassByClsNo(clsNo, CurrentOperId);
                if (items != null && items.Count > 0)
                {
                    // An ambiguous code yields no data but still reports the count. For example, 3
                    // matches give data null and count 3, with no message. Exactly 1 match gives
                    // that class and count 1.
                    if (items.Count > 1)
                    {
                        response.data = null;
                        response.count = items.Count;
                    }
                    else
                    {
                        response.data = items[0];
                        response.count = items.Count;
                    }
                }
                else
                {
                    // When nothing matches, success is left unchanged here. Callers tell this case
                    // apart by count 0 and the "does not exist" message that names the code.
                    response.data = null;
                    response.count = 0;
                    response.message = string.Format("类别【{0}】不存在！", clsNo);
                }
                return response;
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including service errors and conversion errors,
                // ends up here as success false with the raw exception text.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 获取项目类别
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public TreeResponseDTO<ItemClassDTO> QueryItemClsParents([FromBody] JObject data)
        {
            // Loads the child classes under a parent id and wraps each one as a tree node, so a
            // tree control can show one level at a time.
            TreeResponseDTO<ItemClassDTO> response = new TreeResponseDTO<ItemClassDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["pid"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "pid");
                    return response;
                }
                // Only the presence of "pid" is checked. An empty pid string is passed to the
                // service as it is.
                string pid = data["pid"].ToObject<string>();
                List<ItemClassDTO> classes = ComAS.QueryItemClsParents(pid, CurrentOperId);
                // The requested pid is echoed back on the response even when no children are
                // found, which lets the caller match the reply to the node it expanded.
                response.pid = pid;
                if (classes != null && classes.Count > 0)
                {
                    // Each class becomes a node whose id and text are the class id and name, whose
                    // state is "closed", and which carries the full DTO as its payload.
                    List<TreeNode<ItemClassDTO>> classTrees = classes.Select(a =>
                    {
                        return TreeNode<ItemClassDTO>.NewNode(a.id, a.name, "closed", a);
                    }).ToList();
                    // With a null or empty result, nodes is left as the response created it, so
                    // the reply is a success with no children.
                    response.nodes.AddRange(classTrees);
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
        #endregion

        #region 品牌
        /// <summary>
        /// 根據編號獲取品牌數據
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<ItemBrandDTO> QueryBrandById([FromBody] JObject data)
        {
            // Brand lookup by id uses the same one-or-many rules as the class lookup. Unlike that
            // method, it does not reject a blank id, so an empty string reaches the service.
            QueryOneResponseDTO<ItemBrandDTO> response = new QueryOneResponseDTO<ItemBrandDTO>();
            try
            {
                #region 验证
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "id");
                    return response;
                }
                #endregion

                string brandId = data["id"].ToObject<string>();
                List<ItemBrandDTO> items = ComAS.QueryBrandById(brandId, CurrentOperId);
                if (items != null && items.Count > 0)
                {
                    // For example, 2 brands sharing the id give data null and count 2. A single
                    // brand is returned with count 1.
                    if (items.Count > 1)
                    {
                        response.data = null;
                        response.count = items.Count;
                    }
                    else
                    {
                        response.data = items[0];
                        response.count = items.Count;
                    }
                }
                else
                {
                    response.data = null;
                    response.count = 0;
                    response.message = string.Format("品牌【{0}】不存在！", brandId);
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
        /// 獲取所有品牌數據
        /// </summary>
        /// <param name="data">
        /// {rows:Int,page:Int,query:String}
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<ItemBrandDTO> QueryBrands([FromBody] JObject data)
        {
            // Returns one page of brands matching an optional text query, or every brand when
            // loadAll is true.
            GridResponseDTO<ItemBrandDTO> response = new GridResponseDTO<ItemBrandDTO>();
            try
            {
                #region 验证
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                // rows and page must be present even when loadAll is sent, because these checks
                // run before loadAll is read.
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
                #endregion

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll defaults to false when absent. When true, it overrides the paging values
                // with nulls so the service is asked for the unpaged list.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                // A missing query becomes an empty string and is passed to the service as such.
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                // The service returns the matching rows and writes the overall match count into
                // total through the out parameter.
                List<ItemBrandDTO> items = ComAS.QueryBrands(query, CurrentOperId, page, rows, out total);
                // In load-all mode the reported total is replaced by the number of rows actually
                // returned. For example, 57 brands give total 57, whatever the service wrote.
                if (loadAll)
                {
                    total = items.Count;
                }
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                // total is set before the optional ALL row is added, so it never counts that row.
                // For example, 10 brands with HasAllItem give 11 rows and total 10.
                response.total = total;


                // 选择查询所有选项
                if (data["HasAllItem"] != null && bool.Parse(data["HasAllItem"].ToString()))
                {
                    // The synthetic row goes in at index 0, so it heads the list regardless of the
                    // service order. Only its id "ALL" and its name are set.
                    response.rows.Insert(0, new ItemBrandDTO()
                    {
                        id = "ALL",
                        name = "所有品牌"
                    });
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
        #endregion

        #region 柜组

        /// <summary>
        /// 獲取柜组数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<ItemCounterDTO> QueryCounterById([FromBody] JObject data)
        {
            // Counter lookup by id follows the same rules as the brand lookup: one match is
            // returned, several give only a count, and none gives a message.
            QueryOneResponseDTO<ItemCounterDTO> response = new QueryOneResponseDTO<ItemCounterDTO>();
            try
            {
                #region 验证
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "id");
                    return response;
                }
                #endregion

                string id = data["id"].ToObject<string>();
                List<ItemCounterDTO> items = ComAS.QueryCounterById(id, CurrentOperId);
                if (items != null && items.Count > 0)
                {
                    if (items.Count > 1)
                    {
                        response.data = null;
                        response.count = items.Count;
                    }
                    else
                    {
                        response.data = items[0];
                        response.count = items.Count;
                    }
                }
                else
                {
                    response.data = null;
                    response.count = 0;
                    response.message = string.Format("柜组【{0}】不存在！", id);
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
        /// 獲取柜组数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<ItemCounterDTO> QueryCounters([FromBody] JObject data)
        {
            // Counter grid query. It follows the same load-all, total and ALL-row rules as
            // QueryBrands, but calls QueryCounter.
            GridResponseDTO<ItemCounterDTO> response = new GridResponseDTO<ItemCounterDTO>();
            try
            {
                #region 验证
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
                #endregion

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                List<ItemCounterDTO> items = ComAS.QueryCounter(query, CurrentOperId, page, rows, out total);
                if (loadAll)
                {
                    // In load-all mode the count of returned counters replaces the service total.
                    total = items.Count;
                }
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                response.total = total;


                // 选择查询所有选项
                if (data["HasAllItem"] != null && bool.Parse(data["HasAllItem"].ToString()))
                {
                    // The ALL counter row is added after total is set, so the reported total does
                    // not include it.
                    response.rows.Insert(0, new ItemCounterDTO()
                    {
                        id = "ALL",
                        name = "所有柜组"
                    });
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
        #endregion

        #region 子码

        /// <summary>
        /// 獲取子码数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<ItemBrandDTO> QuerySeasons([FromBody] JObject data)
        {
            // Season query with no loadAll support. page and rows are always passed through as
            // given, and total always comes from the service.
            GridResponseDTO<ItemBrandDTO> response = new GridResponseDTO<ItemBrandDTO>();
            try
            {
                #region 验证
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
                #endregion

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                // Results are typed as ItemBrandDTO here, so the ALL row below uses that type as
                // well.
                List<ItemBrandDTO> items = ComAS.QuerySeasons(query, CurrentOperId, page, rows, out total);
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                // total is taken directly from the service's out value, because this method has no
                // load-all override.
                response.total = total;


                // 选择查询所有选项
                if (data["HasAllItem"] != null && bool.Parse(data["HasAllItem"].ToString()))
                {
                    response.rows.Insert(0, new ItemBrandDTO()
                    {
                        id = "ALL",
                        name = "所有子码"
                    });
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
        #endregion

        #region 单位

        /// <summary>
        /// 獲取单位数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<ItemUnitDTO> QueryUnit([FromBody] JObject data)
        {
            // Unit query uses the same shape as QuerySeasons: paged only, with total taken from
            // the service and an optional ALL row.
            GridResponseDTO<ItemUnitDTO> response = new GridResponseDTO<ItemUnitDTO>();
            try
            {
                #region 验证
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
                #endregion

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                // The service call fills total through the out parameter. That value is reported
                // unchanged.
                List<ItemUnitDTO> items = ComAS.QueryUnit(query, CurrentOperId, page, rows, out total);
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                response.total = total;


                // 选择查询所有选项
                if (data["HasAllItem"] != null && bool.Parse(data["HasAllItem"].ToString()))
                {
                    response.rows.Insert(0, new ItemUnitDTO()
                    {
                        id = "ALL",
                        name = "所有单位"
                    });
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
        #endregion

        #region 手机专用

        /// <summary>
        /// 獲取品牌數據
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<ItemBrandDTO> QueryBrandsForMobile([FromBody] JObject data)
        {
            // Brand query for mobile clients. It calls the same QueryBrands service with the same
            // load-all handling of page and rows.
            GridResponseDTO<ItemBrandDTO> response = new GridResponseDTO<ItemBrandDTO>();
            try
            {
                #region 验证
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
                #endregion

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var total = 0;
                var items = ComAS.QueryBrands(query, CurrentOperId, page, rows, out total);
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                // Unlike QueryBrands, total is not replaced by the row count when loadAll is set,
                // so it stays whatever the service wrote.
                response.total = total;


                // 选择查询所有选项
                if (data["HasAllItem"] != null && bool.Parse(data["HasAllItem"].ToString()))
                {
                    response.rows.Insert(0, new ItemBrandDTO()
                    {
                        id = "ALL",
                        name = "所有品牌"
                    });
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
        #endregion

        #region 輔助

        /// <summary>
        /// 获取项目类别
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public GridResponseDTO<ItemClassDTO> QueryItemCls([FromBody] JObject data)
        {
            // Returns item classes filtered by class code and text, with paging, load-all, and an
            // optional filter to keep only ids of a given length.
            GridResponseDTO<ItemClassDTO> response = new GridResponseDTO<ItemClassDTO>();
            try
            {
                #region 验证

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
                #endregion

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // clsNo and onlyparent are optional. When absent they default to empty strings,
                // which switches the length filter off.
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                string onlyparent = data["onlyparent"] == null ? "" : data["onlyparent"].ToObject<string>();

                int total = 0;

                // The argument order differs from the other services here: the operator id comes
                // first, then clsNo, query, page and rows.
                List<ItemClassDTO> items = ComAS.QueryItemCls(CurrentOperId, clsNo, query, page, rows, out total);
                // Only the exact string "1" turns on the filter. It keeps classes whose trimmed id
                // is exactly 2 characters, so of ids "01", "0101" and " 02 " only "01" and " 02 "
                // remain.
                if (items != null && items.Count > 0 && onlyparent == "1")
                {
                    items = items.Where(p => p.id.Trim().Length == 2).ToList();
                }

                // Because this runs after the length filter, in load-all mode total matches the
                // filtered rows. In paged mode total stays the service's unfiltered count, so it
                // can exceed the rows returned.
                if (loadAll)
                {
                    total = items.Count;
                }
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                response.total = total;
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
        /// 获取分店类别
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody] JObject data)
        {
            // Returns branches visible to the current session, filtered by class, trade type,
            // status and text. It can widen the branch scope when a system setting and a request
            // flag both allow it.
            GridResponseDTO<BranchDTO> response = new GridResponseDTO<BranchDTO>();
            try
            {
                #region 验证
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

                // tradeType, filterTradeType and clsNo are all required keys, unlike in the other
                // grid actions. Their values may still be empty strings.
                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
                    return response;
                }
                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }

                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "clsNo");
                    return response;
                }
                #endregion
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                string status = data["status"] == null ? "" : data["status"].ToObject<string>();
                // chainStoreType defaults to "0" and isRptQuery to CommonDomainConst.Zero when
                // absent, while the other optional filters default to empty strings.
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();
                // The trade type comes from the logged-in branch on the controller, not from the
                // request body.
                string currentBranchTradeType = CurrentBranchTradeType;
                string isRptQuery = data["isRptQuery"] == null ? CommonDomainConst.Zero : data["isRptQuery"].ToObject<string>();
                string queryType = data["queryType"] == null ? "" : data["queryType"].ToObject<string>();   // 区分是订货配送FOR还是VOR订货,VOR订货传【0】
                string showAllBranch = data["showAllBranch"] == null ? "" : data["showAllBranch"].ToObject<string>();//是否显示所有分店



                SysSettingService sysSer = new SysSettingService();
                // The setting "goods_sale_show_allbranch" is read with "0" as its fallback. The
                // widening below is allowed only when it equals CommonDomainConst.One.
                bool flag = sysSer.GetSystemValByVarId("goods_sale_show_allbranch", "0") == CommonDomainConst.One;
                var branchNo = CurrentBranchNo;

                // Both conditions are needed. For example, the setting on with showAllBranch "1"
                // sends "0000" as the branch number, while the setting off, or any other
                // showAllBranch value, keeps CurrentBranchNo.
                if(flag && showAllBranch=="1")
                {
                    branchNo = "0000";
                }


                int total = 0;
                List<BranchDTO> items = new List<BranchDTO>();
                // An empty status selects the overload that also receives CurrentOperId and
                // chainStoreType. A non-empty status selects the overload that takes status
                // instead and omits those two.
                if (status == null || string.IsNullOrEmpty(status))
                {
                    items = ComAS.QueryBranches(branchNo, currentBranchTradeType, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, out total, CurrentOperId, chainStoreType, isRptQuery, queryType);
                }
                else
                {
                    items = ComAS.QueryBranches(branchNo, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, status, query, page, rows, out total, currentBranchTradeType, isRptQuery, queryType);
                }

                // The service results are re-sorted by branch id here. On a paged request this
                // orders only the rows of the current page.
                items = items.OrderBy(t => t.id).ToList();
                if (loadAll)
                {
                    // In load-all mode the sorted list's count becomes the total.
                    total = items.Count;
                }
                if (items != null && items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                response.total = total;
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
        /// 供应商结算专用方法 获取分店类别
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranchesForSupplierSettlement([FromBody] JObject data)
        {
            // Branch query used by supplier settlement. Besides the explicit arguments, it sends
            // the service a dictionary of request values together with session values.
            GridResponseDTO<BranchDTO> response = new GridResponseDTO<BranchDTO>();
            try
            {
                #region 验证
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

                // Only clsNo is required beyond paging. tradeType and filterTradeType are not
                // checked here.
                if (data["clsNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "clsNo");
                    return response;
                }
                #endregion
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var chainStoreType = data["chainStoreType"] == null ? null : data["chainStoreType"].ToObject<string>();
                var tradeType = data["tradeType"] == null ? null : data["tradeType"].ToObject<string>();

                var total = 0;
                var items = new List<BranchDTO>();
                // BranchHeader is read from global context and used twice: as a direct argument
                // and as an entry in clientParams.
                var BranchHeader = GlobalContext.Gvar.BranchHeader;

                Dictionary<string, JToken> clientParams = new Dictionary<string, JToken>();
                // The dictionary built from the request replaces the empty one created on the line
                // above.
                clientParams = CreateQueryParams(data);
                // Dictionary.Add throws if a key is already present, so a request value that
                // CreateQueryParams returns under one of these session key names would make the
                // call fail through the catch.
                clientParams.Add("CurrentOperId", JToken.FromObject(CurrentOperId));
                clientParams.Add("CurrentBranchNo", JToken.FromObject(CurrentBranchNo));
                clientParams.Add("CurrentAreaNo", JToken.FromObject(CurrentAreaNo));
                clientParams.Add("IsAreaLogin", JToken.FromObject(IsAreaLogin));
                clientParams.Add("CurrentBranchTradeType", JToken.FromObject(CurrentBranchTradeType));
                clientParams.Add("BranchHeader", JToken.FromObject(BranchHeader));


                // total is passed by ref rather than out, so the service receives the starting
                // value 0 and may overwrite it. The third argument is fixed at false.
                items = ComAS.QueryBranchesForSupplierSettlement(CurrentBranchNo, BranchHeader, false, clsNo, query, page, rows, ref total, clientParams);

                // Sorting by branch id happens after the service call, so on a paged request only
                // the rows of the current page are ordered.
                items = items.OrderBy(t => t.id).ToList();   //根据门店编码排序 


                if (loadAll)
                {
                    // In load-all mode the number of returned branches becomes the reported total.
                    total = items.Count;
                }
                if (items.Count > 0)
                {
                    response.rows.AddRange(items);
                }
                response.total = total;
                return response;
            }
            catch (Exception ex)
            {
                // Errors from building parameters, calling the service or sorting all end up here
                // as success false with the exception message.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        #endregion
    }
}
