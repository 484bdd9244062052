/*
 * Loads the item lines of a given voucher, one page at a time, and turns them into DODetailDTO
 * rows for import into a DO order. After checking its arguments, it picks the detail table from
 * sheetType and, for DY, from the voucher prefix. It builds filter expressions and passes them,
 * with row_id ordering and the paging values, to Repository.Query, which also sets total. The
 * query result goes through ConvertVoucher2DetailDTO together with branchNo, and each case returns
 * at once; only an unrecognised sheetType reaches the end.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 导入相应类型单据的商品信息
        /// </summary>
        /// <param name="voucherNo">单据号</param>
        /// <param name="sheetType">单据类型</param>
        /// <param name="branchNo">调出机构 表头<br />目前给采购收发单使用,可传DY或PI, MD,不传默认为DY</param>        
        /// <param name="pageIndex">输入的页数</param>
        /// <param name="pageSize">每页显示的条数</param>
        /// <param name="total">总条数</param>
        /// <returns>单据商品信息列表</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <para>参数voucherNo为空(null 或空字符串(string.Empty)): voucherNo </para>
        /// <para>参数sheetType为空(null): sheetType </para>
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <para>参数 pageIndex小于0 </para>
        /// <para>参数 pageSize小于等于0</para>
        /// </exception>
        public List<DODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }

            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }

            // A null pageIndex or pageSize skips these checks and is passed to Repository.Query
            // unchanged; zero is a valid pageIndex but not a valid pageSize.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            // Starts empty, so a null or empty conversion result still returns an empty list
            // rather than null.
            List<DODetailDTO> detailDTOs = new List<DODetailDTO>();
            switch (sheetType)
            {
                case "DY":
                    // Under DY, an "AP" prefix routes to t_im_sheet_detail, and every other prefix
                    // is read from t_pm_sheet_detail. voucherNo needs at least two characters
                    // here, otherwise Substring throws ArgumentOutOfRangeException.
                    if (voucherNo.Substring(0, 2) == "AP")
                    {
                        List<Expression<Func<t_im_sheet_detail, bool>>> exprs = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        exprs.Add(d => d.sheet_no == voucherNo);
                        // Each case passes its expression list, the row_id key and the paging
                        // arguments here in the same way; only the entity type differs, and total
                        // is set by this call.
                        IQueryable<t_im_sheet_detail> query = this.Repository.Query<t_im_sheet_detail, decimal?>(exprs, d => d.row_id, true, pageIndex, pageSize, out total);
                        //调拨单商品明细
                        List<DODetailDTO> planDetails = ConvertVoucher2DetailDTO(query, branchNo);
                        if (planDetails != null && planDetails.Count > 0)
                        {
                            detailDTOs.AddRange(planDetails);
                        }
                        return detailDTOs;
                    }
                    else
                    {
                        List<Expression<Func<t_pm_sheet_detail, bool>>> exprs = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        exprs.Add(d => d.sheet_no == voucherNo);
                        //过滤已退货件数
                        exprs.Add(d => d.real_qty > (d.order_qty ?? 0));

                        // Both expressions apply together, and a null order_qty counts as 0, so
                        // real_qty 5 with order_qty null is kept while real_qty 3 with order_qty 3
                        // is dropped.
                        IQueryable<t_pm_sheet_detail> query = this.Repository.Query<t_pm_sheet_detail, decimal?>(exprs, d => d.row_id, true, pageIndex, pageSize, out total);
                        //采购收发单商品明细
                        List<DODetailDTO> planDetails = ConvertVoucher2DetailDTO(query, branchNo);
                        if (planDetails != null && planDetails.Count > 0)
                        {
                            detailDTOs.AddRange(planDetails);
                        }
                        return detailDTOs;
                    }

                    //采购收发
                case "PI":
                    {
                        List<Expression<Func<t_pm_sheet_detail, bool>>> exprs = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        exprs.Add(d => d.sheet_no == voucherNo);
                        // Unlike the non-AP DY path, PI reads the same table without the real_qty
                        // filter, so lines whose real_qty does not exceed order_qty are still
                        // returned.
                        IQueryable<t_pm_sheet_detail> query = this.Repository.Query<t_pm_sheet_detail, decimal?>(exprs, d => d.row_id, true, pageIndex, pageSize, out total);
                        //采购收发单商品明细
                        List<DODetailDTO> planDetails = ConvertVoucher2DetailDTO(query, branchNo);
                        if (planDetails != null && planDetails.Count > 0)
                        {
                            detailDTOs.AddRange(planDetails);
                        }
                        return detailDTOs;
                    }
                //码单
                case "MD":
                    {
                        List<Expression<Func<t_im_sheet_detail, bool>>> exprs = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        exprs.Add(d => d.sheet_no == voucherNo);

                        // MD uses the same table and the same single sheet_no filter as the AP
                        // path of DY.
                        IQueryable<t_im_sheet_detail> query = this.Repository.Query<t_im_sheet_detail, decimal?>(exprs, d => d.row_id, true, pageIndex, pageSize, out total);
                        //码单商品明细
                        List<DODetailDTO> planDetails = ConvertVoucher2DetailDTO(query, branchNo);

                        if (planDetails != null && planDetails.Count > 0)
                        {
                            detailDTOs.AddRange(planDetails);
                        }
                        return detailDTOs;
                    }
            }
            // Reached only when sheetType matches none of the cases; total must be assigned
            // because it is an out parameter, so the caller gets an empty list with a count of 0.
            total = 0;
            return detailDTOs;
        }

    }
}
