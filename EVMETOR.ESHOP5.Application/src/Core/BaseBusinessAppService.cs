using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 商品业务单据基类：在单据基类之上，录入商品（回车、扫描、选择、导入）、补全价格库存、参考信息、
    /// 调入调出门店、终止单据、导出与打印。
    /// </summary>
    public partial class BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        : BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        protected const string _exportDirName = "ExportFiles";

        protected IPriceService _priceSrv = new PriceService();

        public BaseBusinessAppService()
        {
        }

        public BaseBusinessAppService(BaseSheetValidator<TMaster, TDetail> validator)
            : base(validator)
        {
        }

        protected BaseSheetValidator<TMaster, TDetail> BusinessValidator { get { return SheetValidator; } }

        #region 商品查询

        /// <summary>
        /// 基本条件：类别、品牌、供应商前缀（queryParams 的 item_clsno、item_brand、supcust_no）；
        /// excludeEliminated 时去掉淘汰商品
        /// </summary>
        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams, bool excludeEliminated = true)
        {
            var list = new List<Expression<Func<InnerItemInfo, bool>>>();
            string cls = ParamString(dicQueryParams, "item_clsno");
            string brand = ParamString(dicQueryParams, "item_brand");
            string supcust = ParamString(dicQueryParams, "supcust_no");
            if (!string.IsNullOrEmpty(cls))
            {
                list.Add(e => e.item_clsno.StartsWith(cls));
            }
            if (!string.IsNullOrEmpty(brand))
            {
                list.Add(e => e.item_brand.StartsWith(brand));
            }
            if (!string.IsNullOrEmpty(supcust))
            {
                list.Add(e => e.main_supcust == supcust);
            }
            if (excludeEliminated)
            {
                list.Add(e => e.sale_flag != "2");
            }
            return list;
        }

        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        protected virtual bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>补全商品的价格（默认：零售价、平均成本）与库存</summary>
        protected virtual void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            PriceDTO sale = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2").FirstOrDefault();
            if (sale != null)
            {
                item.sale_price = sale.price;
            }
            PriceDTO cost = GetAvgCost(new List<string> { item.item_no }, stockNo).FirstOrDefault();
            if (cost != null)
            {
                item.avg_cost = cost.price;
            }
            item.stock_qty = getBranchStockQty(item.item_no, stockNo);
        }

        /// <summary>批量补全明细的价格（默认：零售价）</summary>
        public virtual void CompletePriceInfo(List<TDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<PriceDTO> prices = getItemPriceBase(items.Select(p => p.item_no).ToList(), stockNo, "2");
            foreach (TDetailDTO p in items)
            {
                PriceDTO price = prices.FirstOrDefault(s => s.item_no == p.item_no);
                if (price != null)
                {
                    p.item_price = price.price;
                }
            }
        }

        public virtual void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<PriceDTO> prices = getItemPriceBase(items.Select(p => p.item_no).ToList(), stockNo, "2");
            foreach (InnerItemInfo p in items)
            {
                PriceDTO price = prices.FirstOrDefault(s => s.item_no == p.item_no);
                if (price != null)
                {
                    p.sale_price = price.price;
                }
            }
        }

        /// <summary>商品转为选择商品的 DTO（默认按同名属性）</summary>
        protected virtual TItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TItemDTO dto = MapTo<TItemDTO>(item);
            dto.spec = item.purchase_spec;
            dto.tax = item.purchase_tax;
            dto.cost_price = item.avg_cost;
            return dto;
        }

        protected virtual List<TItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.ToList().Select(Convert2ItemDTO).ToList();
        }

        /// <summary>商品转为明细 DTO（默认按同名属性，数量金额为 0）</summary>
        protected virtual TDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            TDetailDTO dto = MapTo<TDetailDTO>(item);
            dto.spec = item.purchase_spec;
            dto.tax = item.purchase_tax;
            dto.cost_price = item.avg_cost;
            dto.large_qty = 0;
            dto.real_qty = 0;
            dto.sub_amt = 0;
            dto.tax_amt = 0;
            return dto;
        }

        protected virtual List<TDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.ToList().Select(Convert2TDetailDTO).ToList();
        }

        protected virtual void RefreshItemDTO(TItemDTO item)
        {
        }

        protected virtual void RefreshScanDetailDTO(TDetailDTO detail)
        {
        }

        protected virtual void RefreshImportDetailDTO(TDetailDTO detail)
        {
        }

        /// <summary>导入的一行：按列映射把文件中的数量、价格等写入明细</summary>
        protected virtual void RefreshImportDetailDTO(TDetailDTO detail, List<ImportColumnMap> columnMaps, DataRow row)
        {
            foreach (ImportColumnMap map in columnMaps ?? new List<ImportColumnMap>())
            {
                if (string.IsNullOrEmpty(map.dest) || map.dest == "item_no" || !row.Table.Columns.Contains(map.source) || row[map.source] == DBNull.Value)
                {
                    continue;
                }
                var p = typeof(TDetailDTO).GetProperty(map.dest);
                if (p == null || !p.CanWrite)
                {
                    continue;
                }
                Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                string text = row[map.source].ToString().Trim();
                if (type == typeof(decimal))
                {
                    decimal d;
                    if (decimal.TryParse(text, out d))
                    {
                        p.SetValue(detail, d, null);
                    }
                }
                else if (type == typeof(string))
                {
                    p.SetValue(detail, text, null);
                }
            }
            if (detail.real_qty.HasValue && detail.price.HasValue)
            {
                detail.sub_amt = detail.real_qty * detail.price;
            }
        }

        /// <summary>按数量、价格重算商品金额</summary>
        protected virtual void FreshItem(TItemDTO item, bool isFresh, decimal? amt, bool byWeight)
        {
            if (isFresh && amt.HasValue && item.price.HasValue && item.price != 0)
            {
                item.real_qty = byWeight ? amt / item.price : item.real_qty;
                item.sub_amt = amt;
            }
        }

        protected virtual void FreshDeatil(TDetailDTO detail, bool isFresh, decimal? amt, bool byWeight)
        {
            if (isFresh && amt.HasValue && detail.price.HasValue && detail.price != 0)
            {
                detail.real_qty = byWeight ? amt / detail.price : detail.real_qty;
                detail.sub_amt = amt;
            }
        }

        /// <summary>商品自定义属性的名称</summary>
        public List<ProCodeDTO> GetProcodeName(List<string> itemNos)
        {
            return _priceSrv.GetProcodeName(itemNos ?? new List<string>());
        }

        protected void CompleteProCodeName(DistinctInnerItemInfo item)
        {
            CopyProperties(GetProcodeName(new List<string> { item.item_no }).FirstOrDefault(), item);
        }

        /// <summary>同上，选择商品</summary>
        protected virtual void CompleteProCodeName_new(TItemDTO item)
        {
            CopyProperties(GetProcodeName(new List<string> { item.item_no }).FirstOrDefault(), item);
        }

        /// <summary>商品编号类型的说明</summary>
        protected string GetItemNoTypeDesc(string itemNoType)
        {
            switch (itemNoType)
            {
                case "0": return "商品编码";
                case "1": return "自编码";
                case "2": return "条码";
                default: return "商品编码/自编码/条码";
            }
        }

        /// <summary>
        /// 按编号查询商品：唯一时 item 为该商品，返回匹配数，没有时 msg 为原因
        /// </summary>
        public virtual int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out TItemDTO item, ref string msg)
        {
            item = default(TItemDTO);
            List<DistinctInnerItemInfo> items = FindItems(ParamString(queryParams, "itemNo"), stockNo, queryParams, curOperId, curBranchNo,
                CreateOnItemEnterWhereExpr(queryParams), ref msg);
            if (items.Count == 1)
            {
                item = Convert2ItemDTO(items[0]);
                RefreshItemDTO(item);
            }
            return items.Count;
        }

        /// <summary>
        /// 扫描条码：唯一时 detail 为明细（数量为 qty），返回匹配数
        /// </summary>
        public virtual int GetScanDetail(string stockNo, string itemBarcode, decimal? qty, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo, out TDetailDTO detail, ref string msg)
        {
            detail = default(TDetailDTO);
            List<DistinctInnerItemInfo> items = FindItems(itemBarcode, stockNo, queryParams, curOperId, curBranchNo, CreateScanWhereExpr(queryParams), ref msg);
            if (items.Count == 1)
            {
                detail = Convert2TDetailDTO(items[0]);
                detail.item_barcode = itemBarcode;
                detail.real_qty = qty ?? 1;
                detail.sub_amt = detail.real_qty * (detail.price ?? 0);
                RefreshScanDetailDTO(detail);
            }
            return items.Count;
        }

        /// <summary>
        /// 按条码查询门店的条码批次（条件 itemNo 为条码或商品编号的开头）：唯一时 item 为该条码，返回匹配数
        /// </summary>
        public virtual int GetBarcodes(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, ref ItemBarcodeDTO item, ref string msg)
        {
            item = null;
            string code = ParamString(queryParams, "itemNo") ?? string.Empty;
            List<ItemBarcodeDTO> barcodes = Repository.t_im_barcode_stock
                .Where(b => b.branch_no == stockNo && (b.item_barcode.StartsWith(code) || b.item_no.StartsWith(code)))
                .Select(b => new ItemBarcodeDTO
                {
                    item_no = b.item_no,
                    item_barcode = b.item_barcode,
                    produce_date = b.produce_date,
                    valid_date = b.valid_date,
                    branch_no = b.branch_no
                }).ToList();
            if (barcodes.Count == 0)
            {
                msg = string.Format("条码【{0}】不存在！", code);
            }
            else if (barcodes.Count == 1)
            {
                item = barcodes[0];
            }
            return barcodes.Count;
        }

        /// <summary>
        /// 选择商品：type 为 cls（类别）、brand（品牌）、supply（供应商）时 id 为其编号，否则 id 为编号/名称；page 从 1 起
        /// </summary>
        public virtual List<TItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo, int? page, int? rows, out int totalCount, string gridPattern)
        {
            IQueryable<InnerItemInfo> items = GetAllQueryableItems(stockNo, curOperId);
            id = (id ?? string.Empty).Trim();
            switch ((type ?? string.Empty).ToLower())
            {
                case "cls":
                    items = items.Where(e => e.item_clsno.StartsWith(id));
                    break;
                case "brand":
                    items = items.Where(e => e.item_brand.StartsWith(id));
                    break;
                case "supply":
                    items = items.Where(e => e.main_supcust == id);
                    break;
                default:
                    if (id.Length > 0)
                    {
                        items = items.Where(e => e.item_no.StartsWith(id) || e.item_subno.StartsWith(id) || e.item_name.Contains(id));
                    }
                    break;
            }
            foreach (var exp in CreateSelectItemWhereExpr(queryParams))
            {
                items = items.Where(exp);
            }
            items = GetValidQueryableItems(items);
            List<DistinctInnerItemInfo> distinct = DistinctQueryableItems(items.OrderBy(e => e.item_no).ToList());
            totalCount = distinct.Count;

            if (page.HasValue && rows.HasValue)
            {
                distinct = distinct.Skip((page.Value - 1) * rows.Value).Take(rows.Value).ToList();
            }
            var result = new List<TItemDTO>();
            foreach (DistinctInnerItemInfo item in distinct)
            {
                CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
                TItemDTO dto = Convert2ItemDTO(item);
                RefreshItemDTO(dto);
                result.Add(dto);
            }
            return SortList(result, queryParams);
        }

        /// <summary>选择商品的排序（默认不变）</summary>
        protected virtual List<TItemDTO> SortList(List<TItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            return items;
        }

        /// <summary>
        /// 按编号查询商品：返回匹配数，itemDTO 为全部匹配的商品
        /// </summary>
        public virtual int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out List<TItemDTO> itemDTO,
            ref string msg, string gridPattern = "Standard")
        {
            itemDTO = FindItems(ParamString(queryParams, "itemNo"), stockNo, queryParams, curOperId, curBranchNo, CreateOnItemEnterWhereExpr(queryParams), ref msg)
                .Select(Convert2ItemDTO).ToList();
            itemDTO.ForEach(RefreshItemDTO);
            itemDTO = SortList(itemDTO, queryParams);
            return itemDTO.Count;
        }

        /// <summary>商品查询 SQL 的参数：门店 @branchno、编号 @item_no（非精确匹配时为 %编号%）</summary>
        public virtual List<System.Data.SqlClient.SqlParameter> GetParameter(string stockNo, Dictionary<string, object> queryParams)
        {
            string itemNo = ParamString(queryParams, "itemNo") ?? string.Empty;
            bool exact = ParamString(queryParams, "isItemExactMatch") == "1" || string.Equals(ParamString(queryParams, "isItemExactMatch"), "true", StringComparison.OrdinalIgnoreCase);
            return new List<System.Data.SqlClient.SqlParameter>
            {
                new System.Data.SqlClient.SqlParameter("@branchno", stockNo ?? string.Empty),
                new System.Data.SqlClient.SqlParameter("@item_no", exact ? itemNo : "%" + itemNo + "%")
            };
        }

        /// <summary>查询、校验、去重并补全价格</summary>
        protected List<DistinctInnerItemInfo> FindItems(string itemNo, string stockNo, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo, List<Expression<Func<InnerItemInfo, bool>>> where, ref string msg)
        {
            bool exact = SysSettingSrv.GetSystemValByVarId("isItemExactMatch", "0") == "1";
            IQueryable<InnerItemInfo> query = GetLikeQueryableItems(stockNo, curOperId, itemNo, exact);
            foreach (var exp in where ?? new List<Expression<Func<InnerItemInfo, bool>>>())
            {
                query = query.Where(exp);
            }
            // 不可用商品的原因取自查到的全部商品（已读出的行，单据可按类型判断），再按可用条件筛选
            string invalidMsg = string.Empty;
            GetInValidQueryableItems(query.ToList().AsQueryable(), ref invalidMsg);
            List<InnerItemInfo> validItems;
            if (ValidateItems(GetValidQueryableItems(query).ToList(), itemNo, out validItems, ref msg) == 0)
            {
                if (!string.IsNullOrEmpty(invalidMsg))
                {
                    msg = invalidMsg;
                }
                return new List<DistinctInnerItemInfo>();
            }
            var result = new List<DistinctInnerItemInfo>();
            foreach (DistinctInnerItemInfo item in DistinctQueryableItems(validItems))
            {
                if (!CheckItemIsValid(item, ref msg))
                {
                    continue;
                }
                CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
                result.Add(item);
            }
            return result;
        }

        #endregion

        #region 导入

        /// <summary>导入文件的列名</summary>
        public virtual List<string> GetImportColumns(string filePath, string fileExtension, bool hasColumnHeader)
        {
            DataTable dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            return dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
        }

        /// <summary>
        /// 导入明细：按列映射读取文件，商品编号列（dest 为 item_no）查不到或不可用的行记入 failItemNos，
        /// 无效行写到 serverMapPath 下的文本文件（txtFilePath）
        /// </summary>
        public virtual List<TDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo,
            Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out List<string> failItemNos, out string invalidItems,
            string serverMapPath, out string txtFilePath)
        {
            failItemNos = new List<string>();
            invalidItems = string.Empty;
            txtFilePath = string.Empty;
            DataTable dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            ImportColumnMap itemColumn = (columnMaps ?? new List<ImportColumnMap>()).FirstOrDefault(m => m.dest == "item_no");
            if (itemColumn == null || !dt.Columns.Contains(itemColumn.source))
            {
                throw new ArgumentNullException("item_no", string.Format(Message.ArgNull, "item_no"));
            }
            var result = new List<TDetailDTO>();
            var invalid = new StringBuilder();
            foreach (DataRow row in dt.Rows)
            {
                string itemNo = row[itemColumn.source].ToString().Trim();
                if (itemNo.Length == 0)
                {
                    continue;
                }
                string msg = string.Empty;
                List<DistinctInnerItemInfo> items = FindItems(itemNo, stockNo, queryParams, curOperId, curBranchNo, CreateImportDataWhereExpr(queryParams), ref msg)
                    .Where(e => e.item_no == itemNo || e.item_subno == itemNo).ToList();
                if (items.Count == 0)
                {
                    failItemNos.Add(itemNo);
                    invalid.AppendLine(string.Format("{0}\t{1}", itemNo, msg));
                    continue;
                }
                TDetailDTO detail = Convert2TDetailDTO(items[0]);
                RefreshImportDetailDTO(detail, columnMaps, row);
                RefreshImportDetailDTO(detail);
                result.Add(detail);
            }
            if (failItemNos.Count > 0)
            {
                invalidItems = string.Join(",", failItemNos);
                if (!string.IsNullOrEmpty(serverMapPath))
                {
                    Directory.CreateDirectory(serverMapPath);
                    txtFilePath = Path.Combine(serverMapPath, string.Format("invalid_{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmssfff")));
                    File.WriteAllText(txtFilePath, invalid.ToString(), Encoding.UTF8);
                }
            }
            return result;
        }

        /// <summary>
        /// 导入商品编号（文件第一列为编号，第二列为数量）：importFailNum 为文件中的行数，errItemNos 为查不到的编号
        /// </summary>
        public virtual List<TDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo, ref int importFailNum, ref string errItemNos, string savePath, ref bool reNameSaveFile, ref string additionalMessage)
        {
            DataTable dt = ExcelHelper.GetDataTable(filePath, false);
            var result = new List<TDetailDTO>();
            var errors = new List<string>();
            importFailNum = dt.Rows.Count;
            foreach (DataRow row in dt.Rows)
            {
                string itemNo = row[0].ToString().Trim();
                string msg = string.Empty;
                List<DistinctInnerItemInfo> items = itemNo.Length == 0 ? new List<DistinctInnerItemInfo>()
                    : FindItems(itemNo, stockNo, queryParams, curOperId, curBranchNo, CreateImportDataWhereExpr(queryParams), ref msg)
                        .Where(e => e.item_no == itemNo || e.item_subno == itemNo).ToList();
                if (items.Count == 0)
                {
                    if (itemNo.Length > 0)
                    {
                        errors.Add(itemNo);
                    }
                    continue;
                }
                TDetailDTO detail = Convert2TDetailDTO(items[0]);
                decimal qty;
                if (dt.Columns.Count > 1 && decimal.TryParse(row[1].ToString(), out qty))
                {
                    detail.real_qty = qty;
                    detail.sub_amt = qty * (detail.price ?? 0);
                }
                RefreshImportDetailDTO(detail);
                result.Add(detail);
            }
            errItemNos = string.Join(",", errors);
            return result;
        }

        /// <summary>导入成本价：dtSrc 中首列为 itemNO 的行，第 colNum 列（从 0 起）为成本价</summary>
        public virtual void HanderCostPrice(int colNum, DataTable dtSrc, TDetailDTO dto, string itemNO)
        {
            DataRow row = dtSrc.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(r[0]).Trim() == itemNO);
            decimal price;
            if (row != null && colNum < dtSrc.Columns.Count && decimal.TryParse(Convert.ToString(row[colNum]), out price))
            {
                dto.cost_price = price;
            }
        }

        /// <summary>批量录入明细前的校验（默认通过）</summary>
        public virtual bool ValidateBeforeBatchInputDetails(Dictionary<string, object> queryParams, string curOperId, string curBranchNo, ref string msg)
        {
            return true;
        }

        /// <summary>编号是否为生鲜码（以生鲜码前缀开头）</summary>
        public virtual bool ValidateItemNoIsOrNotFreshNo(Dictionary<string, object> queryParams, ref string msg)
        {
            string itemNo = ParamString(queryParams, "itemNo");
            string prefix = SysSettingSrv.GetSystemValByVarId("plu_freshno", string.Empty);
            return !string.IsNullOrEmpty(itemNo) && !string.IsNullOrEmpty(prefix) && itemNo.StartsWith(prefix);
        }

        /// <summary>导入为明细前的处理（默认无）</summary>
        public virtual void BeforeImportAsItems(TMasterDTO mstDTO, List<TDetailDTO> detDTOs, List<TDetailDTO> insertedDTOs, List<TDetailDTO> deletedDTOs,
            List<TDetailDTO> updatedDTOs, List<TDetailDTO> validDetails, ref string message, FocusHelper focus)
        {
        }

        /// <summary>引用单据的明细（默认：该单据的明细）</summary>
        public virtual List<TDetailDTO> ImportVoucherOrderDetails(string voucherNo, string branchNo, int? page, int? rows, out int total)
        {
            return GetDetails(voucherNo, page, rows, null, true, out total);
        }

        public List<TDetailDTO> ImportVoucherOrderDetails(string voucherNo, int? page, int? rows, out int total)
        {
            return ImportVoucherOrderDetails(voucherNo, null, page, rows, out total);
        }

        #endregion

        #region 价格与库存

        /// <summary>门店的商品价格，priceType：0 进价，2 零售价，3 批发价</summary>
        protected List<PriceDTO> getItemPriceBase(List<string> itemNos, string branchNo, string priceType)
        {
            return _priceSrv.GetItemPriceBase(itemNos, branchNo, priceType);
        }

        protected List<PriceDTO> GetAvgCost(List<string> itemNos, string stockNo)
        {
            return _priceSrv.GetAvgCost(itemNos, stockNo);
        }

        protected List<PriceDTO> GetAvgCost2(List<string> itemNos, string stockNo)
        {
            return GetAvgCost(itemNos, stockNo);
        }

        /// <summary>调入、调出门店间的配送价</summary>
        public virtual List<PriceDTO> GetSchemePrice(List<string> itemNos, string toBranchNo, string fromBranchNo, string loginBranchNo)
        {
            return _priceSrv.GetSchemePriceList(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
        }

        /// <summary>有效进价：门店进价（供应商 supplyNo 的商品）</summary>
        protected List<PriceDTO> GetValidPrice(string branchNo, string supplyNo, List<string> itemNos)
        {
            return getItemPriceBase(itemNos, branchNo, "0");
        }

        protected List<PriceDTO> GetBasePrice(string branchNo, string supplyNo, List<string> itemNos)
        {
            return getItemPriceBase(itemNos, branchNo, "0");
        }

        /// <summary>
        /// 平方（按面积计价）商品的进价：每个商品一行，平方商品为平方价，其余商品价格为空（保留有效进价）
        /// </summary>
        protected List<PriceDTON> GetValidPriceAfterPF(string branchNo, string supplyNo, List<string> itemNos)
        {
            return GetValidPrice(branchNo, supplyNo, itemNos).Select(p => new PriceDTON
            {
                item_no = p.item_no,
                price = p.is_pf == true ? p.pf_price : null,
                purchase_price = p.purchase_price
            }).ToList();
        }

        /// <summary>同上，供应商取自查询参数 supplyNo</summary>
        protected List<PriceDTON> GetValidPriceAfterPF(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            return GetValidPriceAfterPF(branchNo, ParamString(queryParams, "supplyNo") ?? string.Empty, itemNos);
        }

        /// <summary>门店（branchNo 前四位）的商品库存</summary>
        public decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            return Repository.t_im_branch_stock.Where(s => s.item_no == itemNo && s.branch_no == branchNo).Sum(s => s.stock_qty);
        }

        #endregion

        #region 参考信息

        /// <summary>
        /// 商品参考信息：价格与库存，按价格权限隐藏
        /// </summary>
        public virtual ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, string stockNo, string curOperId, Dictionary<string, object> queryParams)
        {
            t_bd_item_info item = Repository.t_bd_item_info.FirstOrDefault(i => i.item_no == itemNo);
            if (item == null)
            {
                return null;
            }
            var obj = new ReferenceInfoDTO
            {
                item_no = item.item_no,
                item_subno = item.item_subno,
                item_name = item.item_name,
                main_supcust = item.main_supcust,
                price = item.price,
                sale_price = item.sale_price
            };
            UpdatePriceInfoForReferenceInfo(obj, branchNo, queryParams);
            UpdateStockInfoForReferenceInfo(obj, branchNo, queryParams);
            UpdateUncollectedForReferenceInfo(obj, branchNo, itemNo, queryParams);
            UpdateHistoryPriceInfoForReferenceInfo(obj, branchNo, queryParams);
            PriceRightsFilter(obj);
            return obj;
        }

        public virtual void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            PriceDTO sale = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2").FirstOrDefault();
            if (sale != null)
            {
                obj.sale_price = sale.price;
            }
        }

        public virtual void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            obj.stock_qty = getBranchStockQty(obj.item_no, loginBranchNo);
        }

        /// <summary>订货未交数量（默认无）</summary>
        public virtual void UpdateUncollectedForReferenceInfo(ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, object> queryParams)
        {
        }

        /// <summary>历史价格（默认无）</summary>
        public virtual void UpdateHistoryPriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
        }

        /// <summary>没有进价权限时不显示进价</summary>
        protected virtual void PriceRightsFilter(ReferenceInfoDTO obj)
        {
            GlobalVar gvar = GlobalContext.Gvar;
            if (gvar == null || gvar.OperId == SupperOperId)
            {
                return;
            }
            List<PriceGrantType> rights = GrantSrv.GetPriceRights(gvar.OperId) ?? new List<PriceGrantType>();
            if (!rights.Contains(PriceGrantType.InPrice) && !rights.Contains(PriceGrantType.All))
            {
                obj.price = null;
                obj.last_price = null;
                obj.high_in_price = null;
                obj.low_in_price = null;
            }
        }

        #endregion
    }
}
