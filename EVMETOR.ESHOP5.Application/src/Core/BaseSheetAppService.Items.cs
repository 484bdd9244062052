using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 单据基类：录入商品时的查询与校验、引用单据的单号列表、小票打印、导出列名
    /// </summary>
    public partial class BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
    {
        #region 商品查询

        /// <summary>编号、自编码或条码以 itemNo 开头（exactMatch 时相等）的商品</summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            return LikeItems(GetAllQueryableItems(stockNo, curOperId), itemNo, exactMatch);
        }

        /// <summary>同 GetLikeQueryableItems，另按品名模糊匹配；带货位</summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameAndPlaceQuery(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            string name = (itemNo ?? string.Empty).Trim();
            return LikeItems(GetAllQueryableItemsWithPlaces(stockNo, curOperId), itemNo, exactMatch)
                .Union(GetAllQueryableItemsWithPlaces(stockNo, curOperId).Where(e => e.item_name.Contains(name)));
        }

        private IQueryable<InnerItemInfo> LikeItems(IQueryable<InnerItemInfo> items, string itemNo, bool exactMatch)
        {
            itemNo = (itemNo ?? string.Empty).Trim();
            IQueryable<string> barcodeItems = Repository.t_bd_item_barcode.Where(b => exactMatch ? b.item_barcode == itemNo : b.item_barcode.StartsWith(itemNo))
                .Select(b => b.item_no);
            return items.Where(e => exactMatch
                ? (e.item_no == itemNo || e.item_subno == itemNo || barcodeItems.Contains(e.item_no))
                : (e.item_no.StartsWith(itemNo) || e.item_subno.StartsWith(itemNo) || barcodeItems.Contains(e.item_no)));
        }

        /// <summary>编号在 itemNos 中的商品</summary>
        protected virtual IQueryable<InnerItemInfo> GetInQueryableItems(string stockNo, string curOperId, List<string> itemNos)
        {
            itemNos = itemNos ?? new List<string>();
            return GetAllQueryableItems(stockNo, curOperId).Where(e => itemNos.Contains(e.item_no));
        }

        /// <summary>同 GetInQueryableItems，带货位</summary>
        protected IQueryable<InnerItemInfo> GetInQueryableItemsWithPlaces(string stockNo, string curOperId, List<string> itemNos)
        {
            itemNos = itemNos ?? new List<string>();
            return GetAllQueryableItemsWithPlaces(stockNo, curOperId).Where(e => itemNos.Contains(e.item_no));
        }

        /// <summary>编号、自编码、货号、备注、条码或品名含 itemNo 的商品（itemNo 为空时全部）</summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            IQueryable<InnerItemInfo> items = GetAllQueryableItems(stockNo, curOperId);
            string text = (itemNo ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                return items;
            }
            IQueryable<string> barcodeItems = Repository.t_bd_item_barcode.Where(b => b.item_barcode.Contains(text)).Select(b => b.item_no);
            return items.Where(e => e.item_no.Contains(text) || e.item_subno.Contains(text) || e.item_supcust.Contains(text) || e.item_rem.Contains(text)
                || e.item_name.Contains(text) || barcodeItems.Contains(e.item_no));
        }

        /// <summary>可用于本单据的商品</summary>
        protected virtual IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            return items;
        }

        /// <summary>查询到的商品是否全部不可用（是时 msg 为原因）</summary>
        protected virtual bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            return false;
        }

        protected virtual List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            return items.Where(e => e.sale_flag != "2").ToList();
        }

        /// <summary>
        /// 校验按 itemNo 查到的商品，返回可用的商品数；没有可用商品时 msg 为原因
        /// </summary>
        protected virtual int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = GetValidItems(items ?? new List<InnerItemInfo>());
            if (validItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
            }
            return validItems.Count;
        }

        /// <summary>同上，按仓库 stockNo 校验（默认与仓库无关）</summary>
        protected virtual int ValidateItems(List<InnerItemInfo> items, string itemNo, string stockNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            return ValidateItems(items, itemNo, out validItems, ref msg);
        }

        /// <summary>
        /// 按编号、自编码、货号、备注、条码的顺序找第一个与 itemNo 相同（去空格）的商品，都没有时为 null
        /// </summary>
        protected virtual InnerItemInfo GetFirstItem(string itemNo, List<InnerItemInfo> items)
        {
            string code = (itemNo ?? string.Empty).Trim();
            foreach (Func<InnerItemInfo, string> field in new Func<InnerItemInfo, string>[] { e => e.item_no, e => e.item_subno, e => e.item_supcust, e => e.item_rem, e => e.item_barcode })
            {
                InnerItemInfo item = (items ?? new List<InnerItemInfo>()).FirstOrDefault(e => field(e) != null && field(e).Trim() == code);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>按商品编号去重</summary>
        protected List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            return items.Distinct(new InnerItemInfoComparer()).Select(e => MapTo<DistinctInnerItemInfo>(e)).ToList();
        }

        protected IQueryable<DistinctInnerItemInfo> DistinctQueryableItems(IQueryable<InnerItemInfo> items)
        {
            return DistinctQueryableItems(items.ToList()).AsQueryable();
        }

        protected List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items, string gridPattern)
        {
            return DistinctQueryableItems(items);
        }

        #endregion

        #region 单据号与打印

        /// <summary>
        /// 可引用的单据号（默认：该类型已审核、未终止的单据），page 从 1 起
        /// </summary>
        public virtual List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<TMaster, bool>>> where, int? page, int? rows, out int total)
        {
            return Convert2SheetNoDTO(QueryVoucherMasters(sheetType, where, null, true, page, rows, out total, false));
        }

        /// <summary>同上，单号含 query 的单据</summary>
        public virtual List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? page, int? rows, out int total)
        {
            var where = new List<Expression<Func<TMaster, bool>>>();
            if (!string.IsNullOrEmpty(query))
            {
                string text = query.Trim();
                where.Add(m => m.sheet_no.Contains(text));
            }
            return QuerySheetNoList(sheetType, tradeType, where, page, rows, out total);
        }

        /// <summary>同上，按 sort 列排序；allStatus 时不限审核与终止状态</summary>
        public virtual List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<TMaster, bool>>> where, string sort, bool asc,
            int? page, int? rows, out int total, bool allStatus)
        {
            return Convert2SheetNoDTOByOrder(QueryVoucherMasters(sheetType, where, sort, asc, page, rows, out total, allStatus), sort, asc);
        }

        /// <summary>
        /// 引用单据的主表：条件 where，类型 sheetType（主表有 trans_no 时），allStatus 为 false 时只要已审核、未终止的；
        /// 按 sort 列（不是主表的列时按单号）排序后取一页
        /// </summary>
        protected IQueryable<TMaster> QueryVoucherMasters(string sheetType, List<Expression<Func<TMaster, bool>>> where, string sort, bool asc,
            int? page, int? rows, out int total, bool allStatus)
        {
            IQueryable<TMaster> masters = Repository.Set<TMaster>();
            foreach (var exp in where ?? new List<Expression<Func<TMaster, bool>>>())
            {
                masters = masters.Where(exp);
            }
            Func<string, bool> has = name => typeof(TMaster).GetProperty(name) != null;
            if (!string.IsNullOrEmpty(sheetType) && has("trans_no"))
            {
                masters = masters.Where(PropertyEquals<TMaster>("trans_no", sheetType));
            }
            if (!allStatus && has("approve_flag"))
            {
                masters = masters.Where(PropertyEquals<TMaster>("approve_flag", ApproveFlag.Approved));
            }
            if (!allStatus && has("order_status"))
            {
                Expression<Func<TMaster, bool>> stop = PropertyEquals<TMaster>("order_status", OrderStatus.Stop);
                masters = masters.Where(Expression.Lambda<Func<TMaster, bool>>(Expression.Not(stop.Body), stop.Parameters));
            }
            total = masters.Count();
            return Page(OrderByExpression(masters, PropertyExpression<TMaster>(!string.IsNullOrEmpty(sort) && has(sort) ? sort : "sheet_no"), asc), page, rows);
        }

        /// <summary>可引用的单据转为单号列表的项（默认为主表 DTO）</summary>
        public virtual List<object> Convert2SheetNoDTO(IQueryable<TMaster> masters)
        {
            return masters.ToList().Select(m => (object)GetMasterDTO(m)).ToList();
        }

        /// <summary>
        /// 可引用的单据（任意主表）转为单号列表的项：主表各列，另带机构、对方机构与往来单位的名称（branch_name、
        /// d_branch_name、supply_name）；按 sort 列排序，sort 为空或不是主表的列时保持原顺序
        /// </summary>
        public List<object> Convert2SheetNoDTOByOrder<T>(IEnumerable<T> masters, string sort, bool isAsc)
        {
            List<T> list = masters.ToList();
            var props = typeof(T).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0
                && (p.PropertyType.IsValueType || p.PropertyType == typeof(string))).ToList();
            List<string> branchNos = list.SelectMany(m => new[] { GetString(m, "branch_no"), GetString(m, "d_branch_no") }).Where(b => b != null).Distinct().ToList();
            List<string> supcustNos = list.Select(m => GetString(m, "supcust_no")).Where(s => s != null).Distinct().ToList();
            var branches = Repository.t_bd_branch_info.Where(b => branchNos.Contains(b.branch_no)).Select(b => new { b.branch_no, b.branch_name }).ToList()
                .GroupBy(b => b.branch_no.Trim()).ToDictionary(g => g.Key, g => g.First().branch_name);
            var supcusts = Repository.t_bd_supcust_info.Where(s => supcustNos.Contains(s.supcust_no)).Select(s => new { s.supcust_no, s.sup_name }).ToList()
                .GroupBy(s => s.supcust_no.Trim()).ToDictionary(g => g.Key, g => g.First().sup_name);
            Func<Dictionary<string, string>, string, string> name = (names, no) => no != null && names.ContainsKey(no) ? names[no] : null;
            List<Dictionary<string, object>> rows = list.Select(m =>
            {
                Dictionary<string, object> row = props.ToDictionary(p => p.Name, p => p.GetValue(m, null));
                row["branch_name"] = name(branches, GetString(m, "branch_no"));
                row["d_branch_name"] = name(branches, GetString(m, "d_branch_no"));
                row["supply_name"] = name(supcusts, GetString(m, "supcust_no"));
                return row;
            }).ToList();
            if (!string.IsNullOrEmpty(sort) && props.Any(p => p.Name == sort))
            {
                rows = (isAsc ? rows.OrderBy(r => r[sort]) : rows.OrderByDescending(r => r[sort])).ToList();
            }
            return rows.Cast<object>().ToList();
        }

        public List<object> Convert2SheetNoDTO<T>(IEnumerable<T> masters)
        {
            return Convert2SheetNoDTOByOrder(masters, null, true);
        }

        /// <summary>调拨、采购入库、配送等引用单据的单号列表，同 Convert2SheetNoDTOByOrder</summary>
        public List<object> Convert2SheetNoDYDTO<T>(IEnumerable<T> masters)
        {
            return Convert2SheetNoDTO(masters);
        }

        public List<object> Convert2SheetNoPIDTO<T>(IEnumerable<T> masters)
        {
            return Convert2SheetNoDTO(masters);
        }

        public List<object> Convert2SheetNoDTO1<T>(IEnumerable<T> masters)
        {
            return Convert2SheetNoDTO(masters);
        }

        public List<object> Convert2SheetNoPIDTOByOrder<T>(IEnumerable<T> masters, string sort, bool isAsc)
        {
            return Convert2SheetNoDTOByOrder(masters, sort, isAsc);
        }

        public List<object> Convert2SheetNoMDDTOByOrder<T>(IEnumerable<T> masters, string sort, bool isAsc)
        {
            return Convert2SheetNoDTOByOrder(masters, sort, isAsc);
        }

        public List<object> Convert2SheetNoDTOForMDByOrder<T>(IEnumerable<T> masters, string sort, bool isAsc)
        {
            return Convert2SheetNoDTOByOrder(masters, sort, isAsc);
        }

        /// <summary>
        /// 明细按列排序：OrderByDetailDTOList(明细)(列名)(是否升序)，列名为空或不是明细的属性时不排序
        /// </summary>
        protected Func<string, Func<bool, List<TDetailDTO>>> OrderByDetailDTOList(List<TDetailDTO> details)
        {
            return sort => asc =>
            {
                var p = string.IsNullOrEmpty(sort) ? null : typeof(TDetailDTO).GetProperty(sort);
                if (p == null || details == null)
                {
                    return details;
                }
                return (asc ? details.OrderBy(d => p.GetValue(d, null)) : details.OrderByDescending(d => p.GetValue(d, null))).ToList();
            };
        }

        /// <summary>
        /// 解析电子秤打印的生鲜条码：以 prefix 开头，其后 5 位为商品码（PLU）、5 位为金额（分）、
        /// 18 位码再有 5 位重量（克），最后一位校验位。是生鲜码时 isFresh 为 true，18 位码 isWeight 为 true。
        /// </summary>
        protected void FreshItemParse(string prefix, string code, ref string itemNo, ref bool isFresh, ref bool isWeight, ref decimal amt, ref decimal qty)
        {
            isFresh = false;
            isWeight = false;
            prefix = prefix ?? string.Empty;
            code = (code ?? string.Empty).Trim();
            int start = prefix.Length;
            if (prefix.Length == 0 || !code.StartsWith(prefix) || !code.All(char.IsDigit)
                || (code.Length != start + 11 && code.Length != start + 16))
            {
                return;
            }
            itemNo = code.Substring(start, 5);
            amt = decimal.Parse(code.Substring(start + 5, 5)) / 100m;
            if (code.Length == start + 16)
            {
                qty = decimal.Parse(code.Substring(start + 10, 5)) / 1000m;
                isWeight = true;
            }
            isFresh = true;
        }

        /// <summary>引用单据的明细转为本单据的明细 DTO（按同名属性）</summary>
        protected List<TDetailDTO> ConvertVoucher2DetailDTO<TVoucher>(IQueryable<TVoucher> details, string branchNo = null)
        {
            return details.ToList().Select(d => MapTo<TDetailDTO>(d)).ToList();
        }

        /// <summary>
        /// 小票打印：字号、字体取系统设置 posprint_font_size、posprint_font_family，内容由 CreatePosPrintContent 生成
        /// </summary>
        public virtual PosPrintDTO PosPrint(string posPath, string branchNo, string menuId, string sheetNo, string operId, string tradeType, ref string message, string currentOperId)
        {
            TMasterDTO master = GetMaster(sheetNo);
            if (master == null)
            {
                message = string.Format(Message.SheetNoNotExist, sheetNo);
                return null;
            }
            var printDto = new PosPrintDTO
            {
                branchNo = branchNo,
                title = LoadOldSettingReportName(menuId, operId) ?? string.Empty,
                fontSize = SysSettingSrv.GetSystemValByVarId("posprint_font_size", "12") + "px",
                fontFamily = SysSettingSrv.GetSystemValByVarId("posprint_font_family", string.Empty),
                tbWidth = "280px",
                titleHeight = "20px"
            };
            CreatePosPrintContent(printDto, master, GetDetailDTOBySheetNo(sheetNo), currentOperId);
            return printDto;
        }

        /// <summary>小票内容（HTML 表格）</summary>
        public virtual void CreatePosPrintContent(PosPrintDTO printDto, TMasterDTO master, List<TDetailDTO> details, string currentOperId = "")
        {
            var sb = new StringBuilder();
            sb.AppendFormat("<table border=\"0\" class=\"posprint\" style=\"width:{0};font-size:{1};\" cellpadding=\"0\" cellspacing=\"0\">", printDto.tbWidth, printDto.fontSize);
            sb.AppendFormat("<tr style=\"height:{0};\"><td align=\"center\">{1}</td></tr>", printDto.titleHeight, printDto.title);
            sb.AppendFormat("<tr><td>单号：{0}</td></tr></table>", master.sheet_no);
            decimal qty = 0, amt = 0;
            renderPosPrintQtyAndAmt80(printDto, master, details, sb, true, ref qty, ref amt);
            printDto.content = sb.ToString();
        }

        /// <summary>80 毫米纸的小票内容</summary>
        public virtual void CreatePosPrintContent80(PosPrintDTO printDto, TMasterDTO master, List<TDetailDTO> details)
        {
            CreatePosPrintContent(printDto, master, details);
        }

        /// <summary>明细表格（有价格权限时含价格、金额），累计数量与金额</summary>
        public virtual void renderPosPrintQtyAndAmt80(PosPrintDTO printDto, TMasterDTO master, List<TDetailDTO> details, StringBuilder sb, bool hasPriceGrant,
            ref decimal qtytotal, ref decimal amttotal)
        {
            sb.AppendFormat("<table border=\"0\" style=\"width:100%;font-size:{0};\" cellpadding=\"0\" cellspacing=\"0\">", printDto.fontSize);
            sb.Append(hasPriceGrant ? "<tr><td>品名</td><td>数量</td><td>单价</td><td>金额</td></tr>" : "<tr><td>品名</td><td>数量</td></tr>");
            foreach (TDetailDTO d in details)
            {
                qtytotal += Convert.ToDecimal(PropertyValue(d, "real_qty") ?? 0m);
                amttotal += Convert.ToDecimal(PropertyValue(d, "sub_amt") ?? 0m);
                sb.Append(hasPriceGrant
                    ? string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>", GetString(d, "item_name"), PropertyValue(d, "real_qty"),
                        PropertyValue(d, "price"), PropertyValue(d, "sub_amt"))
                    : string.Format("<tr><td>{0}</td><td>{1}</td></tr>", GetString(d, "item_name"), PropertyValue(d, "real_qty")));
            }
            sb.Append(hasPriceGrant
                ? string.Format("<tr><td>合计</td><td>{0}</td><td></td><td>{1}</td></tr></table>", qtytotal, amttotal)
                : string.Format("<tr><td>合计</td><td>{0}</td></tr></table>", qtytotal));
        }

        #endregion

        #region 导出与内部

        /// <summary>导出表格的列名转为中文（表格中有的列）</summary>
        public virtual void ResetTableColName(DataTable dt)
        {
            var names = new Dictionary<string, string>
            {
                { "item_no", "款  号" }, { "item_barcode", "子  码" }, { "real_qty", "数   量" }, { "color_name", "花   色" }, { "size_name", "尺   码" },
                { "sale_price", "零售价" }, { "memo", "备   注" }, { "flow_id", "序列号" }, { "row_id", "行   号" }, { "sheet_no", "单   号" }
            };
            foreach (var n in names.Where(n => dt.Columns.Contains(n.Key)))
            {
                dt.Columns[n.Key].ColumnName = n.Value;
            }
        }

        /// <summary>属性值，没有该属性时为 null</summary>
        protected static object PropertyValue(object obj, string property)
        {
            var p = obj == null ? null : obj.GetType().GetProperty(property);
            return p == null ? null : p.GetValue(obj, null);
        }

        #endregion
    }
}
