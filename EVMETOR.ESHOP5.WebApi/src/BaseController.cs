/*
 * Serves a Web API base controller that records the logged-in operator, branch and stock context,
 * then exposes POST endpoints for system settings and for print templates, grid columns and
 * papers. The constructor copies values once from GlobalContext.Gvar and looks up branch details
 * through a BranchService. LoadSystemSetting builds one JSON object from BaseAS format options,
 * this context, access checks, per-menu permission grants and system variables, then caches it per
 * operator and menu. The print endpoints layer stored user data from BaseAS over built-in defaults
 * from PrintDefaultTemplates. Most JObject endpoints report a missing input or a failed save as
 * success false with a message rather than throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Yun;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// Derived controllers inherit the context properties and every virtual endpoint below; the
    /// properties have private setters, so only this constructor assigns them.
    /// </summary>
    [EvmetorAuthorize]
    public class BaseController : ApiController
    {
        /// <summary>
        /// BaseAS supplies the number and date format strings, the operation rights and all print
        /// template, column and paper storage used by the endpoints.
        /// </summary>
        protected BaseAppService BaseAS { get; private set; }

        /// <summary>
        /// BranchService is created inside the constructor rather than passed in, and it is used
        /// only to fill the branch address, manager and phone.
        /// </summary>
        protected IBranchService BranchService { get; private set; }

        /// <summary>
        /// CurrentOperId is part of the system setting cache key and is passed as the operator to
        /// every save call; when it is null the key is just "SystemSetting_" plus any menu suffix.
        /// </summary>
        protected string CurrentOperId { get; private set; }

        protected string CurrentOperName { get; private set; }

        /// <summary>
        /// CurrentBranchNo comes from LoginBranchNo and decides whether the constructor queries
        /// branch details at all.
        /// </summary>
        protected string CurrentBranchNo { get; private set; }

        /// <summary>
        /// CurrentBranchTradeType is passed to GetOperationRight, so the same menu can grant
        /// different rights under a different trade type.
        /// </summary>
        protected string CurrentBranchTradeType { get; private set; }

        protected string CurrentBranchName { get; private set; }

        /// <summary>
        /// CurrentBranchAddress, CurrentBranchMan and CurrentBranchTel are the only values taken
        /// from the branch record instead of the global context.
        /// </summary>
        protected string CurrentBranchAddress { get; private set; }

        protected string CurrentBranchMan { get; private set; }

        protected string CurrentBranchTel { get; private set; }

        protected string CurrentStockNo { get; private set; }

        protected string CurrentStockName { get; private set; }

        /// <summary>
        /// IsAreaLogin is copied from gvar.IsAreaOper, and CurrentAreaNo from gvar.CBranchAearNo.
        /// </summary>
        protected bool IsAreaLogin { get; private set; }

        protected string CurrentAreaNo { get; private set; }

        protected bool LocalMac { get; private set; }

        /// <summary>
        /// IsDemo is sent to the client and also turns the isMarking flag on, even when the access
        /// check fails.
        /// </summary>
        protected bool IsDemo { get; private set; }

        protected bool IsNoneDog { get; private set; }

        /// <summary>
        /// CurrentBranchSupVisible is copied from gvar.IsSupVisible and returned to the client
        /// under the key IsSupVisible.
        /// </summary>
        protected bool CurrentBranchSupVisible { get; private set; }


        protected  Boolean Sale_flag { get; private set; }

        protected string Sale_id { get; private set; }

        /// <summary>
        /// 是否vip会员营业员
        /// </summary>
        protected string IsVipOnly { get; private set; }

        /// <summary>
        /// The base service is stored first, then the global context is copied, and the branch
        /// lookup runs last because it needs the branch number copied from that context.
        /// </summary>
        public BaseController(BaseAppService baseAS)
        {
            // Every operator and branch field below stays null or false when GlobalContext.Gvar is
            // absent.
            this.BaseAS = baseAS;

            // The context is read once into a local, so every property below comes from the same
            // GlobalVar object.
            GlobalVar gvar = GlobalContext.Gvar;
            if (gvar != null)
            {
                this.CurrentOperId = gvar.OperId;
                this.CurrentOperName = gvar.OperName;
                this.CurrentBranchNo = gvar.LoginBranchNo;
                this.CurrentBranchName = gvar.LoginBranchName;
                this.CurrentStockNo = gvar.StockNo;
                this.CurrentStockName = gvar.StockName;
                this.CurrentBranchTradeType = gvar.TradeType;
                this.IsAreaLogin = gvar.IsAreaOper;
                this.CurrentAreaNo = gvar.CBranchAearNo;
                this.IsDemo = gvar.IsDemo;
                this.IsNoneDog = gvar.IsNoneDog;
                this.Sale_id = gvar.Sale_id;
                this.Sale_flag = gvar.Sale_flag;
                this.IsVipOnly = gvar.IsVipOnly;
                this.CurrentBranchSupVisible = gvar.IsSupVisible;
            }


            // BranchService is created before the early return, so derived controllers always get
            // a non-null service, even when no branch is logged in.
            this.BranchService = new BranchService();
            // The branch details lookup is skipped when there is no branch number, which leaves
            // address, manager and phone null.
            if (string.IsNullOrWhiteSpace(this.CurrentBranchNo))
            {
                return;
            }

            // A missing branch record returns null here and leaves the three detail properties
            // null, with no error raised.
            var branchInfo = this.BranchService.GetBranchInfo(this.CurrentBranchNo);
            if (branchInfo != null)
            {
                this.CurrentBranchAddress = branchInfo.address;
                this.CurrentBranchMan = branchInfo.branch_man;
                this.CurrentBranchTel = branchInfo.branch_tel;
            }
        }

        /// <summary>
        /// LoadSystemSetting returns client settings: format strings, operator, branch and stock
        /// identity, demo and licence flags, the isMarking flag, the permission grants when a
        /// menuId is sent, and two system variables. Everything after the cache check is built only
        /// on a cache miss.
        /// </summary>
        [HttpPost]
        public virtual JObject LoadSystemSetting([FromBody] JObject data)
        {
            // The cache key is per operator and, when a menuId is sent, per menu as well, so the
            // permission flags added below are never served to another operator or another menu.
            string cacheKey = "SystemSetting_" + CurrentOperId;
            // For example, operator "001" with menuId "M10" gives the key "SystemSetting_001_M10",
            // and a body without menuId gives "SystemSetting_001".
            if (data != null && data["menuId"] != null)
            {
                cacheKey += "_" + data["menuId"].ToString();
            }

            // A cached entry is returned as the same JObject instance that was first built, so
            // callers must not modify the returned object.
            object setting = HttpRuntime.Cache.Get(cacheKey);
            if (setting != null)
            {
                return setting as JObject;
            }

            // 设置格式化选项
            JObject rs = new JObject();
            // The five format values are the strings the client uses to display quantities,
            // prices, amounts, dates and rates.
            rs.Add(new JProperty("qtyFormat", BaseAS.QtyFormat));
            rs.Add(new JProperty("priceFormat", BaseAS.PriceFormat));
            rs.Add(new JProperty("amountFormat", BaseAS.AmountFormat));
            rs.Add(new JProperty("dateFormat", BaseAS.DateFormat));
            rs.Add(new JProperty("rateFormat", BaseAS.RateFormat));
            rs.Add(new JProperty("currentOperId", CurrentOperId));
            rs.Add(new JProperty("currentOperName", CurrentOperName));
            rs.Add(new JProperty("currentBranchNo", CurrentBranchNo));
            rs.Add(new JProperty("currentBranchName", CurrentBranchName));
            rs.Add(new JProperty("currentStockNo", CurrentStockNo));
            rs.Add(new JProperty("currentStockName", CurrentStockName));
            rs.Add(new JProperty("customerName", BaseAS.CustomerName));
            rs.Add(new JProperty("customerAddress", BaseAS.CustomerAddress));
            rs.Add(new JProperty("printDemoUse", BaseAS.PrintDemoUse));
            rs.Add(new JProperty("isDemo", IsDemo));
            rs.Add(new JProperty("isNoneDog", IsNoneDog));
            rs.Add(new JProperty("tradeVersions", BaseAS.TradeVersions));
            rs.Add(new JProperty("isReportShowImg", BaseAS.IsReportShowImg));
            rs.Add(new JProperty("stockQueryBigClassGroup", BaseAS.StockQueryBigClassGroup));
            // This reads GlobalContext.Gvar directly instead of a property copied in the
            // constructor, so it falls back to an empty string when no global context exists.
            rs.Add(new JProperty("LockKey", GlobalContext.Gvar == null ? "" : GlobalContext.Gvar.LockKey));
            rs.Add(new JProperty("IsSupVisible", CurrentBranchSupVisible));
            rs.Add(new JProperty("isCheckPeekSheeting", BaseAS.IsCheckPeekSheeting));
            // 是否显示零售价
            AccessAuthorization accessAuthorization = new AccessAuthorization();
            // The access check alone does not decide isMarking; the demo flag is taken into
            // account in the test below.
            bool accessible = accessAuthorization.IsAccessible();
            // The retail price is shown when access is granted or the system runs in demo mode; it
            // is hidden only when both checks fail.
            if (!accessible && !IsDemo)
            {
                rs.Add(new JProperty("isMarking", false));
            }
            else
            {
                rs.Add(new JProperty("isMarking", true));
            }


            // 操作权限
            if (data != null && data["menuId"] != null)
            {
                string menuId = data["menuId"].ToObject<string>();
                // Each grant on the returned right object is copied to its own key, and
                // printSetGrant keeps its original name, unlike the shorter keys edit, setting,
                // print, export and approve.
                var right = BaseAS.GetOperationRight(menuId, CurrentOperId, CurrentBranchTradeType);
                rs.Add(new JProperty("edit", right.editGrant));
                rs.Add(new JProperty("setting", right.settingGrant));
                rs.Add(new JProperty("print", right.printGrant));
                rs.Add(new JProperty("export", right.exportGrant));
                rs.Add(new JProperty("approve", right.approveGrant));
                rs.Add(new JProperty("printSetGrant", right.printSetGrant));
            }

            // The two system variables are read on each cache miss and added as returned, without
            // conversion.
            ISysSettingService sysSettingService = new SysSettingService();
            var stock_quey_many_sel = sysSettingService.ShowSysVarId("stock_quey_many_sel");
            rs.Add(new JProperty("stock_quey_many_sel", stock_quey_many_sel));
            var stock_quey_color_filter= sysSettingService.ShowSysVarId("stock_quey_color_filter");
            rs.Add(new JProperty("stock_quey_color_filter", stock_quey_color_filter));


            // 子类可以重写此方法，以满足自己的需求
            BuildSystemSetting(rs);
                
            // 作为缓存存储
            HttpRuntime.Cache.Add(cacheKey, rs, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 15, 0), System.Web.Caching.CacheItemPriority.Normal, null);
            // The entry above uses a 15-minute sliding expiration with no absolute expiration, so
            // it stays while it is requested at least every 15 minutes. Cache.Add does not replace
            // an entry that another request stored first, and this call still returns its own rs.
            return rs;
        }

        /// <summary>
        /// The base version adds nothing. An override receives the fully built object, so it can
        /// read, replace or add keys before caching.
        /// </summary>
        protected virtual void BuildSystemSetting(JObject setting)
        { }

        /// <summary>
        /// LoadPrintTemplates returns the built-in template for the page first, followed by the
        /// user templates. A missing body or page_id gives an empty array.
        /// </summary>
        [HttpPost]
        public virtual JArray LoadPrintTemplates([FromBody]JObject data)
        {
            List<PrintTemplateDTO> rs = new List<PrintTemplateDTO>();
            
            // 加载默认的打印模板
            if (data != null && data["page_id"] != null)
            {
                string pageId = data["page_id"].ToObject<string>();

                PrintTemplateDTO defaultTemp = PrintDefaultTemplates.DefaultTemplates[pageId];
                // The built-in template is marked as default first and loses the mark only if some
                // user template is flagged as default, so exactly one source of "default" is
                // presented whenever a user default exists.
                defaultTemp.isDefault = true;
                rs.Add(defaultTemp);

                // 加载自定义打印模板
                List<PrintTemplateDTO> userTemps = this.BaseAS.LoadPrintTemplates(pageId);
                // A null or empty user list leaves only the built-in template, which then stays
                // marked as default.
                if (userTemps != null && userTemps.Any())
                {
                    rs.AddRange(userTemps);
                    // For example, with user templates 1 and 2 where template 2 is flagged as
                    // default, the result is built-in (not default), 1, then 2 (default).
                    if (userTemps.Any(m => m.isDefault))
                    {
                        defaultTemp.isDefault = false;
                    }
                }
            }

            // 返回
            JArray rsArray = JArray.FromObject(rs);
            return rsArray;
        }

        /// <summary>
        /// LoadPrintTemplate checks data, page_id and temp_no in that order and reports only the
        /// first one that is missing.
        /// </summary>
        [HttpPost]
        public virtual JObject LoadPrintTemplate([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证模板编号是否为空
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["page_id"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return rsObj;
            }
            if (data["temp_no"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "temp_no")));
                return rsObj;
            }

            // 读取列头
            string pageId = data["page_id"].ToObject<string>();
            // temp_no is read as a decimal, so values such as 3 and 3.0 select the same stored
            // template.
            decimal temp_no = data["temp_no"].ToObject<decimal>();
            PrintTemplateDTO template = null;
            // A negative temp_no selects the built-in template for the page instead of a stored
            // one; the report endpoints below use -1 the same way.
            if (temp_no < 0)
            {
                template = PrintDefaultTemplates.DefaultTemplates[pageId];
            }
            else
            {
                // A stored template that does not exist comes back as null and is reported below
                // with its number in the message.
                template = this.BaseAS.LoadPrintTemplate(temp_no);
            }

            if (template != null)
            {
                rsObj.Add(new JProperty("template", JObject.FromObject(template)));
                rsObj.Add(new JProperty("success", true));
            }
            else
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format("系统不存在模板编号【{0}】,模板数据可能已经被删除！", temp_no)));
            }

            return rsObj;
        }

        /// <summary>
        /// LoadPrintGridColumns builds the column list in layers: built-in columns for the page,
        /// additional item properties, the template's saved columns, the older per-menu settings,
        /// an optional sort, and finally size group syncing. Any exception in these steps becomes
        /// success false with the exception message.
        /// </summary>
        [HttpPost]
        public virtual JObject LoadPrintGridColumns([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证模板编号是否为空
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["page_id"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return rsObj;
            }
            if (data["temp_no"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "temp_no")));
                return rsObj;
            }

            try
            {
                string pageId = data["page_id"].ToObject<string>();
                decimal temp_no = data["temp_no"].ToObject<decimal>();

                // 读取列头
                List<PrintGridColumnDTO> columns = PrintDefaultTemplates.DefaultColumns[pageId];
                // User columns are stored under both the template number and the page id.
                List<PrintGridColumnDTO> userCols = this.BaseAS.LoadPrintGridColumns(temp_no, pageId);

                // Additional item properties are applied to the base columns before user
                // overrides, so a user's saved title, width or visibility wins over them.
                this.BaseAS.DealItemAdditionalProps(pageId, temp_no, columns);

                // User columns are matched to built-in columns by field name. A saved column whose
                // field is not among the defaults is ignored, so users cannot add columns that the
                // page does not define.
                foreach (var c in userCols)
                {
                    // Only the first column with a matching field is updated, and only the five
                    // copied members change; every other member keeps its built-in value.
                    PrintGridColumnDTO dest = columns.FirstOrDefault(e => e.field == c.field);
                    if (dest != null)
                    {
                        dest.temp_no = c.temp_no;
                        dest.hidden = c.hidden;
                        dest.title = c.title;
                        dest.width = c.width;
                        dest.orderIndex = c.orderIndex;
                    }
                }

                // A missing menuId and an empty one both skip the older per-menu settings.
                string menuId = data["menuId"] == null ? "" : data["menuId"].ToObject<string>();
                if (!string.IsNullOrEmpty(menuId))
                {
                    // Settings stored per menu and operator are applied after the template
                    // columns, so they override the template's title, width, visibility and order.
                    List<PrintGridColumnDTO> oldSettingColumns = this.BaseAS.LoadOldSettingCols(menuId, CurrentOperId, 1);
                    foreach (var col in oldSettingColumns)
                    {
                        PrintGridColumnDTO dest = columns.FirstOrDefault(e => e.field == col.field);
                        if (dest != null)
                        {
                            dest.title = col.title;
                            dest.hidden = col.hidden;
                            dest.width = col.width;

                            // These older settings count order from 1, while the columns here
                            // count from 0. For example, a stored 3 becomes 2, and 0 or null are
                            // kept as they are.
                            dest.orderIndex = col.orderIndex > 0 && col.orderIndex != null ? col.orderIndex - 1 : col.orderIndex;
                        }
                    }

                    // Sorting happens only when menu settings were applied; otherwise the columns
                    // keep the order of the built-in list.
                    columns = columns.OrderBy(e => e.orderIndex).ToList();
                }

                // Both columns must exist for syncing; a page with only one of them is returned
                // unchanged.
                var isSize = columns.FirstOrDefault(x => x.field == "size_name");
                var isGroup = columns.FirstOrDefault(x => x.field == "size_group");
                // The size group column always follows the size name column: it takes the same
                // visibility and the same order index. For example, if size_name is hidden at
                // index 5, size_group becomes hidden at index 5.
                if (isSize != null && isGroup != null)
                {
                    if (isSize.hidden)
                    {
                        if (columns.Where(t => t.field == "size_group").FirstOrDefault() != null)
                        {
                            columns.Where(t => t.field == "size_group").FirstOrDefault().hidden = true;
                            isGroup.orderIndex = isSize.orderIndex;
                        }
                    }
                    else if (columns.Where(t => t.field == "size_group").FirstOrDefault() != null)
                    {
                        columns.Where(t => t.field == "size_group").FirstOrDefault().hidden = false;
                        isGroup.orderIndex = isSize.orderIndex;
                    }
                }

                // The columns are serialized in their current list order together with their
                // orderIndex values, so the client receives both.
                rsObj.Add(new JProperty("success", true));
                rsObj.Add(new JProperty("columns", JArray.FromObject(columns)));
            }
            catch (Exception ex)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", ex.Message));
            }

            return rsObj;
        }

        /// <summary>
        /// LoadDefaultPrintGridColumns returns only the built-in columns for the page, with no
        /// additional properties and no user or menu overrides, so temp_no is not required.
        /// </summary>
        [HttpPost]
        public virtual JObject LoadDefaultPrintGridColumns([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证模板编号是否为空
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["page_id"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return rsObj;
            }

            try
            {
                string pageId = data["page_id"].ToObject<string>();

                // 读取列头
                List<PrintGridColumnDTO> columns = PrintDefaultTemplates.DefaultColumns[pageId];
                rsObj.Add(new JProperty("success", true));
                rsObj.Add(new JProperty("columns", JArray.FromObject(columns)));
            }
            catch (Exception ex)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", ex.Message));
            }

            return rsObj;
        }

        /// <summary>
        /// SavePrintTemplate requires template and detailColumns. page_id is needed only to select
        /// the YunReport mapping, and sheet_type only when that mapping applies.
        /// </summary>
        [HttpPost]
        public virtual JObject SavePrintTemplate([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["template"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "template")));
                return rsObj;
            }
            if (data["detailColumns"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "detailColumns")));
                return rsObj;
            }

            // Both objects are deserialized from the body as sent, and no fields are checked here
            // before the save.
            PrintTemplateDTO template = data["template"].ToObject<PrintTemplateDTO>();
            List<PrintGridColumnDTO> detailColumns = data["detailColumns"].ToObject<List<PrintGridColumnDTO>>();

            string errorMsg = "";
            // For YunReport pages the template is stored under the local file name of the report
            // template for the given sheet type. sheet_type must be present in that case, because
            // ToString is called on it directly.
            if (data["page_id"] != null && data["page_id"].ToString() == "YunReport")
            {
                YunReportFile yrf = YunReportUtils.GetReportFileInfo(data["sheet_type"].ToString(), YunReportFileType.PrintJson);
                template.page_id = yrf.LocalFileBaseName;
            }

            // The save returns null on failure and writes the reason into errorMsg, and that
            // reason is passed back to the client unchanged.
            PrintTemplateDTO savedTemplate = this.BaseAS.SavePrintTemplate(template, detailColumns, CurrentOperId, ref errorMsg);
            if (savedTemplate == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", errorMsg));
                return rsObj;
            }

            rsObj.Add(new JProperty("success", true));
            rsObj.Add(new JProperty("template", JObject.FromObject(savedTemplate)));
            return rsObj;
        }

        /// <summary>
        /// SavePrintTemplateColumns checks temp_no, page_id and detailColumns in that order, and
        /// returns as soon as one is missing.
        /// </summary>
        [HttpPost]
        public virtual JObject SavePrintTemplateColumns([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["temp_no"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "temp_no")));
                return rsObj;
            }
            if (data["page_id"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return rsObj;
            }
            if (data["detailColumns"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "detailColumns")));
                return rsObj;
            }

            List<PrintGridColumnDTO> detailColumns = data["detailColumns"].ToObject<List<PrintGridColumnDTO>>();
            string pageId = data["page_id"].ToObject<string>();
            decimal temp_no = data["temp_no"].ToObject<decimal>();

            string errorMsg = "";
            // This uses the same YunReport mapping as SavePrintTemplate, so columns are keyed by
            // the same page id as their template.
            if (pageId == "YunReport")
            {
                YunReportFile yrf = YunReportUtils.GetReportFileInfo(data["sheet_type"].ToString(), YunReportFileType.PrintJson);
                pageId = yrf.LocalFileBaseName;
            }

            // A false result carries its reason in errorMsg, which is passed back to the client
            // unchanged.
            bool success = this.BaseAS.SavePrintTemplateColumns(pageId, temp_no, detailColumns, CurrentOperId, ref errorMsg);
            if (!success)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", errorMsg));
                return rsObj;
            }

            rsObj.Add(new JProperty("success", true));
            return rsObj;
        }

        /// <summary>
        /// DeletePrintTemplateColumns needs only temp_no and page_id, plus sheet_type for YunReport
        /// pages, and removes the stored columns for that pair.
        /// </summary>
        [HttpPost]
        public virtual JObject DeletePrintTemplateColumns([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["temp_no"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "temp_no")));
                return rsObj;
            }
            if (data["page_id"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return rsObj;
            }

            string pageId = data["page_id"].ToObject<string>();
            decimal temp_no = data["temp_no"].ToObject<decimal>();

            string errorMsg = "";
            // Deleting uses the same mapped page id as saving; without the mapping, YunReport
            // columns saved above could not be matched.
            if (pageId == "YunReport")
            {
                YunReportFile yrf = YunReportUtils.GetReportFileInfo(data["sheet_type"].ToString(), YunReportFileType.PrintJson);
                pageId = yrf.LocalFileBaseName;
            }

            bool success = this.BaseAS.DeletePrintTemplateColumns(pageId, temp_no, ref errorMsg);
            if (!success)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", errorMsg));
                return rsObj;
            }

            rsObj.Add(new JProperty("success", true));
            return rsObj;
        }

        /// <summary>
        /// SetTemplateDefault makes one stored template the default for a page and operator. The
        /// current operator is passed along, so the choice is recorded under that operator.
        /// </summary>
        [HttpPost]
        public virtual JObject SetTemplateDefault([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["page_id"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return rsObj;
            }
            if (data["temp_no"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "temp_no")));
                return rsObj;
            }

            string pageId = data["page_id"].ToObject<string>();
            decimal temp_no = data["temp_no"].ToObject<decimal>();

            string errorMsg = "";
            // The page id is passed here exactly as received, without the YunReport mapping that
            // the column endpoints apply.
            if (!this.BaseAS.SetTemplateDefault(pageId, temp_no, CurrentOperId, ref errorMsg))
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", errorMsg));
                return rsObj;
            }

            rsObj.Add(new JProperty("success", true));
            return rsObj;
        }


        /// <summary>
        /// DeletePrintTemplate takes the whole template object from the body rather than a number,
        /// and passes it to BaseAS unchanged, with no page id mapping.
        /// </summary>
        [HttpPost]
        public virtual JObject DeletePrintTemplate([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["template"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "template")));
                return rsObj;
            }

            PrintTemplateDTO template = data["template"].ToObject<PrintTemplateDTO>();

            string errorMsg = "";
            if (!this.BaseAS.DeletePrintTemplate(template, ref errorMsg))
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", errorMsg));
                return rsObj;
            }

            rsObj.Add(new JProperty("success", true));
            return rsObj;
        }

        /// <summary>
        /// LoadPrintPapers ignores the request body. Built-in papers are always included, even when
        /// no user papers exist.
        /// </summary>
        [HttpPost]
        public virtual JArray LoadPrintPapers([FromBody]JObject data)
        {
            List<PrintPaperDTO> rs = new List<PrintPaperDTO>();
            // Built-in papers always come first, and user papers are appended after them.
            rs.AddRange(PrintDefaultTemplates.PrintPapers);

            List<PrintPaperDTO> userPrintPapers = this.BaseAS.LoadPrintPapers();
            if (userPrintPapers != null && userPrintPapers.Any())
            {
                rs.AddRange(userPrintPapers);
            }

            JArray rsArray = JArray.FromObject(rs);
            return rsArray;
        }

        /// <summary>
        /// SavePrintPaper saves the paper object from the body under the current operator and
        /// reports BaseAS's error text on failure.
        /// </summary>
        [HttpPost]
        public virtual JObject SavePrintPaper([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["paper"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "paper")));
                return rsObj;
            }

            PrintPaperDTO printPaper = data["paper"].ToObject<PrintPaperDTO>();

            string errorMsg = "";
            if (!this.BaseAS.SavePrintPaper(printPaper, CurrentOperId, ref errorMsg))
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", errorMsg));
                return rsObj;
            }

            rsObj.Add(new JProperty("success", true));
            return rsObj;
        }

        /// <summary>
        /// DeletePrintPaper identifies the paper by its id read as a string. Only user papers are
        /// stored through BaseAS; built-in papers come from PrintDefaultTemplates.
        /// </summary>
        [HttpPost]
        public virtual JObject DeletePrintPaper([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["id"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "id")));
                return rsObj;
            }

            string paperId = data["id"].ToObject<string>();

            string errorMsg = "";
            if (!this.BaseAS.DeletePrintPaper(paperId, ref errorMsg))
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", errorMsg));
                return rsObj;
            }

            rsObj.Add(new JProperty("success", true));
            return rsObj;
        }

        /// <summary>
        /// LoadReportCommonTemplate returns the shared report template with the page's default
        /// report columns, merged with additional properties, page-level user overrides and
        /// customer-specific changes.
        /// </summary>
        [HttpPost]
        public virtual JObject LoadReportCommonTemplate([FromBody]JObject data)
        {
            JObject rsObj = new JObject();

            // 验证
            if (data == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return rsObj;
            }
            if (data["page_id"] == null)
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format(Message.ArgNull, "page_id")));
                return rsObj;
            }

            string pageId = data["page_id"].ToObject<string>();

            // Every page id containing ItemOutDis shares one set of default report columns.
            if (pageId.Contains("ItemOutDis"))
            {
                pageId = "ItemOutDis";
            }

            // All report pages use the SheetQuery built-in template, and only their columns
            // differ.
            PrintTemplateDTO printTemp = PrintDefaultTemplates.DefaultTemplates["SheetQuery"];

            // This check runs before DefaultReportColumns is indexed, so an unknown page returns a
            // message instead of throwing.
            if (!PrintDefaultTemplates.DefaultExists(pageId))
            {
                rsObj.Add(new JProperty("success", false));
                rsObj.Add(new JProperty("message", string.Format("没有设置默认打印列信息！")));
                return rsObj;
            }

            // The defaults are sorted by orderIndex before overrides are applied, and the list is
            // not sorted again afterwards, so the user's order indexes are returned but the list
            // itself stays in default order.
            List<PrintGridColumnDTO> orgCols = PrintDefaultTemplates.DefaultReportColumns[pageId].OrderBy(p => p.orderIndex).ToList();

            // Additional properties are applied with temp_no -1, the same page-level number used
            // to load the user overrides just below.
            this.BaseAS.DealItemAdditionalProps(pageId, -1, orgCols);

            // Report column settings are stored under temp_no -1, which marks them as page-level
            // rather than belonging to a saved template.
            List<PrintGridColumnDTO> userCols = this.BaseAS.LoadPrintGridColumns(-1, pageId);

            foreach (var c in userCols)
            {
                // Unlike LoadPrintGridColumns, temp_no is not copied here, so the returned columns
                // keep their built-in template number.
                PrintGridColumnDTO dest = orgCols.FirstOrDefault(e => e.field == c.field);
                if (dest != null)
                {
                    dest.hidden = c.hidden;
                    dest.title = c.title;
                    dest.width = c.width;
                    dest.orderIndex = c.orderIndex;
                }
            }

            // Customer-specific adjustments run last, so they see and can change the user's
            // overrides.
            SpecialCustomerExtendHelper.DealPrintColumns2SpecialCustomer(orgCols, pageId);

            // The response puts the template first, then the columns, and sets success last, only
            // after all layers have been applied.
            rsObj.Add(new JProperty("template", JObject.FromObject(printTemp)));
            rsObj.Add(new JProperty("columns", JArray.FromObject(orgCols)));
            rsObj.Add(new JProperty("success", true));

            return rsObj;
        }

        /// <summary>
        /// CreateQueryParamDic turns the body's top-level properties into a name-to-token
        /// dictionary. For example, {"a":1,"b":"x"} gives two entries, "a" and "b", whose values
        /// are JValue tokens. Nested objects stay as JObject values.
        /// </summary>
        protected virtual Dictionary<string, object> CreateQueryParamDic(JObject data)
        {
            // A null body gives an empty dictionary, never null.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (data == null)
            {
                return dic;
            }

            foreach (var p in data.Properties())
            {
                // The values are the raw JToken objects, not converted CLR values; JObject
                // property names are unique, so Add does not throw for duplicates.
                dic.Add(p.Name, p.Value);
            }

            return dic;
        }
    }
}
