using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 服装（颜色尺码）业务单据基类：明细可按子类的 SQL 查询，商品按条码（颜色、尺码）展开，明细的条码数量
    /// </summary>
    public class BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        : BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseFSBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        public BaseFSBusinessAppService()
            : this(new BaseFSBusinessValidator<TMaster, TDetail>())
        {
        }

        public BaseFSBusinessAppService(BaseFSBusinessValidator<TMaster, TDetail> validator)
            : base(validator)
        {
        }

        /// <summary>明细查询 SQL（参数 @p_sheet_no 或 @sheetNo、@p_branch_no），为空时按实体查询</summary>
        protected virtual string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            return null;
        }

        /// <summary>明细 SQL 的排序子句（ORDER BY ...），为空时不排序</summary>
        protected virtual string CreateDetailDTOOrderBy(string sort, bool asc)
        {
            return string.Empty;
        }

        /// <summary>商品查询附加的 SQL 条件</summary>
        public virtual string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            return string.Empty;
        }

        /// <summary>
        /// 单据明细：子类给出明细 SQL 时按 SQL 查询并在内存中分页，否则同单据基类
        /// </summary>
        public override List<TDetailDTO> GetDetails(string sheetNo, int? page, int? rows, string sort, bool asc, out int total)
        {
            return GetDetails(new Dictionary<string, object>(), sheetNo, null, page, rows, sort, asc, out total);
        }

        /// <summary>同上，明细 SQL 取查询参数 dicParams 与门店 branchNo（为空时为单据的门店）</summary>
        public override List<TDetailDTO> GetDetails(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? page, int? rows, string sort, bool asc,
            out int total)
        {
            string sql = GetDetailsSqlString(dicParams ?? new Dictionary<string, object>(), sheetNo, branchNo, CreateDetailDTOOrderBy(sort, asc));
            if (string.IsNullOrEmpty(sql))
            {
                return base.GetDetails(sheetNo, page, rows, sort, asc, out total);
            }
            List<TDetailDTO> dtos = Repository.Database.SqlQuery<TDetailDTO>(sql,
                new SqlParameter("@p_sheet_no", sheetNo ?? string.Empty), new SqlParameter("@sheetNo", sheetNo ?? string.Empty),
                new SqlParameter("@p_branch_no", (object)branchNo ?? GetString(FindMaster(sheetNo), "branch_no") ?? string.Empty)).ToList();
            QueryAfterHanddler(dtos);
            total = dtos.Count;
            return page.HasValue && rows.HasValue ? dtos.Skip((page.Value - 1) * rows.Value).Take(rows.Value).ToList() : dtos;
        }

        /// <summary>明细查询后的处理（默认无）</summary>
        protected virtual void QueryAfterHanddler(List<TDetailDTO> dtos)
        {
        }

        /// <summary>
        /// 明细的条码数量：各明细单据中该商品的条码行（条码、颜色、尺码、数量）
        /// </summary>
        public virtual List<object> GetDetailOfBarodesQty(List<TDetailDTO> detDTOs, string isVoucher = "0")
        {
            var result = new List<object>();
            foreach (var group in (detDTOs ?? new List<TDetailDTO>()).GroupBy(d => d.sheet_no))
            {
                string sheetNo = group.Key;
                List<string> itemNos = group.Select(d => d.item_no).ToList();
                var rows = from q in Repository.t_im_sheet_barcode_qty
                           join b in Repository.t_bd_item_barcode on q.item_barcode equals b.item_barcode into bs
                           from b in bs.DefaultIfEmpty()
                           where q.sheet_no == sheetNo && itemNos.Contains(q.item_no)
                           orderby q.line_no
                           select new { q.sheet_no, q.item_no, q.item_barcode, color_id = b.color_id, size_id = b.size_id, q.qty };
                result.AddRange(rows.ToList());
            }
            return result;
        }

        /// <summary>商品按条码展开为多个选择商品（默认不展开）</summary>
        protected virtual List<TItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            return Convert2ItemDTO2(item);
        }

        protected virtual List<TItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item)
        {
            return new List<TItemDTO> { Convert2ItemDTO(item) };
        }

        /// <summary>商品转为某条码的明细</summary>
        protected virtual TDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            TDetailDTO detail = Convert2TDetailDTO(item);
            detail.item_barcode = itemBarcode;
            return detail;
        }

        /// <summary>明细 DTO 转为明细实体</summary>
        public virtual TDetail BuildDetailModel(TDetailDTO detailDTO, Dictionary<string, object> dicParams)
        {
            return CreateDetail(detailDTO.sheet_no, detailDTO);
        }

        /// <summary>写入新单据：主表、明细与条码数量</summary>
        protected virtual bool SaveNew(TMaster master, List<TDetail> details, List<t_im_sheet_barcode_qty> barcodeDetails, string operId, string branchNo, ref string err)
        {
            if (!SaveNew(master, details, operId, branchNo, ref err))
            {
                return false;
            }
            if (barcodeDetails != null && barcodeDetails.Count > 0)
            {
                Repository.Add(barcodeDetails);
                Repository.Save();
            }
            return true;
        }

        /// <summary>差异单据的保存（默认同新增保存）</summary>
        protected virtual bool SaveDifferSheet(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err, FocusHelper focus = null)
        {
            return SaveNew(master, details, operId, branchNo, ref err);
        }

        /// <summary>引用单据列表的排序（默认按单号）</summary>
        protected virtual Expression<Func<TMaster, object>> CreateOrderByExpressionByVoucher(string sort)
        {
            return PropertyExpression<TMaster>(string.IsNullOrEmpty(sort) || typeof(TMaster).GetProperty(sort) == null ? "sheet_no" : sort);
        }

        /// <summary>供应商的商品</summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            return GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo).Where(e => e.main_supcust == id);
        }

        /// <summary>按选择商品的基本条件查询商品</summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetAllQueryableItems(stockNo, curOperId);
            foreach (var exp in CreateSelectItemWhereExpr(dicQueryParams))
            {
                items = items.Where(exp);
            }
            return GetValidQueryableItems(items);
        }
    }
}
