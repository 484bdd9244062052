/*
 * Loads one page of detail rows for a voucher and returns them as DODetailDTO objects, choosing
 * the detail table from the sheet type. For "MD", and for "DY" vouchers starting with "AP", it
 * queries t_im_sheet_detail. For "PI", and for any other "DY" voucher, it queries
 * t_pm_sheet_detail. Each branch filters by sheet_no, orders by row_id, pages in the repository
 * query and passes the rows to a ConvertVoucher2DetailDTO overload.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Returns a new list on every path, never null; it is empty when nothing matches. The out
        /// parameter total comes from the repository query in each branch, so it can exceed the
        /// number of rows returned when paging is used.
        /// </summary>
        public List<DODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }

            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }

            // A null pageIndex or pageSize passes validation and is handed to the repository
            // unchanged. For example, pageIndex -1 throws here, while pageIndex 0 is accepted.
            if (pageIndex != null && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            // A pageSize of zero is rejected as well as negative sizes, so a page always asks for
            // at least one row.
            if (pageSize != null && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<DODetailDTO> details = new List<DODetailDTO>();

            switch (sheetType)
            {
                //调拨出库 
                case "DY":
                    // Only the first two characters of the voucher number decide which table is
                    // read for this sheet type; the comparison is case-sensitive.
                    if (voucherNo.Substring(0, 2) == "AP")
                    {
                        List<Expression<Func<t_im_sheet_detail, bool>>> conditions1 = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        conditions1.Add(d => d.sheet_no == voucherNo);
                        // The true argument and the row_id selector are passed straight to the
                        // repository, which sets the ordering direction and computes total.
                        var dbDetails1 = this.Repository.Query<t_im_sheet_detail, decimal?>(conditions1,
                                                                          d => d.row_id,
                                                                          true,
                                                                          pageIndex, pageSize, out total);
                        var result1 = base.ConvertVoucher2DetailDTO(dbDetails1);
                        // The null check guards against the converter returning null, so the
                        // method still returns an empty list in that case.
                        if (result1 != null && result1.Count > 0)
                        {
                            details.AddRange(result1);
                        }

                        return details;
                    }
                    else
                    {
                        // Same query as the "PI" branch; here the detail type differs from the
                        // "AP" path, so the unqualified call at 65 resolves to the
                        // t_pm_sheet_detail overload.
                        List<Expression<Func<t_pm_sheet_detail, bool>>> conditions2 = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        conditions2.Add(d => d.sheet_no == voucherNo);
                        var dbDetails2 = this.Repository.Query<t_pm_sheet_detail, decimal?>(conditions2,
                                                                          d => d.row_id,
                                                                          true,
                                                                          pageIndex, pageSize, out total);
                        var result2 = ConvertVoucher2DetailDTO(dbDetails2);
                        if (result2 != null && result2.Count > 0)
                        {
                            details.AddRange(result2);
                        }

                        return details;
                    }
                //采购订单
                case "PI":
                    List<Expression<Func<t_pm_sheet_detail, bool>>> conditions = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                    conditions.Add(d => d.sheet_no == voucherNo);
                    var dbDetails = this.Repository.Query<t_pm_sheet_detail, decimal?>(conditions,
                                                                      d => d.row_id,
                                                                      true,
                                                                      pageIndex, pageSize, out total);
                    var result = ConvertVoucher2DetailDTO(dbDetails);
                    if (result != null && result.Count > 0)
                    {
                        details.AddRange(result);
                    }

                    return details;
                //调拨单
                case "MD":
                    List<Expression<Func<t_im_sheet_detail, bool>>> conditions3 = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                    conditions3.Add(d => d.sheet_no == voucherNo);
                    var dbDetails3 = this.Repository.Query<t_im_sheet_detail, decimal?>(conditions3,
                                                                      d => d.row_id,
                                                                      true,
                                                                      pageIndex, pageSize, out total);
                    var result3 = base.ConvertVoucher2DetailDTO(dbDetails3);
                    if (result3 != null && result3.Count > 0)
                    {
                        details.AddRange(result3);
                    }

                    return details;
                // An unrecognised sheet type is not an error. The out parameter must still be
                // assigned, so total is set to 0 and the empty list is returned.
                default:
                    total = 0;
                    return details;

            }

        }
    }
}
