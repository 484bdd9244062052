/*
 * Loads the detail rows of an existing voucher one page at a time and turns them into MDDetailDTO
 * rows. Both overloads validate their arguments, choose a detail table from the sheet type (and,
 * for "DY", from the voucher number's prefix), query it by sheet_no ordered by row_id, and pass
 * the entries to ConvertVoucher2DetailDTO. The second overload also hands a branch number to that
 * conversion. The total comes from the repository query's out parameter, or is zero for an
 * unrecognised sheet type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class MDAppService : BaseFSBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        #region 导入单据明细
        /// <summary>
        /// 导入单据明细
        /// </summary>
        /// <param name="voucherNo">单据编号</param>
        /// <param name="sheetType">单据类型</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<MDDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            #region 验证
            // Empty strings are rejected as well as null, so an empty voucher number never reaches
            // the query.
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }
            // A null pageIndex or pageSize skips these checks and is passed unchanged to
            // Repository.Query. Only negative indexes and sizes of zero or below are refused.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            #endregion 验证
            // The result always starts as a fresh list, so a null or empty conversion result still
            // gives the caller an empty list rather than null.
            List<MDDetailDTO> allList = new List<MDDetailDTO>();
            // The match is exact and case-sensitive, so "dy" or "pi" fall through to the default
            // branch.
            switch (sheetType)
            {
                case "DY":
                    // The voucher number must have at least two characters for Substring(0, 2).
                    // For example, with "AP001" and "DY", rows come from t_im_sheet_detail. With
                    // "PO001" and "DY", rows come from t_pm_sheet_detail, as in the "PI" case. The
                    // prefix test is case-sensitive.
                    if (voucherNo.Substring(0, 2) == "AP")
                    {
                        var predicates = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        // The only filter is an exact sheet_no match. The lambda captures
                        // voucherNo, so the repository sees the caller's value.
                        predicates.Add(d => d.sheet_no == voucherNo );
                        // row_id is the ordering key, with true as the third argument, and
                        // pageIndex and pageSize go straight through. For example, pageIndex 0 and
                        // pageSize 20 request the first page of 20. The repository sets total
                        // here, so it reflects its own count rather than the size of the converted
                        // list.
                        var entries = Repository.Query<t_im_sheet_detail, decimal?>(predicates, d => d.row_id, true, pageIndex, pageSize, out total);

                        var dtos = ConvertVoucher2DetailDTO(entries);
                        //新增验证dtos != null 当没货单中包括比重商品时 数据导入到入货单
                        //此时入货单数据为空
                        if (dtos != null)
                        {
                            // Rows are added only when the conversion produced some; otherwise the
                            // empty list is returned with total still set by the query.
                            if (dtos.Count > 0)
                            {
                                allList.AddRange(dtos);
                            }
                        }
                        return allList;
                    }
                    else
                    {
                        // Non-"AP" vouchers under "DY" take the same t_pm_sheet_detail path as the
                        // "PI" case.
                        var predicates = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        predicates.Add(d => d.sheet_no == voucherNo );
                        var entries1 = Repository.Query<t_pm_sheet_detail, decimal?>(predicates, d => d.row_id, true, pageIndex, pageSize, out total);
                        var dtos1 = ConvertVoucher2DetailDTO(entries1);
                        if (dtos1 != null && dtos1.Count > 0)
                        {
                            allList.AddRange(dtos1);
                        }
                        return allList;
                    }
                // "PI" always reads t_pm_sheet_detail, whatever the voucher number's prefix.
                case "PI":
                    {
                        var predicates = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        predicates.Add(d => d.sheet_no == voucherNo );
                        var entries = Repository.Query<t_pm_sheet_detail, decimal?>(predicates, d => d.row_id, true, pageIndex, pageSize, out total);
                        var dtos = ConvertVoucher2DetailDTO(entries);
                        if (dtos != null && dtos.Count > 0)
                        {
                            allList.AddRange(dtos);
                        }
                        return allList;
                    }
                // "MD" always reads t_im_sheet_detail, the same table as "DY" vouchers starting
                // with "AP".
                case "MD":
                    {
                        var predicates = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        predicates.Add(d => d.sheet_no == voucherNo );
                        var entries1 = Repository.Query<t_im_sheet_detail, decimal?>(predicates, d => d.row_id, true, pageIndex, pageSize, out total);
                        var dtos1 = ConvertVoucher2DetailDTO(entries1);
                        if (dtos1 != null && dtos1.Count > 0)
                        {
                            allList.AddRange(dtos1);
                        }
                        return allList;
                    }
                // Unknown sheet types run no query. total must still be assigned because it is an
                // out parameter, so it is set to 0 and the empty list is returned.
                default:
                    #region 默认进销存单据
                    total = 0;
                    return allList;
                    #endregion
            }
        }
        /// <summary>
        /// 导入单据明细
        /// </summary>
        /// <param name="voucherNo">单据编号</param>
        /// <param name="branchNo">分店编号</param>
        /// <param name="sheetType">单据类型</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<MDDetailDTO> ImportVoucherOrderDetails(string voucherNo,string sheetType,string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            #region 验证
            // The validation is the same as in the overload without a branch. branchNo is not
            // checked, so null or empty values reach ConvertVoucher2DetailDTO as given.
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            #endregion 验证
            List<MDDetailDTO> allList = new List<MDDetailDTO>();
            switch (sheetType)
            {
                case "DY":
                    // The branch choice matches the first overload. The only difference in every
                    // branch is that branchNo is forwarded to the conversion.
                    if (voucherNo.Substring(0, 2) == "AP")
                    {
                        var predicates = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        predicates.Add(d => d.sheet_no == voucherNo );
                        // total is assigned by this query exactly as in the branch-less overload.
                        // branchNo plays no part in the filter, only in the conversion afterwards.
                        var entries = Repository.Query<t_im_sheet_detail, decimal?>(predicates, d => d.row_id, true, pageIndex, pageSize, out total);

                        // The branch-aware conversion overload receives the same entries plus
                        // branchNo. Its result may be null, which the checks below allow for.
                        var dtos = ConvertVoucher2DetailDTO(entries, branchNo);
                        //新增验证dtos != null 当没货单中包括比重商品时 数据导入到入货单
                        //此时入货单数据为空
                        if (dtos != null)
                        {
                            if (dtos.Count > 0)
                            {
                                allList.AddRange(dtos);
                            }
                        }

                      return allList;
                    }
                    else
                    {
                        var predicates = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        predicates.Add(d => d.sheet_no == voucherNo );
                        // The t_pm_sheet_detail rows here are paged and ordered the same way as in
                        // the "AP" branch.
                        var entries1 = Repository.Query<t_pm_sheet_detail, decimal?>(predicates, d => d.row_id, true, pageIndex, pageSize, out total);
                        var dtos1 = ConvertVoucher2DetailDTO(entries1, branchNo);
                        if (dtos1 != null && dtos1.Count > 0)
                        {
                            allList.AddRange(dtos1);
                        }
                      return allList;
                    }
                case "PI":
                    {
                        var predicates = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        predicates.Add(d => d.sheet_no == voucherNo);
                        // The query is the same as the "PI" case of the first overload. The page
                        // and total do not depend on branchNo.
                        var entries = Repository.Query<t_pm_sheet_detail, decimal?>(predicates, d => d.row_id, true, pageIndex, pageSize, out total);

                        var dtos = ConvertVoucher2DetailDTO(entries, branchNo);
                        if (dtos != null && dtos.Count > 0)
                        {
                            allList.AddRange(dtos);
                        }
                        return allList;
                    }
                case "MD":
                    {
                        var predicates = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        predicates.Add(d => d.sheet_no == voucherNo);
                        var entries1 = Repository.Query<t_im_sheet_detail, decimal?>(predicates, d => d.row_id, true, pageIndex, pageSize, out total);
                        // The "MD" conversion also receives branchNo, and a null or empty result
                        // leaves allList empty.
                        var dtos1 = ConvertVoucher2DetailDTO(entries1, branchNo);
                        if (dtos1 != null && dtos1.Count > 0)
                        {
                            allList.AddRange(dtos1);
                        }
                        return allList;
                    }
                default:
                    #region 默认进销存单据
                    // As in the first overload, the default branch gives a total of 0 and an empty
                    // list without touching the repository.
                    total = 0;
                    return allList; 
                    #endregion
            }           
        }
        #endregion 导入单据明细
    }
}
