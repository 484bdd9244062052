/*
 * Serves the CR ("移入仓") sheet endpoints for the phone client on top of a generic sheet controller,
 * handing the work to a CRAppService. Each POST action reads a JObject body and checks required
 * keys one by one, and a missing key returns success=false with the key name formatted into
 * Message.ArgNull. Listing runs MQueryOrders through CreateWhereExpression and
 * CreateOrderByExpression into GetOrders, where operator and branch rules limit which sheets are
 * visible. Voucher import, approval, sheet-number lookup, detail counts and POS printing each make
 * one main service call. ExportPosPdf renders a preview page to a PDF file with an external
 * converter and streams the file back.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    /// <summary>
    /// UC022-移入仓（MCR）
    /// </summary>
    public class MCRController : BaseSheetController<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MCRController()
            : base(new CRAppService())
        {
        }

        /// <summary>
        /// 提供真正调用的appService
        /// </summary>
        protected CRAppService CRAS
        {
            // The cast holds because the constructor passes a CRAppService to the base class,
            // which exposes it as BaseAS; CRAS reaches methods that only the CR service has.
            get
            {
                return (CRAppService)this.BaseAS;
            }
        }

        #region HttpPost
        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="data">传入对象</param>
        /// <returns>订单集合</returns>
        [HttpPost]
        public QueryListResponseDTO<CROrderDTO> MQueryOrders([FromBody] JObject data)
        {
            // Every failure path returns this same object with success=false and a message instead
            // of an HTTP error, including exceptions caught at the bottom.
            var result = new QueryListResponseDTO<CROrderDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                #region 定义需要使用的参数
                int? pageIndex = null;
                int? pageSize = null;
                // A missing or blank value leaves the page setting null for GetOrders; a
                // non-numeric value such as "a" makes int.Parse throw, and the catch block returns
                // its message.
                if (data["pageIndex"] != null && !string.IsNullOrWhiteSpace(data["pageIndex"].ToString()))
                {
                    pageIndex = int.Parse(data["pageIndex"].ToString());
                }
                if (data["pageSize"] != null && !string.IsNullOrWhiteSpace(data["pageSize"].ToString()))
                {
                    pageSize = int.Parse(data["pageSize"].ToString());
                }
                int count;
                #endregion

                #region 方法区
                // Both builders are the overrides below, so CR-specific filters and sort fields
                // apply even though GetOrders comes from the generic service.
                List<Expression<Func<t_im_check_master, bool>>> lstWhereExp = this.CreateWhereExpression(data);
                bool asc;
                // asc is an out value because the sort direction is decided while the sort
                // expression is built.
                Expression<Func<CROrderDTO, object>> lstOrderbyExp = this.CreateOrderByExpression(data, out asc);
                #endregion

                #region 查询cr数据
                // GetOrders fills count through an out parameter; only the returned rows are
                // copied into result.data.
                List<CROrderDTO> lstCr = this._sheetAS.GetOrders(lstWhereExp, pageIndex, pageSize, lstOrderbyExp, asc, out count);
                result.data.AddRange(lstCr);
                #endregion

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 导入往来订单明细数据
        /// </summary>
        /// <param name="data">传入参数</param>
        /// <returns>订单集合</returns>
        [HttpPost]
        public QueryListResponseDTO<CRDetailDTO> ImportVoucherOrderDetails(JObject data)
        {
            var result = new QueryListResponseDTO<CRDetailDTO>();
            try
            {
                #region 校验data、voucherNo、operRange、clsBrand
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                // Only presence is checked here: a key sent with an empty value passes and goes on
                // to the service.
                if (data["voucherNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "voucherNo");
                    return result;
                }

                if (data["operRange"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "operRange");
                    return result;
                }

                if (data["clsBrand"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsBrand");
                    return result;
                }

                #endregion
                // The dictionary built from the whole body by the base class is only used later
                // for price completion.
                Dictionary<string, object> lstQueryParam = this.CreateQueryParamDic(data);
                var voucherNo = data["voucherNo"].ToObject<string>();
                var operRange = data["operRange"].ToObject<string>();
                var clsBrand = data["clsBrand"].ToObject<string>();
                var sheetNo = data["check_no"].ToObject<string>();
                int qty;

                // The two null arguments and the out qty belong to the service signature; qty is
                // not copied into the response.
                List<CRDetailDTO> lstImValid = CRAS.ImportVoucherOrderDetails(sheetNo,voucherNo, operRange, clsBrand, null, null, out qty);

                // Neither this call nor CalcSaleTotal has its return value used, so their effect
                // reaches the caller only through the objects in lstImValid, which feed the
                // response after both run.
                CRAS.CompletePriceInfo(lstImValid, this.CurrentStockNo, lstQueryParam, this.CurrentOperId, this.CurrentBranchNo);
                
                CRAS.CalcSaleTotal(lstImValid);//计算SALE_TOTAL,SALE_TAX,SALE_COST为Zero的不重复计算

                // An empty import leaves result.data empty and success untouched, so no rows and
                // no error message are returned.
                if (lstImValid.Count > 0)
                {
                    result.data.AddRange(lstImValid);
                }

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
        #endregion

        #region virtual

        /// <summary>
        /// 创建单据列表的查询条件
        /// </summary>
        /// <param name="data">前台传入的查询条件集合</param>
        /// <returns>返回查询条件集合</returns>
        protected override List<Expression<Func<t_im_check_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Every condition below is appended to the list the base class built from the same
            // body, and the whole list is handed to GetOrders.
            var lstBaseWhere = base.CreateWhereExpression(data);

            //审核状态
            if (data["approved"] != null)
            {
                // The flag is upper-cased, so "true" and "True" both require approve_flag "1";
                // "all" adds no condition, and any other value such as "false" or "no" requires
                // approve_flag other than "1".
                string approve = data["approved"].ToObject<string>().ToUpper();
                switch (approve)
                {
                    case "ALL": //all
                        break;
                    //审核
                    case "TRUE":
                        lstBaseWhere.Add(m => m.approve_flag == "1");
                        break;
                    //未审核
                    default:
                        lstBaseWhere.Add(m => m.approve_flag != "1");
                        break;
                }
            }

            #region 授权店
            if (data["grantBranch"] != null)
            {
                // Any value other than "ALL" must be a JSON array string such as ["0101","0102"];
                // a sheet matches when the first four characters of its branch_no are in the
                // array, so branch "010203" matches through "0102".
                var grantBranch = data["grantBranch"].ToObject<string>();
                List<string> grantBranchList = new List<string>();
                if (grantBranch != "ALL")
                {
                    grantBranchList = JsonConvert.DeserializeObject<List<string>>(grantBranch);
                    lstBaseWhere.Add(m => grantBranchList.Contains(m.branch_no.Substring(0, 4)));
                }
            }
            #endregion

            // This condition is added whatever the body holds, so the endpoint lists only CR
            // sheets.
            lstBaseWhere.Add(m => m.trans_no == "CR");//添加单据类型(CR)

            //部门ID
            if (data["branchNo"] != null)
            {
                // An empty branchNo adds no condition; otherwise branch_no must match exactly, not
                // by prefix.
                var branchNo_para = new { branchNo = data["branchNo"].ToObject<string>() };
                if (!string.IsNullOrEmpty(branchNo_para.branchNo))
                {
                    lstBaseWhere.Add(m => m.branch_no == branchNo_para.branchNo);
                }
            }

            //主单号
            if (data["searchVal"] != null)
            {
                var checkNo_para = new { checkNo = data["searchVal"].ToObject<string>() };
                // The search text is trimmed and matched as a substring of either sheet_no or
                // branch_no, so one box finds sheets by number or by branch; whitespace-only input
                // adds nothing.
                if (!string.IsNullOrEmpty(checkNo_para.checkNo.Trim()))
                {
                    lstBaseWhere.Add(m => m.sheet_no.Contains(checkNo_para.checkNo.Trim()) || m.branch_no.Contains(checkNo_para.checkNo.Trim()));
                }
            }
            #region 授权店
            // Operator "1001" skips this block entirely. Area logins are limited to the branches
            // granted by OperGrantService, compared by four-character prefix; other logins with a
            // branch other than "0000" see only their own branch prefix. These conditions are
            // added on top of any grantBranch filter from the body.
            if (this.CurrentOperId != "1001")
            {
                if (this.IsAreaLogin)
                {   // 浏览多个部门
                    OperGrantService opService = new OperGrantService();
                    GrantBranch gBranch = opService.GetGrantBranchForSheet(this.CurrentOperId, this.CurrentBranchNo, this.IsAreaLogin, this.CurrentAreaNo);
                    List<string> grantBraList = gBranch.GrantBranchNoList();
                    lstBaseWhere.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                }
                else if (this.CurrentBranchNo != "0000")
                {
                    // 普通店铺的话就只能显示自己店的
                    lstBaseWhere.Add(m => m.branch_no.Substring(0, 4) == this.CurrentBranchNo);
                }
            }
            #endregion
            return lstBaseWhere;
        }

        /// <summary>
        /// gets the grant branch.
        /// </summary>
        /// <param name="currentOperId">The current oper id.</param>
        /// <param name="currentBranchNo">The current branch no.</param>
        /// <param name="isAreaLogin">if set to <c>true</c> [is area login].</param>
        /// <param name="currentAreaNo">The current area no.</param>
        /// <param name="notChild">if set to <c>true</c> [not child].</param>
        /// <returns>
        /// returns.
        /// </returns>
        protected List<string> GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo, bool notChild = true)
        {
            // Returns an empty list for operator "1001", the current branch alone for non-area
            // logins, and for area logins the granted branches, minus branches under direct stores
            // when notChild is true.
            var result = new List<string>();
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {   // 浏览多个部门
                    GrantBranch gBranch = new OperGrantService().GetGrantBranchForSheet(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // This is the same grant list CreateWhereExpression uses for area logins; the
                    // code below only removes entries from it.
                    List<string> grantBraList = gBranch.GrantBranchNoList();
                    var sisRepository = new EvmetorRepository();

                    // 直营店下的部门
                    var directBranch = sisRepository.t_bd_branch_info.Join(sisRepository.t_bd_branch_info, a => a.branch_no, b => b.branch_no.Substring(0, 4), (a, b) => new { a, b })
                        .Where(a => a.a.trade_type == "1").Select(a => a.b.branch_no);
                    List<string> lstBranch = new List<string>();
                    // directBranch is still a query, so Any and ToList each evaluate it; with no
                    // such branches the grant list is returned unchanged.
                    if (directBranch.Any())
                    {
                        lstBranch = directBranch.ToList();
                        // Finds branches other than trade_type "5" whose branch_header is in that
                        // first set, then expands each to all branches sharing its four-character
                        // prefix.
                        var lstret = sisRepository.t_bd_branch_info
                                                  .Where(a => (a.trade_type != "5")
                                                               && lstBranch.Contains(a.branch_header))
                                                  .Select(a => a.branch_no)
                                                  .Join(sisRepository.t_bd_branch_info, a => a, b => b.branch_no.Substring(0, 4), (a, b) => b.branch_no);

                        // When the second step finds nothing, lstBranch keeps the direct-store set
                        // from the first step, so those branches are still removed below.
                        if (lstret.Any())
                        {
                            lstBranch = lstret.ToList();
                        }

                        if (notChild)
                        {
                            // FindAll builds a new list that keeps only grant entries not in
                            // lstBranch; with notChild false the grant list comes back whole.
                            grantBraList = grantBraList.FindAll(s => !lstBranch.Contains(s));
                        }
                    }

                    result = grantBraList;
                }
                else
                {
                    result.Add(currentBranchNo);
                }
            }

            return result;
        }

        /// <summary>
        /// 创建单据列表的排序
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <param name="asc">返回是否排序</param>
        /// <returns>返回查询条件</returns>
        protected override Expression<Func<CROrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // A null expression comes back when sort is missing, empty or not one of the three
            // known fields, and GetOrders receives it as is.
            Expression<Func<CROrderDTO, object>> lstOrderbyExp = null;            //排序表达式
            string field = data["sort"] == null ? "" : data["sort"].ToObject<string>();     //排序字段
            string orderFlag = data["order"] == null ? "" : data["order"].ToObject<string>();   //排序方式
            // The comparison is exact and case-sensitive: only "asc" gives ascending, and "ASC",
            // "desc" or no order value all give false.
            asc = orderFlag == "asc";
            //创建排序条件
            if (!string.IsNullOrEmpty(field))
            {
                switch (field)
                {
                    //单据编号
                    case "sheet_no":
                        lstOrderbyExp = e => e.sheet_no;
                        break;
                    //仓位名称
                    case "branch_name":
                        lstOrderbyExp = e => e.branch_name;
                        break;
                    //制单日期
                    case "oper_date":
                        // The expression must return object, so each field is given as a lambda
                        // typed to object; here the date is wrapped in an anonymous type.
                        lstOrderbyExp = e => new { e.oper_date };
                        break;
                    default:
                        break;
                }
            }

            return lstOrderbyExp;
        }

        /// <summary>
        /// 单据是否重复使用
        /// </summary>
        /// <param name="data">接收JSON数据</param>
        /// <returns>
        /// 单据编号集合
        /// </returns>
        [HttpPost]
        public QueryOneResponseDTO<object> QuerySheetNoList([FromBody] JObject data)
        {
            var result = new QueryOneResponseDTO<object>();
            try
            {
                #region 校验data、rows、page、query
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }

                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }

                if (data["page"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "page");
                    return result;
                }

                #endregion
                // rows and page must be present, but an explicit JSON null still converts to a
                // null int? and is passed on.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Dashes are removed from the search text before the service call, so "AB-12-3" is
                // searched as "AB123".
                query = query.Replace("-", "");
                int total;


                var branchNo = data["branch_no"].ToObject<string>();

                // The total from the out parameter is not copied into the response.
                List<object> lstSheetNo = CRAS.QuerySheetNoList(branchNo, query, page, rows, out total);

                // A null or empty result leaves result.data unset instead of setting an empty
                // list.
                if (lstSheetNo != null && lstSheetNo.Count > 0)
                {
                    result.data = lstSheetNo;
                }

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }

        }

        /// <summary>
        /// CR详细信息（商品数量）
        /// </summary>
        /// <param name="data">传入数据</param>
        /// <returns>明细数</returns>
        [HttpPost]
        public QueryOneResponseDTO<CRDetailDTO> QueryCrDetailCount([FromBody] JObject data)
        {
            var result = new QueryOneResponseDTO<CRDetailDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["sheet_no"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sheet_no");
                    return result;
                }

                var sheetNo = data["sheet_no"].ToObject<string>();
                // Only the count is returned; result.data stays unset.
                int count = CRAS.QueryCrDetailCount(sheetNo);
                result.count = count;
                result.success = true;
                return result;

            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }

        }

        /// <summary>
        /// 单据审核
        /// </summary>
        /// <param name="data">前台传入数据</param>
        /// <returns>审核人信息</returns>
        [HttpPost]
        public override ApproveResponseDTO<CRMasterDTO> ApproveSheet([FromBody] JObject data)
        {
            var result = new ApproveResponseDTO<CRMasterDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["sheetno"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "sheetno");
                    return result;
                }
                string message = "";
                // The key is "sheetno" here, while QueryCrDetailCount reads "sheet_no", so clients
                // must send the spelling each action expects.
                var sheetNo = data["sheetno"].ToString();
                var focusHelper = new FocusHelper();
                // Master and details are loaded by sheet number before approval; details are
                // fetched through a one-item list because GetDetails takes a list of sheet
                // numbers.
                CRMasterDTO master = this._sheetAS.GetMaster(sheetNo);
                var sheetNos = new List<string>();
                sheetNos.Add(sheetNo);
                List<CRDetailDTO> details = this._sheetAS.GetDetails(sheetNos);

                #region 审核
                // The service reports its outcome in three ways: the returned master, the message
                // passed by ref and the focusHelper it may fill.
                CRMasterDTO resultMaster = this._sheetAS.ApproveSheet(master, details, this.CurrentOperId, this.CurrentOperName, this.CurrentBranchNo, this.CurrentBranchName, ref message, focusHelper);
                #endregion

                #region 返回结果
                // A null master means approval failed; focus is sent back only when the service
                // set both a key and a non-empty field.
                if (resultMaster == null)
                {
                    if (focusHelper.key != null && !string.IsNullOrEmpty(focusHelper.field))
                    {
                        result.focus = focusHelper;
                    }
                    result.success = false;
                    result.message = message;
                    return result;
                }
                // On success the message set by the service is still passed back.
                result.master = resultMaster;
                result.message = message;
                return result;
                #endregion
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 导出PosPDF
        /// </summary>
        /// <param name="gridFlag">主表/明细表标识</param>
        /// <param name="sheetNo">当为主表标识时，sheetNo表示些点时的主表sheet_no，其他情况表示单据号码</param>
        /// <returns>
        /// PDF回贴
        /// </returns>
        [System.Web.Http.HttpGet]
        public IHttpActionResult ExportPosPdf(string gridFlag, string sheetNo)
        {
            string strPdfPath;
            try
            {
                //Pdf文件路径
                string pdfFilePath = string.Empty;

                // The converter loads this preview page over HTTP from the host and application
                // path of the current request, with gridFlag and sheetNo URL-encoded and a fixed
                // caller value added.
                var strPdfUrl = "http://" + System.Web.HttpContext.Current.Request.Url.Authority
                    + System.Web.HttpContext.Current.Request.ApplicationPath
                    + "/Print/PosPreview.html?"
                    + "gridFlag=" + HttpUtility.UrlEncode(gridFlag)
                    + "&sheetNo=" + HttpUtility.UrlEncode(sheetNo)
                    + "&caller=ydgj_caller";
                string pdfExe = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "Tools\\wkhtmltopdf\\wkhtmltopdf.exe";

                // ResetFileName is a virtual hook that returns its input by default; quotes are
                // then removed and Path.GetFileName keeps only the last path part, so "x\AB1"
                // becomes "AB1".
                var sheetNoValid = sheetNo;
                sheetNoValid = this.ResetFileName(sheetNo);
                if (sheetNoValid != null)
                {
                    sheetNoValid = Path.GetFileName(sheetNoValid.Replace("\"", string.Empty));
                }

                // A null sheet number leaves the name empty and gives a file named ".pdf" under
                // ExportFiles.
                pdfFilePath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + "ExportFiles\\" + sheetNoValid + ".pdf";

                // The arguments are the page URL and the quoted output path; WaitForExit blocks
                // until the converter ends, so the file is written before it is opened below.
                System.Diagnostics.Process process = System.Diagnostics.Process.Start(pdfExe, strPdfUrl + " " + "\"" + pdfFilePath + "\"");
                process.WaitForExit();
                strPdfPath = pdfFilePath;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The stream is handed to StreamContent and so is disposed with the response rather
            // than here.
            var fs = new FileStream(strPdfPath, FileMode.Open);
            var fLength = fs.Length;

            var browser = string.Empty;
            if (HttpContext.Current.Request.UserAgent != null)
            {
                browser = HttpContext.Current.Request.UserAgent.ToUpper();
            }

            // 以字符流的形式下载文件
            var result = new HttpResponseMessage(HttpStatusCode.OK);

            result.Content = new StreamContent(fs);

            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            // Firefox gets the raw file name and every other browser gets a URL-encoded one, so a
            // name with non-ASCII characters still arrives readable in each.
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = browser.Contains("FIREFOX")
                    ? Path.GetFileName(strPdfPath)
                    : HttpUtility.UrlEncode(Path.GetFileName(strPdfPath)),
                };
            return this.ResponseMessage(result);
        }

        /// <summary>
        /// 重置文件名
        /// </summary>
        /// <param name="sheetNo">前台传入的文件名</param>
        /// <returns>后台能处理的文件名</returns>
        public virtual string ResetFileName(string sheetNo)
        {
            // Subclasses can override this to map the sheet number to another file name; the
            // default keeps it unchanged.
            return sheetNo;
        }

        /// <summary>
        /// POS小票打印
        /// </summary>
        /// <param name="data">传入JSON数据</param>
        /// <returns>PosPrintDTO</returns>
        [HttpPost]
        public QueryOneResponseDTO<PosPrintDTO> PosPrint([FromBody] JObject data)
        {
            // Unlike the other actions, this one has no try/catch, so an exception from the
            // service is not turned into a response message.
            var result = new QueryOneResponseDTO<PosPrintDTO>();

            #region 校验data、sheetNo、menuId
            if (data == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "data");
                return result;
            }

            if (data["sheetNo"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "sheetNo");
                return result;
            }

            if (data["menuId"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "menuId");
                return result;
            }
            #endregion

            // The ini file in the application root is resolved to a physical path and passed to
            // the service with the current branch, operator and branch trade type.
            var fileName = System.Web.HttpContext.Current.Server.MapPath("~/eShopFS5POS.ini");
            var sheetNo = data["sheetNo"] == null ? "" : data["sheetNo"].ToObject<string>();
            var menuId = data["menuId"] == null ? "" : data["menuId"].ToObject<string>();
            var message = "";

            var pos = CRAS.PosPrint(fileName, this.CurrentBranchNo, menuId, sheetNo, this.CurrentOperId, this.CurrentBranchTradeType, ref message);

            // A non-empty message from the service marks failure even when a result object came
            // back, and in that case data is left unset.
            if (!string.IsNullOrEmpty(message))
            {
                result.success = false;
                result.message = message;
            }
            else
            {
                result.data = pos;
            }
            return result;
        }
        #endregion
    }
}
