/*
 * Exposes POST endpoints that read JSON request bodies and return lookups of areas, places, check
 * numbers, coupon types, complete items and VIP grades, each wrapped in a response object. Each
 * action checks the JObject and reads the paging fields rows and page plus a query text. It passes
 * them to an application service, mostly ComAS, and copies the returned list into a grid, list or
 * single-item response. In the grid actions a loadAll flag clears paging and makes the returned
 * list's count the total. Every action catches any exception and returns it as success false with
 * the exception message, so nothing escapes to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using System.Data;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Returns branch areas as a grid. The service gets the login scope (IsAreaLogin,
        /// CurrentAreaNo), a class code clsNo and the query text. An optional pid filter and an
        /// optional leading ALL row are then applied to the list it returns. Missing rows, page,
        /// query and clsNo fall back to null or empty text instead of failing.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BranchAreaDTO> QueryBranchAreas([FromBody]JObject data)
        {
            GridResponseDTO<BranchAreaDTO> re = new GridResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    // A body that does not bind to a JObject ends here, with the ArgNull message
                    // formatted with the field name "data".
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }

                int? rows = data["rows"] == null ? null : data["rows"].ToObject<int?>();
                int? page = data["page"] == null ? null : data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                // With loadAll true, paging is dropped by passing null for page and rows. For
                // example, {rows:20, page:3, loadAll:true} reaches the service as page null, rows
                // null.
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int total = 0;
                // The service fills total as an out value before any of the in-memory filtering
                // below.
                List<BranchAreaDTO> d = ComAS.QueryBranchAreas(IsAreaLogin, CurrentAreaNo, clsNo, query, page, rows, out total);
                // The pid filter runs only when the key exists, and it works on the list the
                // service already returned. On a paged call it narrows only the current page, and
                // total keeps the service's count.
                if (data["pid"] != null)
                {
                    string pid = data["pid"].ToObject<string>();
                    // For an area login with an empty pid, the list is cut to the area whose
                    // trimmed id equals the trimmed CurrentAreaNo. Otherwise rows are kept whose
                    // trimmed pid equals the trimmed request pid, e.g. pid " 01 " keeps rows with
                    // pid "01".
                    if (IsAreaLogin && string.IsNullOrEmpty(pid))
                    {
                        d = d.Where(t => t.id.Trim() == CurrentAreaNo.Trim()).ToList();
                    }
                    else
                    {
                        d = d.Where(t => t.pid.Trim() == pid.Trim()).ToList();
                    }
                }
                // Under loadAll, the count of the possibly pid-filtered list replaces the service
                // total, so total matches the rows returned.
                if(loadAll)
                {
                    total = d.Count;
                }

                if (d != null && d.Count > 0)
                {
                    re.rows.AddRange(d);
                }
                // total is set before the ALL row is inserted, so that row is not included in
                // total.
                re.total = total;

                //获取参数，判断增加是否显示全部分店

                if (data["HasAllItem"] != null && bool.Parse(data["HasAllItem"].ToString()))
                {
                    // Branch number "0000" is looked up through the service, and the id of the
                    // area it returns decides whether an area login may see the ALL row.
                    string mainBranchId = ComAS.QueryBranchAreasByBranchId("0000").id; //判断是否有全部分店
                    // Non-area logins get the ALL row whenever HasAllItem is true. An area login
                    // gets it only when its CurrentAreaNo equals that id, compared without
                    // trimming.
                    if (!IsAreaLogin || mainBranchId == CurrentAreaNo)
                    {
                        BranchAreaDTO All = new BranchAreaDTO()
                        {
                            id = "ALL",
                            name = "所有分店"
                        };
                        // Insert at index 0 puts the ALL entry ahead of the real areas, and it is
                        // added even when the service returned no rows.
                        re.rows.Insert(0, All);
                    }
                }

                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }

        }

        /// <summary>
        /// Looks up areas by id through ComAS.QueryCusAreasById, scoped by the login. The request
        /// must hold a non-blank id; "  " is rejected with the prompt message before any service
        /// call.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<BranchAreaDTO> QueryCusAreasById([FromBody]JObject data)
        {
            QueryOneResponseDTO<BranchAreaDTO> re = new QueryOneResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }
                if (data["id"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "id");
                    return re;
                }
                string id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    re.success = false;
                    re.message = "请输入区域编码！";
                    return re;
                }

                List<BranchAreaDTO> d = ComAS.QueryCusAreasById(IsAreaLogin, CurrentAreaNo, id);
                // A single match fills data. Several matches leave data null and report only how
                // many were found, so callers tell ambiguity from absence by count: 3 matches give
                // count 3 and data null.
                if (d != null && d.Count > 0)
                {
                    if (d.Count > 1)
                    {
                        re.data = null;
                        re.count = d.Count;
                    }
                    else
                    {
                        re.data = d[0];
                        re.count = d.Count;
                    }
                }
                else
                {
                    // No match sets count 0 and a not-found message naming the id, but this path
                    // does not set success to false.
                    re.data = null;
                    re.count = 0;
                    re.message = string.Format("区域【{0}】不存在！", id);
                }
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }

        /// <summary>
        /// Grid of areas from ComAS.QueryCusAreas, filtered only by query text and paging. It does
        /// not pass the login scope that the by-id lookup uses.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BranchAreaDTO> QueryCusAreas([FromBody]JObject data)
        {
            GridResponseDTO<BranchAreaDTO> re = new GridResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }

                int? rows = data["rows"] == null ? null : data["rows"].ToObject<int?>();
                int? page = data["page"] == null ? null : data["page"].ToObject<int?>();
                // loadAll defaults to false, so a request without it is paged by whatever rows and
                // page it sends.
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                List<BranchAreaDTO> d = ComAS.QueryCusAreas(query, page, rows, out total);
                if(loadAll)
                {
                    // Under loadAll the total becomes the number of rows actually returned.
                    total = d.Count;
                }
                if (d != null && d.Count > 0)
                {
                    re.rows.AddRange(d);
                }
                re.total = total;
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }

        /// <summary>
        /// Same single-match rule as QueryCusAreasById, backed by ComAS.QuerySupAreasById with the
        /// login scope.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<BranchAreaDTO> QuerySupAreasById([FromBody]JObject data)
        {
            QueryOneResponseDTO<BranchAreaDTO> re = new QueryOneResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }
                if (data["id"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "id");
                    return re;
                }
                string id = data["id"].ToObject<string>();
                // Only whitespace-only or empty ids are rejected. The untrimmed id is what goes to
                // the service and into the not-found message.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    re.success = false;
                    re.message = "请输入区域编码！";
                    return re;
                }

                List<BranchAreaDTO> d = ComAS.QuerySupAreasById(IsAreaLogin, CurrentAreaNo, id);
                if (d != null && d.Count > 0)
                {
                    if (d.Count > 1)
                    {
                        re.data = null;
                        re.count = d.Count;
                    }
                    else
                    {
                        re.data = d[0];
                        re.count = d.Count;
                    }
                }
                else
                {
                    re.data = null;
                    re.count = 0;
                    re.message = string.Format("区域【{0}】不存在！", id);
                }
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }

        /// <summary>
        /// Lists coupon types through a CouponTypeAppService created per request. Unlike the area
        /// grids, rows and page are required keys here, even though loadAll later discards their
        /// values.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<CouponTypeDTO> QuerySystemGeneratesNumberOfCouponTypes([FromBody]JObject data)
        {
            CouponTypeAppService couponTypeApp = new CouponTypeAppService();
            GridResponseDTO<CouponTypeDTO> re = new GridResponseDTO<CouponTypeDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }
                // A request missing rows or page fails before any service call, with the ArgNull
                // message naming the missing key.
                if (data["rows"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "rows");
                    return re;
                }
                if (data["page"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "page");
                    return re;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
               string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // total needs no initial value because the out parameter requires the service to
                // assign it.
                int total;
                List<CouponTypeDTO> d = couponTypeApp.GetSystemGeneratesNumberOfCouponTypes(query, page, rows, out total);
                if (loadAll)
                {
                    total = d.Count;
                }
                if (d != null && d.Count > 0)
                {
                    re.rows.AddRange(d);
                }
                re.total = total;
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }


        /// <summary>
        /// Paged grid from ComAS.QuerySupAreas. The query defaults to empty text when absent, and
        /// no login scope is passed.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BranchAreaDTO> QuerySupAreas([FromBody]JObject data)
        {
            GridResponseDTO<BranchAreaDTO> re = new GridResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }

                int? rows = data["rows"] == null ? null : data["rows"].ToObject<int?>();
                int? page = data["page"] == null ? null : data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                List<BranchAreaDTO> d = ComAS.QuerySupAreas(query, page, rows, out total);

                // As in the other grids, loadAll swaps the service total for the size of the
                // returned list.
                if (loadAll)
                {
                    total = d.Count;
                }
                if (d != null && d.Count > 0)
                {
                    re.rows.AddRange(d);
                }
                re.total = total;
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }

        /// <summary>
        /// Looks up one place with the same one-match rule. The not-found message uses the same
        /// wording as the area lookups.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<BranchAreaDTO> QueryPlaceById([FromBody]JObject data)
        {
            QueryOneResponseDTO<BranchAreaDTO> re = new QueryOneResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }
                if (data["id"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "id");
                    return re;
                }
                string id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    re.success = false;
                    re.message = "请输入区域编码！";
                    return re;
                }

                // The login scope goes to the service, which decides which places the caller can
                // match.
                List<BranchAreaDTO> d = ComAS.QueryPlaceById(IsAreaLogin, CurrentAreaNo, id);
                if (d != null && d.Count > 0)
                {
                    if (d.Count > 1)
                    {
                        re.data = null;
                        re.count = d.Count;
                    }
                    else
                    {
                        re.data = d[0];
                        re.count = d.Count;
                    }
                }
                else
                {
                    re.data = null;
                    re.count = 0;
                    re.message = string.Format("区域【{0}】不存在！", id);
                }
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }

        /// <summary>
        /// Paged place grid from ComAS.QueryPlaces, driven only by query text and paging.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BranchAreaDTO> QueryPlaces([FromBody]JObject data)
        {
            GridResponseDTO<BranchAreaDTO> re = new GridResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }

                int? rows = data["rows"] == null ? null : data["rows"].ToObject<int?>();
                int? page = data["page"] == null ? null : data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                List<BranchAreaDTO> d = ComAS.QueryPlaces(query, page, rows, out total);
                if (loadAll)
                {
                    total = d.Count;
                }
                if (d != null && d.Count > 0)
                {
                    re.rows.AddRange(d);
                }
                re.total = total;
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }

        /// <summary>
        /// Lists check numbers limited to the branches the current operator may access. It returns
        /// a plain list response that carries only data, not a total.
        /// </summary>
        [HttpPost]
        public QueryListResponseDTO<CheckNoDTO> MQueryCheckNos([FromBody]JObject data)
        {
            QueryListResponseDTO<CheckNoDTO> re = new QueryListResponseDTO<CheckNoDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }
                if (data["rows"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "rows");
                    return re;
                }
                if (data["page"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "page");
                    return re;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // chainStoreType defaults to "-1" when absent and goes to GrantBranches along with
                // the operator, branch and area context.
                string chainStoreType = data["chainStoreType"] == null ? "-1" : data["chainStoreType"].ToObject<string>();
                int total = 0;


                #region

                // The granted branch list limits both check-number queries below.
                List<string> permissionBranches = this.GrantBranches(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, chainStoreType);

                // This query always runs first; the setting checked below can replace its result
                // and total.
                List<CheckNoDTO> d = ComAS.MQueryCheckNos(permissionBranches, query, page, rows, out total);

                #endregion

                SysSettingService svc = new SysSettingService();

                // The isPDorZCbyHead setting is read with a default of "0", so only an explicit
                // "1" turns it on.
                bool isPDorZCbyHead = ((svc.GetSystemValByVarId("isPDorZCbyHead", "0")) == "1");

                // With that setting on and the caller at branch "0000", QueryCheckNosNew supplies
                // the list and total instead, using the same branches, query and paging.
                if (isPDorZCbyHead == true && CurrentBranchNo == "0000")
                {
                    d = ComAS.QueryCheckNosNew(permissionBranches, query, page, rows, out total);

                }

                if (d != null && d.Count > 0)
                {
                    re.data.AddRange(d);
                }
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }

        }


        /// <summary>
        /// Looks up one VIP grade by id, optionally scoped by area. It can add an ALL grade to the
        /// matches before the single-match rule is applied.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<VipTypeDTO> QueryVipTypeByIdExtendWithAllVipType([FromBody]JObject data)
        {
            QueryOneResponseDTO<VipTypeDTO> re = new QueryOneResponseDTO<VipTypeDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }
                if (data["id"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "id");
                    return re;
                }
                string id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    re.success = false;
                    re.message = "请输入等级编码！";
                    return re;
                }

                List<VipTypeDTO> d = new List<VipTypeDTO>();

                // The vip_manage_by_area setting turns on area scoping only when it equals "1";
                // the default is "0".
                bool gradeArea = (_sysSetting.GetSystemValByVarId("vip_manage_by_area", "0") == "1");

                // Scoping applies when the caller is not at branch "0000" or is an area login.
                // Otherwise the area argument is null.
                if (gradeArea && (CurrentBranchNo!="0000" || IsAreaLogin))
                {
                    d = ComAS.QueryVipTypeById(id, CurrentAreaNo, false);
                }
                else
                {
                    d = ComAS.QueryVipTypeById(id, null, false);
                }

                // The test is whether the upper-cased id is a substring of "ALL". So ids such as
                // "a", "l", "Al" or "all" add the ALL grade, while " all" with a space does not.
                if ("ALL".Contains(id.ToUpper()))
                {
                    VipTypeDTO All = new VipTypeDTO()
                    {
                        id = "ALL",
                        memo = "所有会员",
                        name = "所有会员"
                    };

                    // Inserting ALL changes the count the next block sees. Id "A" with one real
                    // match gives two entries, so data stays null and count is 2; with no real
                    // match, ALL alone becomes data.
                    d.Insert(0, All);
                
                }

                if (d != null && d.Count > 0)
                {
                    if (d.Count > 1)
                    {
                        re.data = null;
                        re.count = d.Count;
                    }
                    else
                    {
                        re.data = d[0];
                        re.count = d.Count;
                    }
                }
                else
                {
                    re.data = null;
                    re.count = 0;
                    re.message = string.Format("会员等级【{0}】不存在！", id);
                }
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }

        /// <summary>
        /// Base-code grid from ComAS.QueryCompleteItems. It requires the rows and page keys and
        /// otherwise follows the shared paging and loadAll rules.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<BaseCodeDTO> QueryCompleteItems([FromBody]JObject data)
        {
            CouponTypeAppService couponTypeApp = new CouponTypeAppService();
            GridResponseDTO<BaseCodeDTO> re = new GridResponseDTO<BaseCodeDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }
                if (data["rows"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "rows");
                    return re;
                }
                if (data["page"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "page");
                    return re;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total;
                // query, page and rows go to the service unchanged, and total comes back as its
                // out value.
                List<BaseCodeDTO> d = ComAS.QueryCompleteItems(query, page, rows, out total);
                if (loadAll)
                {
                    total = d.Count;
                }
                if (d != null && d.Count > 0)
                {
                    re.rows.AddRange(d);
                }
                re.total = total;
                return re;
            }
            catch (Exception ex)
            {
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }

        /// <summary>
        /// VIP grade grid from ComAS.QueryVipTypes, scoped by area, branch and login type. An ALL
        /// grade is put first when the query text allows it.
        /// </summary>
        [HttpPost]
        public GridResponseDTO<VipTypeDTO> QueryVipTypesExtendWithAllVipType([FromBody]JObject data)
        {
            GridResponseDTO<VipTypeDTO> re = new GridResponseDTO<VipTypeDTO>();
            try
            {
                if (data == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "data");
                    return re;
                }
                if (data["rows"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "rows");
                    return re;
                }
                if (data["page"] == null)
                {
                    re.success = false;
                    re.message = string.Format(Message.ArgNull, "page");
                    return re;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;
                List<VipTypeDTO> d = new List<VipTypeDTO>();
                // The area, branch and login flags are passed so the service can apply scope. The
                // final false argument matches the one given to QueryVipTypeById.
                d = ComAS.QueryVipTypes(query, page, rows, out total , CurrentAreaNo, CurrentBranchNo, IsAreaLogin, false);

                // ALL is added when the query is blank, or when the upper-cased query is a
                // substring of "ALL" or of the all-members label. For example, query "al" adds it
                // and query "gold" does not.
                bool operIsValid = true;
                if (!string.IsNullOrWhiteSpace(query))
                {
                    if ("ALL".Contains(query.ToUpper()) || "所有会员".Contains(query.ToUpper()))
                    {
                        operIsValid = true;
                    }
                    else
                    {
                        operIsValid = false;
                    }
                }else{
                    operIsValid = true;
                }

                if (operIsValid)
                {
                    VipTypeDTO All = new VipTypeDTO()
                    {
                        id = "ALL",
                        memo = "所有会员",
                        name = "所有会员"
                    };

                    // The insert comes before the loadAll count. Under loadAll the ALL row is
                    // counted in total; on a paged call total stays the service value, which
                    // excludes it.
                    d.Insert(0, All);

                }

                if (loadAll)
                {
                    total = d.Count;
                }
                if (d != null && d.Count > 0)
                {
                    re.rows.AddRange(d);
                }
                re.total = total;
                return re;
            }
            catch (Exception ex)
            {
                // Any failure in parsing, settings or service calls ends here, with no rows and
                // the exception message.
                re.success = false;
                re.message = ex.Message;
                return re;
            }
        }


    }


}
