using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 应用服务基类：仓储、系统设置、操作员权限、显示格式与打印模板
    /// </summary>
    public class BaseAppService
    {
        /// <summary>超级管理员</summary>
        protected const string SupperOperId = "1001";

        protected ISysSettingService _sysSetSrv;
        protected IOperGrantService _grantSrv;
        private EvmetorRepository _repository;

        public BaseAppService()
        {
            _sysSetSrv = new SysSettingService();
            _grantSrv = new OperGrantService();
        }

        /// <summary>
        /// 数据库仓储，首次使用时创建，服务的各方法共用一个上下文
        /// </summary>
        protected EvmetorRepository Repository
        {
            get
            {
                // 报表合计常以 using (conn) 释放了上下文的连接：连接串已清空时换一个新的上下文
                if (_repository == null || string.IsNullOrEmpty(_repository.Database.Connection.ConnectionString))
                {
                    _repository = new EvmetorRepository();
                }
                return _repository;
            }
        }

        protected ISysSettingService SysSettingSrv { get { return _sysSetSrv; } }

        protected IOperGrantService GrantSrv { get { return _grantSrv; } }

        #region 显示格式与系统参数

        public string QtyFormat { get { return SysSettingSrv.GetQtyFormat(); } }

        public string PriceFormat { get { return SysSettingSrv.GetPriceFormat(); } }

        public string AmountFormat { get { return SysSettingSrv.GetAmountFormat(); } }

        public string DateFormat { get { return SysSettingSrv.GetDateFormat(); } }

        public string RateFormat { get { return SysSettingSrv.GetRateFormat(); } }

        /// <summary>注册客户名称</summary>
        public string CustomerName
        {
            get
            {
                t_sys_customer customer = Repository.t_sys_customer.FirstOrDefault();
                return customer == null ? string.Empty : customer.name;
            }
        }

        /// <summary>注册客户地址</summary>
        public string CustomerAddress
        {
            get
            {
                t_sys_customer customer = Repository.t_sys_customer.FirstOrDefault();
                return customer == null ? string.Empty : customer.address;
            }
        }

        public string PrintDemoUse { get { return SysSettingSrv.GetSystemValByVarId("print_demo_use", "0"); } }

        /// <summary>行业版本（A 为超市版）</summary>
        public string TradeVersions { get { return SysSettingSrv.GetSystemValByVarId("TradeVersions", string.Empty); } }

        public bool IsReportShowImg { get { return SysSettingSrv.ShowSysVarId("report_show_img"); } }

        public bool StockQueryBigClassGroup { get { return SysSettingSrv.ShowSysVarId("stock_query_bigclass_group"); } }

        public bool IsCheckPeekSheeting { get { return SysSettingSrv.ShowSysVarId("check_peek_sheeting"); } }

        /// <summary>服务端禁止导出</summary>
        public bool DisableExport { get { return SysSettingSrv.ShowSysVarId("diabled_export"); } }

        /// <summary>系统设置 varId 是否开启（值为 1）</summary>
        public bool IsShowSysSetFunc(string varId)
        {
            return SysSettingSrv.ShowSysVarId(varId);
        }

        public string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            return SysSettingSrv.GetSystemValByVarId(varId, defaultVal);
        }

        #endregion

        #region 操作员权限

        public OperationRights GetOperationRight(string menuId, string operId, string tradeType)
        {
            return GrantSrv.GetOperationRight(menuId, operId, tradeType) ?? new OperationRights { menuId = menuId };
        }

        /// <summary>是否启用价格/数据权限</summary>
        protected bool UsePriceDataAuthorization()
        {
            return SysSettingSrv.UsePriceDataAuthorization();
        }

        /// <summary>
        /// 操作员的数据权限：无任何权限返回 false；grantData 为带引号、逗号分隔的权限值，可直接用于 IN(...)
        /// </summary>
        protected bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            return GrantSrv.CheckDataGrant(operId, out type, out grantData);
        }

        protected bool IsProjectRole(string operId)
        {
            return new OperService().CheckIsProjectRole(operId);
        }

        /// <summary>
        /// 授权门店（带引号、逗号分隔）。区域登录取区域内授权门店，notChild 时去掉加盟总部（交易类型 1）及其下属的门店/柜台；否则只有登录门店。
        /// </summary>
        protected virtual string GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo, bool notChild = true)
        {
            if (currentOperId == SupperOperId)
            {
                return string.Empty;
            }
            if (!isAreaLogin)
            {
                return QuoteBranch(currentBranchNo);
            }
            List<string> branches = GrantSrv.GetGrantBranchForSheet(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo).GrantBranchNoList();
            // 加盟总部（trade_type 1）的门店/柜台，及以这些门店为总部的（非 5 类）机构的门店/柜台
            List<string> related = (from a in Repository.t_bd_branch_info
                                    join b in Repository.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                                    where a.trade_type == "1"
                                    select b.branch_no).ToList();
            if (related.Any())
            {
                List<string> counters = (from a in Repository.t_bd_branch_info
                                         where a.trade_type != "5" && related.Contains(a.branch_header)
                                         join b in Repository.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                                         select b.branch_no).ToList();
                if (counters.Any())
                {
                    related = counters;
                }
                if (notChild)
                {
                    branches = branches.FindAll(b => !related.Contains(b));
                }
            }
            return string.Join(",", branches.Select(QuoteBranch));
        }

        /// <summary>
        /// 同上；isNeedHead 时区域登录的授权门店另含总部（0000）
        /// </summary>
        protected string GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo, bool isNeedHead, bool notChild = true)
        {
            string branches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, notChild);
            string head = QuoteBranch(GlobalVar.HeadBranchId);
            if (!isNeedHead || !isAreaLogin || currentOperId == SupperOperId || branches.Split(',').Contains(head))
            {
                return branches;
            }
            return string.IsNullOrEmpty(branches) ? head : head + "," + branches;
        }

        /// <summary>门店编号加引号（其中的引号双写），用于 IN (...)</summary>
        private static string QuoteBranch(string branchNo)
        {
            return string.Format("'{0}'", (branchNo ?? string.Empty).Replace("'", "''"));
        }

        /// <summary>
        /// 操作员可见的门店编号；可见全部门店时为 null(不限门店)
        /// </summary>
        protected virtual List<string> GetGrantBranchList(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            GrantBranch grant = GrantSrv.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (grant.IsAllBranch)
            {
                return null;
            }
            return grant.GrantBranchNoList();
        }

        #region 商品与数据库

        /// <summary>
        /// 全部商品，每个条码一行：库存、成本取仓库 stockNo 的，分店价取其门店（前 4 位）的；
        /// 没有分店价时取商品档案的价格（交易类型 8 的门店 price、base_price、sale_price 为 0）
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetAllQueryableItems(string stockNo, string curOperId)
        {
            return QueryItems(stockNo, false);
        }

        /// <summary>全部商品（带货位）：另取仓库 stockNo 中商品的货位（状态最小的一个）</summary>
        protected virtual IQueryable<InnerItemInfo> GetAllQueryableItemsWithPlaces(string stockNo, string curOperId)
        {
            return QueryItems(stockNo, true);
        }

        private IQueryable<InnerItemInfo> QueryItems(string stockNo, bool withPlaces)
        {
            string shopNo = stockNo != null && stockNo.Length > 4 ? stockNo.Substring(0, 4) : stockNo;
            var rows = from i in Repository.t_bd_item_info
                       join b in Repository.t_bd_item_barcode on i.item_no equals b.item_no
                       join s in Repository.t_im_branch_stock.Where(s => s.branch_no == stockNo) on i.item_no equals s.item_no into stocks
                       from s in stocks.DefaultIfEmpty()
                       join p in Repository.t_pc_branch_price.Where(p => p.branch_no == shopNo) on i.item_no equals p.item_no into prices
                       from p in prices.DefaultIfEmpty()
                       from br in Repository.t_bd_branch_info.Where(br => br.branch_no == shopNo).DefaultIfEmpty()
                       select new { i, barcode = b.item_barcode, s, p, trade_type = br.trade_type, place_no = (string)null, place_name = (string)null };
            if (withPlaces)
            {
                var placed = from t in Repository.t_im_stock_target
                             join pl in Repository.t_bd_item_place on t.place_no equals pl.place_no
                             where t.branch_no == stockNo
                             select t.item_no;
                var places = from item_no in placed.Distinct()
                             let top = (from t in Repository.t_im_stock_target
                                        join pl in Repository.t_bd_item_place on t.place_no equals pl.place_no
                                        where t.branch_no == stockNo && t.item_no == item_no
                                        orderby pl.status
                                        select pl).FirstOrDefault()
                             select new { item_no, top.place_no, top.place_name };
                rows = from r in rows
                       join pl in places on r.i.item_no equals pl.item_no into found
                       from pl in found.DefaultIfEmpty()
                       select new { r.i, r.barcode, r.s, r.p, r.trade_type, place_no = pl.place_no, place_name = pl.place_name };
            }
            return from r in rows
                   select new InnerItemInfo
                   {
                       item_no = r.i.item_no,
                       item_subno = r.i.item_subno,
                       item_name = r.i.item_name,
                       item_size = r.i.item_size,
                       unit_no = r.i.unit_no,
                       item_clsno = r.i.item_clsno,
                       item_brand = r.i.item_brand,
                       item_supcust = r.i.item_supcust,
                       main_supcust = r.i.main_supcust,
                       item_rem = r.i.item_rem,
                       item_picture = r.i.item_picture,
                       combine_sta = r.i.combine_sta,
                       sale_flag = r.p.sale_flag ?? r.i.sale_flag,
                       item_stock = r.i.item_stock,
                       status = r.i.status,
                       try_flag = r.i.try_flag,
                       stock_type = r.i.stock_type,
                       product_area = r.i.product_area,
                       pro_code1 = r.i.pro_code1,
                       pro_code2 = r.i.pro_code2,
                       pro_code3 = r.i.pro_code3,
                       pro_code4 = r.i.pro_code4,
                       pro_code5 = r.i.pro_code5,
                       pro_code6 = r.i.pro_code6,
                       purchase_spec = r.i.purchase_spec,
                       shipment_spec = r.i.shipment_spec,
                       item_sup_flag = r.i.item_sup_flag,
                       purchase_tax = r.i.purchase_tax,
                       sale_tax = r.i.sale_tax,
                       package_ratio = r.i.package_ratio,
                       item_price = r.i.price,
                       price = r.p.price ?? (r.trade_type == "8" ? (decimal?)0 : r.i.price),
                       sale_price = r.p.sale_price ?? (r.trade_type == "8" ? (decimal?)0 : r.i.sale_price),
                       base_price = r.p.base_price ?? (r.trade_type == "8" ? (decimal?)0 : r.i.base_price),
                       scheme_price = r.p.scheme_price ?? r.i.scheme_price,
                       vip_price = r.p.vip_price ?? r.i.vip_price,
                       vip_price2 = r.p.vip_price2 ?? r.i.vip_price2,
                       vip_price3 = r.p.vip_price3 ?? r.i.vip_price3,
                       vip_price4 = r.p.vip_price4 ?? r.i.vip_price4,
                       vip_price5 = r.p.vip_price5 ?? r.i.vip_price5,
                       base_price1 = r.p.base_price1 ?? r.i.base_price1,
                       base_price2 = r.p.base_price2 ?? r.i.base_price2,
                       base_price3 = r.p.base_price3 ?? r.i.base_price3,
                       base_price4 = r.p.base_price4 ?? r.i.base_price4,
                       base_price5 = r.p.base_price5 ?? r.i.base_price5,
                       base_price6 = r.p.base_price6 ?? r.i.base_price6,
                       base_price7 = r.p.base_price7 ?? r.i.base_price7,
                       base_price8 = r.p.base_price8 ?? r.i.base_price8,
                       stock_qty = r.s.stock_qty ?? 0,
                       avg_cost = r.s.avg_cost ?? 0,
                       branch_no = stockNo,
                       item_barcode = r.barcode,
                       place_no = r.place_no,
                       place_name = r.place_name,
                       // 商品档案中未映射的列，置空以便后续查询引用
                       pro_code7 = null, pro_code8 = null, pro_code9 = null, valid_days = null, not_sale_days = null
                   };
        }

        /// <summary>数据库版本（如 11.0.3000.0）</summary>
        protected string GetDBVerion()
        {
            return Repository.Database.SqlQuery<string>("SELECT CONVERT(varchar(32), SERVERPROPERTY('ProductVersion'))").FirstOrDefault();
        }

        /// <summary>存储过程 procName 是否存在</summary>
        protected bool IsPRExist(string procName)
        {
            return Repository.Database.SqlQuery<int>("SELECT COUNT(1) FROM sys.procedures WHERE name = @name", new SqlParameter("@name", procName)).FirstOrDefault() > 0;
        }

        #endregion

        /// <summary>全部门店档案</summary>
        protected List<t_bd_branch_info> GetBranchInfo()
        {
            return Repository.t_bd_branch_info.ToList();
        }

        /// <summary>门店档案，不存在时为 null</summary>
        public t_bd_branch_info GetBranchInfo(string branchNo)
        {
            return Repository.t_bd_branch_info.FirstOrDefault(b => b.branch_no == branchNo);
        }

        /// <summary>
        /// 当前登录门店是否是总部
        /// </summary>
        protected virtual bool IsBranchHeader(string currentBranchNo)
        {
            return Repository.t_bd_branch_info.Any(b => b.branch_no == currentBranchNo && b.trade_type == "1");
        }

        /// <summary>
        /// 门店权限条件（以 AND 开头）：超级管理员或全部门店时为空，否则限定在授权门店内
        /// </summary>
        protected string GrantByBranch(string tableAlias, string columnAlias, System.Collections.IDictionary conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return GrantByBranch(tableAlias, columnAlias, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
        }

        private string GrantByBranch(string tableAlias, string columnAlias, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            if (currentOperId == SupperOperId)
            {
                return string.Empty;
            }
            GrantBranch grant = GrantSrv.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (grant.IsAllBranch)
            {
                return string.Empty;
            }
            string column = SqlColumn(tableAlias, columnAlias);
            List<string> branches = grant.GrantBranchNoList();
            if (branches.Count == 0)
            {
                return " AND 1=2";
            }
            return string.Format(" AND left({0},4) IN({1})", column, string.Join(",", branches.Select(b => string.Format("'{0}'", b.Replace("'", "''")))));
        }

        /// <summary>
        /// 商品类别数据权限条件（以 AND 开头）
        /// </summary>
        protected string GrantByClass(string tableAlias, string columnAlias, System.Collections.IDictionary conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return GrantByData(DataRightType.Class, SqlColumn(tableAlias, columnAlias), currentOperId);
        }

        /// <summary>
        /// 商品品牌数据权限条件（以 AND 开头）
        /// </summary>
        protected string GrantByBrand(string tableAlias, string columnAlias, System.Collections.IDictionary conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return GrantByData(DataRightType.Brand, SqlColumn(tableAlias, columnAlias), currentOperId);
        }

        /// <summary>
        /// 启用数据权限时：没有任何权限则不显示数据；权限类型与 kind 相同时限定在权限值内（按前一、二位或整码匹配）
        /// </summary>
        private string GrantByData(DataRightType kind, string column, string currentOperId)
        {
            if (currentOperId == SupperOperId || GrantSrv.SuperGrant_flag(currentOperId) || !UsePriceDataAuthorization())
            {
                return string.Empty;
            }
            DataRightType type;
            string grantData;
            if (!CheckDataGrant(currentOperId, out type, out grantData))
            {
                return " AND 1=2";
            }
            if (type != kind || string.IsNullOrEmpty(grantData))
            {
                return string.Empty;
            }
            if (kind == DataRightType.Brand && SysSettingSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1")
            {
                return string.Format(" AND ({0} IN({1}))", column, grantData);
            }
            return string.Format(" AND (left({0},2) IN({1}) OR left({0},1) IN({1}) OR {0} IN({1}))", column, grantData);
        }

        private static string SqlColumn(string tableAlias, string columnAlias)
        {
            return string.IsNullOrEmpty(tableAlias) ? columnAlias : string.Format("{0}.{1}", tableAlias, columnAlias);
        }

        /// <summary>
        /// 超市版的供应商数据权限：项目制角色的操作员只见特批的商品类别（data_type "0"）所对应的供应商（item_cls_no 以 | 分隔），
        /// 同 CommonAppService.QuerySupplyById；不限定时返回 null
        /// </summary>
        public virtual IList<string> SupermarketWhereExpression()
        {
            GlobalVar gvar = GlobalContext.Gvar;
            if (gvar == null || gvar.OperId == SupperOperId || TradeVersions != "A" || !IsProjectRole(gvar.OperId))
            {
                return null;
            }
            string operId = gvar.OperId;
            List<string> classes = Repository.t_sys_oper_data_grant.Where(e => e.oper_id == operId && e.data_type == "0" && e.data_grant == "1")
                .Select(e => e.data_no.Trim()).ToList();
            return Repository.t_bd_supcust_info.Where(e => e.item_cls_no != null).ToList()
                .Where(e => e.item_cls_no.Split('|').Any(classes.Contains)).Select(e => e.supcust_no).ToList();
        }

        #endregion

        #region 打印模板

        private const string TemplateColumns = "temp_no, page_id, temp_name, paper_id, content, is_default AS isDefault, oper_id";
        private const string PrintColumns = "temp_no, page_id, field, title, width, hidden, order_index AS orderIndex, align, halign, formatter";

        /// <summary>
        /// 页面的自定义打印模板
        /// </summary>
        public List<PrintTemplateDTO> LoadPrintTemplates(string pageId)
        {
            return Repository.Database.SqlQuery<PrintTemplateDTO>(
                "SELECT " + TemplateColumns + " FROM t_sys_print_template WHERE page_id=@page_id ORDER BY temp_no",
                new SqlParameter("@page_id", pageId ?? string.Empty)).ToList();
        }

        public PrintTemplateDTO LoadPrintTemplate(decimal tempNo)
        {
            return Repository.Database.SqlQuery<PrintTemplateDTO>(
                "SELECT " + TemplateColumns + " FROM t_sys_print_template WHERE temp_no=@temp_no",
                new SqlParameter("@temp_no", tempNo)).FirstOrDefault();
        }

        /// <summary>
        /// 模板（或 temp_no 为 -1 的报表页面）保存的打印列
        /// </summary>
        public List<PrintGridColumnDTO> LoadPrintGridColumns(decimal tempNo, string pageId)
        {
            return Repository.Database.SqlQuery<PrintGridColumnDTO>(
                "SELECT " + PrintColumns + " FROM t_sys_print_column WHERE temp_no=@temp_no AND page_id=@page_id AND oper_id='' ORDER BY order_index",
                new SqlParameter("@temp_no", tempNo), new SqlParameter("@page_id", pageId ?? string.Empty)).ToList();
        }

        /// <summary>
        /// 按菜单、操作员保存的旧版列设置（settingType 区分用途，1 为打印）
        /// </summary>
        public List<PrintGridColumnDTO> LoadOldSettingCols(string menuId, string operId, int settingType = 1)
        {
            return Repository.Database.SqlQuery<PrintGridColumnDTO>(
                "SELECT " + PrintColumns + " FROM t_sys_print_column WHERE page_id=@page_id AND oper_id=@oper_id AND temp_no=@temp_no ORDER BY order_index",
                new SqlParameter("@page_id", menuId ?? string.Empty), new SqlParameter("@oper_id", operId ?? string.Empty),
                new SqlParameter("@temp_no", (decimal)-settingType - 1)).ToList();
        }

        /// <summary>
        /// 商品自定义属性列：系统设置 item_pro_codeN 为 "1/名称" 时列标题改为该名称，未启用的属性列隐藏
        /// </summary>
        public void DealItemAdditionalProps(string pageId, decimal tempNo, List<PrintGridColumnDTO> columns)
        {
            if (columns == null)
            {
                return;
            }
            for (int i = 1; i <= 9; i++)
            {
                string field = "pro_code" + i;
                PrintGridColumnDTO col = columns.FirstOrDefault(c => c.field == field);
                if (col == null)
                {
                    continue;
                }
                string[] setting = (SysSettingSrv.GetSystemValByVarId("item_pro_code" + i, string.Empty) ?? string.Empty).Split('/');
                if (setting.Length == 2 && setting[0] == "1" && !string.IsNullOrEmpty(setting[1]))
                {
                    col.title = setting[1];
                }
                else
                {
                    col.hidden = true;
                }
            }
        }

        /// <summary>
        /// 保存模板及其明细列：temp_no 为空或不存在时新增
        /// </summary>
        public PrintTemplateDTO SavePrintTemplate(PrintTemplateDTO template, List<PrintGridColumnDTO> detailColumns, string operId, ref string errorMsg)
        {
            if (template == null || string.IsNullOrEmpty(template.page_id))
            {
                errorMsg = string.Format(Message.ArgNull, "page_id");
                return null;
            }
            using (var trans = Repository.Database.BeginTransaction())
            {
                try
                {
                    bool exists = template.temp_no.HasValue && LoadPrintTemplate(template.temp_no.Value) != null;
                    if (!exists)
                    {
                        template.temp_no = Repository.Database.SqlQuery<decimal>(
                            "SELECT ISNULL(MAX(temp_no),0)+1 FROM t_sys_print_template").FirstOrDefault();
                        Repository.Database.ExecuteSqlCommand(
                            "INSERT INTO t_sys_print_template(temp_no,page_id,temp_name,paper_id,content,is_default,oper_id,oper_date) VALUES(@temp_no,@page_id,@temp_name,@paper_id,@content,@is_default,@oper_id,GETDATE())",
                            TemplateParameters(template, operId));
                    }
                    else
                    {
                        Repository.Database.ExecuteSqlCommand(
                            "UPDATE t_sys_print_template SET temp_name=@temp_name,paper_id=@paper_id,content=@content,is_default=@is_default,oper_id=@oper_id,oper_date=GETDATE() WHERE temp_no=@temp_no AND page_id=@page_id",
                            TemplateParameters(template, operId));
                    }
                    WriteColumns(template.page_id, template.temp_no.Value, string.Empty, detailColumns);
                    trans.Commit();
                    template.oper_id = operId;
                    return template;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    errorMsg = ex.Message;
                    return null;
                }
            }
        }

        public bool SavePrintTemplateColumns(string pageId, decimal tempNo, List<PrintGridColumnDTO> detailColumns, string operId, ref string errorMsg)
        {
            using (var trans = Repository.Database.BeginTransaction())
            {
                try
                {
                    WriteColumns(pageId, tempNo, string.Empty, detailColumns);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    errorMsg = ex.Message;
                    return false;
                }
            }
        }

        public bool DeletePrintTemplateColumns(string pageId, decimal tempNo, ref string errorMsg)
        {
            try
            {
                Repository.Database.ExecuteSqlCommand("DELETE FROM t_sys_print_column WHERE page_id=@page_id AND temp_no=@temp_no AND oper_id=''",
                    new SqlParameter("@page_id", pageId ?? string.Empty), new SqlParameter("@temp_no", tempNo));
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 设为页面默认模板（同页面其它模板取消默认）
        /// </summary>
        public bool SetTemplateDefault(string pageId, decimal tempNo, string operId, ref string errorMsg)
        {
            try
            {
                int rows = Repository.Database.ExecuteSqlCommand(
                    "UPDATE t_sys_print_template SET is_default=CASE WHEN temp_no=@temp_no THEN 1 ELSE 0 END, oper_id=@oper_id WHERE page_id=@page_id",
                    new SqlParameter("@temp_no", tempNo), new SqlParameter("@oper_id", operId ?? string.Empty), new SqlParameter("@page_id", pageId ?? string.Empty));
                if (rows == 0 && tempNo >= 0)
                {
                    errorMsg = string.Format("系统不存在模板编号【{0}】,模板数据可能已经被删除！", tempNo);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }

        public bool DeletePrintTemplate(PrintTemplateDTO template, ref string errorMsg)
        {
            if (template == null || !template.temp_no.HasValue)
            {
                errorMsg = string.Format(Message.ArgNull, "temp_no");
                return false;
            }
            using (var trans = Repository.Database.BeginTransaction())
            {
                try
                {
                    var no = template.temp_no.Value;
                    Repository.Database.ExecuteSqlCommand("DELETE FROM t_sys_print_column WHERE temp_no=@temp_no AND oper_id=''", new SqlParameter("@temp_no", no));
                    Repository.Database.ExecuteSqlCommand("DELETE FROM t_sys_print_template WHERE temp_no=@temp_no", new SqlParameter("@temp_no", no));
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    errorMsg = ex.Message;
                    return false;
                }
            }
        }

        public List<PrintPaperDTO> LoadPrintPapers()
        {
            return Repository.Database.SqlQuery<PrintPaperDTO>("SELECT id, name, width, height FROM t_sys_print_paper ORDER BY id").ToList();
        }

        public bool SavePrintPaper(PrintPaperDTO paper, string operId, ref string errorMsg)
        {
            if (paper == null || string.IsNullOrEmpty(paper.name))
            {
                errorMsg = string.Format(Message.ArgNull, "name");
                return false;
            }
            try
            {
                if (string.IsNullOrEmpty(paper.id))
                {
                    paper.id = Guid.NewGuid().ToString("N");
                }
                Repository.Database.ExecuteSqlCommand(
                    "IF EXISTS(SELECT 1 FROM t_sys_print_paper WHERE id=@id) UPDATE t_sys_print_paper SET name=@name,width=@width,height=@height,oper_id=@oper_id WHERE id=@id " +
                    "ELSE INSERT INTO t_sys_print_paper(id,name,width,height,oper_id) VALUES(@id,@name,@width,@height,@oper_id)",
                    new SqlParameter("@id", paper.id), new SqlParameter("@name", paper.name),
                    new SqlParameter("@width", paper.width), new SqlParameter("@height", paper.height),
                    new SqlParameter("@oper_id", operId ?? string.Empty));
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }

        public bool DeletePrintPaper(string paperId, ref string errorMsg)
        {
            try
            {
                Repository.Database.ExecuteSqlCommand("DELETE FROM t_sys_print_paper WHERE id=@id", new SqlParameter("@id", paperId ?? string.Empty));
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }

        private static SqlParameter[] TemplateParameters(PrintTemplateDTO template, string operId)
        {
            return new[]
            {
                new SqlParameter("@temp_no", template.temp_no.Value),
                new SqlParameter("@page_id", template.page_id),
                new SqlParameter("@temp_name", (object)template.temp_name ?? DBNull.Value),
                new SqlParameter("@paper_id", (object)template.paper_id ?? DBNull.Value),
                new SqlParameter("@content", (object)template.content ?? DBNull.Value),
                new SqlParameter("@is_default", template.isDefault),
                new SqlParameter("@oper_id", operId ?? string.Empty)
            };
        }

        /// <summary>
        /// 替换一组打印列
        /// </summary>
        private void WriteColumns(string pageId, decimal tempNo, string operId, List<PrintGridColumnDTO> columns)
        {
            Repository.Database.ExecuteSqlCommand("DELETE FROM t_sys_print_column WHERE page_id=@page_id AND temp_no=@temp_no AND oper_id=@oper_id",
                new SqlParameter("@page_id", pageId), new SqlParameter("@temp_no", tempNo), new SqlParameter("@oper_id", operId));
            foreach (PrintGridColumnDTO c in columns ?? new List<PrintGridColumnDTO>())
            {
                Repository.Database.ExecuteSqlCommand(
                    "INSERT INTO t_sys_print_column(page_id,temp_no,oper_id,field,title,width,hidden,order_index,align,halign,formatter) VALUES(@page_id,@temp_no,@oper_id,@field,@title,@width,@hidden,@order_index,@align,@halign,@formatter)",
                    new SqlParameter("@page_id", pageId), new SqlParameter("@temp_no", tempNo), new SqlParameter("@oper_id", operId),
                    new SqlParameter("@field", c.field ?? string.Empty), new SqlParameter("@title", (object)c.title ?? DBNull.Value),
                    new SqlParameter("@width", (object)c.width ?? DBNull.Value), new SqlParameter("@hidden", c.hidden),
                    new SqlParameter("@order_index", (object)c.orderIndex ?? DBNull.Value), new SqlParameter("@align", (object)c.align ?? DBNull.Value),
                    new SqlParameter("@halign", (object)c.halign ?? DBNull.Value), new SqlParameter("@formatter", (object)c.formatter ?? DBNull.Value));
            }
        }

        #endregion

        #region 数据转换

        /// <summary>条件值（去空格），没有或为 null 时返回 null</summary>
        protected static string ConditionString(Dictionary<string, JToken> conditions, string key)
        {
            if (conditions == null || !conditions.ContainsKey(key) || conditions[key] == null || conditions[key].Type == JTokenType.Null)
            {
                return null;
            }
            return conditions[key].ToObject<string>().Trim();
        }

        /// <summary>前台的过滤表达式中字符串常量之外的语句分隔、注释、变量、子查询与语句关键字</summary>
        private static readonly Regex FilterStatement = new Regex(@"[;'@]|--|/\*|\b(select|insert|update|delete|merge|exec|execute|drop|alter|create|truncate|union|into|declare|set|waitfor|shutdown|grant|revoke|deny|backup|restore|kill|dbcc|bulk|openrowset|opendatasource|openquery|use|begin|commit|rollback|if|while|goto|return)\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// 条件 filter（前台的过滤表达式，拼入报表 SQL）：只许是对报表列的条件，另起语句、注释或子查询时拒绝；
        /// 括号须配对，不能跳出所在的查询。
        /// </summary>
        protected static string SafeFilter(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return filter;
            }
            string rest = Regex.Replace(filter, @"N?'(?:[^']|'')*'", " 0 ");
            int depth = 0;
            foreach (char c in rest)
            {
                depth += c == '(' ? 1 : c == ')' ? -1 : 0;
                if (depth < 0)
                {
                    break;
                }
            }
            if (depth != 0 || FilterStatement.IsMatch(rest))
            {
                throw new ArgumentException("filter");
            }
            return filter;
        }

        protected static DateTime? ConditionDate(Dictionary<string, JToken> conditions, string key)
        {
            string value = ConditionString(conditions, key);
            return string.IsNullOrEmpty(value) ? (DateTime?)null : conditions[key].ToObject<DateTime?>();
        }

        /// <summary>
        /// 常用查询参数：日期范围 @beginDate/@endDate（未给出时不限；截止日为今天且给出 time 时截止到 time，否则到当天末）
        /// 及门店前缀 @branch_no
        /// </summary>
        protected List<SqlParameter> CreateDateBranchParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);
            DateTime? begin = ConditionDate(conditions, "beginDate");
            DateTime? end = ConditionDate(conditions, "endDate");
            if (begin.HasValue)
            {
                beginDate = begin.Value;
            }
            if (end.HasValue)
            {
                endDate = end.Value.Date >= DateTime.Now.Date && time.HasValue ? time.Value : end.Value.Date.AddDays(1).AddSeconds(-1);
            }
            parameters.Add(new SqlParameter("@beginDate", SqlDbType.DateTime) { Value = beginDate });
            parameters.Add(new SqlParameter("@endDate", SqlDbType.DateTime) { Value = endDate });
            string branchNo = ConditionString(conditions, "branch_no");
            if (!string.IsNullOrEmpty(branchNo))
            {
                parameters.Add(new SqlParameter("@branch_no", branchNo + "%"));
            }
            return parameters;
        }

        /// <summary>
        /// 把 DataRow 中与属性同名的列值写入对象（类型按属性转换，空值跳过）
        /// </summary>
        protected void SyncPropertyValue(object obj, DataRow dr)
        {
            if (obj == null || dr == null)
            {
                return;
            }
            foreach (var prop in obj.GetType().GetProperties())
            {
                if (!prop.CanWrite || !dr.Table.Columns.Contains(prop.Name) || dr[prop.Name] == DBNull.Value)
                {
                    continue;
                }
                Type target = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                object value = dr[prop.Name];
                prop.SetValue(obj, target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target));
            }
        }

        /// <summary>
        /// 按同名属性复制值（类型相同或可赋值时）
        /// </summary>
        protected static void CopyProperties(object source, object target)
        {
            if (source == null || target == null)
            {
                return;
            }
            var targetProps = target.GetType().GetProperties().Where(p => p.CanWrite).GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First());
            foreach (var sp in source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                System.Reflection.PropertyInfo tp;
                if (targetProps.TryGetValue(sp.Name, out tp))
                {
                    Type st = Nullable.GetUnderlyingType(sp.PropertyType) ?? sp.PropertyType;
                    Type tt = Nullable.GetUnderlyingType(tp.PropertyType) ?? tp.PropertyType;
                    object value = sp.GetValue(source, null);
                    if (tp.PropertyType.IsAssignableFrom(sp.PropertyType) || (st == tt && value != null))
                    {
                        tp.SetValue(target, value, null);
                    }
                }
            }
        }

        /// <summary>按同名属性把 source 的值写到 target</summary>
        protected void Mapper(object source, object target)
        {
            CopyProperties(source, target);
        }

        /// <summary>
        /// 新建 T 并按同名属性复制 source 的值
        /// </summary>
        protected static T MapTo<T>(object source)
        {
            if (source == null)
            {
                return default(T);
            }
            T target = Activator.CreateInstance<T>();
            CopyProperties(source, target);
            return target;
        }

        /// <summary>
        /// 按表达式排序（表达式为值类型装箱时取其原类型、只有一个成员的匿名对象取其成员，以便 EF 翻译，也能在内存中排序）
        /// </summary>
        protected static IQueryable<T> OrderByExpression<T>(IQueryable<T> query, System.Linq.Expressions.Expression<Func<T, object>> keySelector, bool asc)
        {
            if (keySelector == null)
            {
                return query;
            }
            System.Linq.Expressions.Expression body = keySelector.Body;
            var unary = body as System.Linq.Expressions.UnaryExpression;
            if (unary != null && unary.NodeType == System.Linq.Expressions.ExpressionType.Convert)
            {
                body = unary.Operand;
            }
            var created = body as System.Linq.Expressions.NewExpression;
            if (created != null && created.Arguments.Count == 1)
            {
                body = created.Arguments[0];
            }
            var lambda = System.Linq.Expressions.Expression.Lambda(body, keySelector.Parameters);
            var call = System.Linq.Expressions.Expression.Call(typeof(Queryable), asc ? "OrderBy" : "OrderByDescending",
                new[] { typeof(T), body.Type }, query.Expression, System.Linq.Expressions.Expression.Quote(lambda));
            return query.Provider.CreateQuery<T>(call);
        }

        /// <summary>
        /// 取一页（page 从 1 起），page 或 rows 为空时取全部
        /// </summary>
        protected static IQueryable<T> Page<T>(IQueryable<T> query, int? page, int? rows)
        {
            if (!page.HasValue || !rows.HasValue)
            {
                return query;
            }
            return query.Skip((page.Value - 1) * rows.Value).Take(rows.Value);
        }

        /// <summary>
        /// 执行 SQL，结果放入 DataTable
        /// </summary>
        protected DataTable QueryDataTable(string sql, IEnumerable<SqlParameter> parameters)
        {
            var cmd = new SqlCommand(sql, (SqlConnection)Repository.Database.Connection);
            if (Repository.Database.CurrentTransaction != null)
            {
                cmd.Transaction = (SqlTransaction)Repository.Database.CurrentTransaction.UnderlyingTransaction;
            }
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters.ToArray());
            }
            var dt = new DataTable();
            new SqlDataAdapter(cmd).Fill(dt);
            cmd.Parameters.Clear();
            return dt;
        }

        #endregion
    }
}
