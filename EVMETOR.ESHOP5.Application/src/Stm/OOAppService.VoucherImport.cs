/*
 * Finds vouchers to import from, routing on sheet type "AP" to the t_im sheet tables and "PI" to
 * the t_pm sheet tables. One method pages through the detail rows of a single voucher and turns
 * them into detail DTOs. The other pages through master sheet numbers that are approved and in an
 * allowed order status. Both pass paging straight to Repository.Query, which sets total. For any
 * other sheet type, both return an empty list with total 0.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Stm
{
	public partial class OOAppService : BaseFSBusinessAppService<OOMasterDTO, OODetailDTO, OOOrderDTO, OOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
	{

		/// <summary>
		/// A null pageIndex or pageSize skips its range check and reaches the query as null.
		/// Otherwise pageIndex must be at least 0 and pageSize at least 1, so pageIndex -1 or
		/// pageSize 0 throws.
		/// </summary>
		public List<OODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
			if(string.IsNullOrEmpty(voucherNo))
			{
				throw new ArgumentNullException("voucherNo");
			}
			if (string.IsNullOrEmpty(sheetType))
			{
				throw new ArgumentNullException("sheetType");
			}
			if(pageIndex.HasValue && pageIndex.Value < 0)
			{
				throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
			}
			if(pageSize.HasValue && pageSize.Value <= 0)
			{
				throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
			}

            var result = new List<OODetailDTO>();

            // The string switch is case-sensitive, so "ap" falls through to the default branch.
            switch (sheetType)
            {
                case "AP":
                    {
                        var whereFarther = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        whereFarther.Add(d => d.sheet_no == voucherNo);
                        // Only rows whose sheet_no equals voucherNo are fetched, ordered by
                        // row_id.
                        var details = Repository.Query<t_im_sheet_detail, decimal?>(whereFarther, d => d.row_id, true, pageIndex, pageSize, out total);
                        var list = base.ConvertVoucher2DetailDTO(details);
                        // Converted rows are copied only when present, so a null conversion result
                        // still yields an empty list rather than null.
                        if (list != null && list.Count > 0)
                        {
                            result.AddRange(list);
                        }
                        return result;
                    }
                case "PI":
                    {
                        var whereFarther = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        whereFarther.Add(d => d.sheet_no == voucherNo);
                        var details = Repository.Query<t_pm_sheet_detail, decimal?>(whereFarther, d => d.row_id, true, pageIndex, pageSize, out total);
                        var list = ConvertVoucher2DetailDTO(details);
                        if (list != null && list.Count > 0)
                        {
                            result.AddRange(list);
                        }
                        return result;
                    }
                // An out parameter must be assigned on every path, so an unknown type reports 0
                // rows.
                default:
                    total = 0;
                    return result;
            }
        }
		
		/// <summary>
		/// Master rows must have trans_no equal to the sheet type itself and approve_flag "1".
		/// order_status must be "0", "1", "3" or null, so a sheet with status "2" never appears.
		/// </summary>
		public override List<object> QuerySheetNoList(string sheetType, string tradeType,  string query, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<object>();
            switch (sheetType)
            {
                case "AP":
                    var whereFather = new List<Expression<Func<t_im_sheet_master, bool>>>();
                    whereFather.Add(m => m.trans_no == sheetType);
                    // Blank or whitespace-only text adds no filter. Input " 123 " is trimmed and
                    // matches any sheet_no containing "123".
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        whereFather.Add(m => m.sheet_no.Contains(query.Trim()));
                    }
                    //审核的单据
                    whereFather.Add(m => m.approve_flag == "1" &&
                                    (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null) );
                    // Results are ordered by sheet_no, and the converted list replaces the empty
                    // result.
                    var data = Repository.Query<t_im_sheet_master, string>(whereFather, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    result = Convert2SheetNoDTO(data);
                    return result;
                case "PI":
                    var whereFather2 = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                    whereFather2.Add(m => m.trans_no == sheetType);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        whereFather2.Add(m => m.sheet_no.Contains(query.Trim()));
                    }
                    //审核的单据
                    whereFather2.Add(m => m.approve_flag == "1" &&
                                    (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                    var data2 = Repository.Query<t_pm_sheet_master, string>(whereFather2, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    result = Convert2SheetNoDTO(data2);
                    return result;
                default:
                    total = 0;
                    return result;
            }
        }

	}
}
