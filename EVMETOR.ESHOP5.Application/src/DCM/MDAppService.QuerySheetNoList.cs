/*
 * Returns one page of approved sheet numbers for the "DY" and "PI" sheet types. Each case builds a
 * list of filter expressions, passes them to Repository.Query with sheet_no as the sort key, and
 * converts the rows with that type's own converter. The shared filters are: the transaction code
 * equals the sheet type, an optional sheet-number substring, and approval with open order status.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Web;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class MDAppService : BaseFSBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// For the two handled types, total comes from the repository query. Any other sheetType
        /// returns an empty list with total 0.
        /// </summary>
        public List<Object> QuerySheetNoList(string sheetType, string tradeType, string curBranchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<Object> result = new List<object>();
            switch (sheetType)
            {
                case "DY":///调拨单
                    List<Expression<Func<t_pm_sheet_master, bool>>> pridicatesDY = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                    // The case label also serves as the trans_no value being filtered on.
                    pridicatesDY.Add(m => m.trans_no == sheetType);
                    // A null, blank or whitespace query
                    // adds no number filter.
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        pridicatesDY.Add(m => m.sheet_no.Contains(query.Trim()));
                    }
                    if ("0".Equals(tradeType) || DcmInOut)//各种申请单
                    {
                        // This filter applies when tradeType is "0" or DcmInOut is set. It matches
                        // when the first four characters of d_branch_no equal curBranchNo, so
                        // "0101xx" matches "0101".
                        pridicatesDY.Add(m => m.d_branch_no.Substring(0, 4) == curBranchNo);
                    }
                    // Only approved sheets with order_status "0", "1", "3" or null are kept, so
                    // "2" and any other status are excluded.
                    pridicatesDY.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                    var sheetsDY = Repository.Query<t_pm_sheet_master, string>(pridicatesDY, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    result = Convert2SheetNoDYDTO(sheetsDY);
                    break;
                case "PI":///盘点单
                    List<Expression<Func<t_pm_sheet_master, bool>>> pridicatesPID = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                    pridicatesPID.Add(m => m.trans_no == sheetType);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        pridicatesPID.Add(m => m.sheet_no.Contains(query.Trim()));
                    }
                    // Unlike "DY", this needs tradeType "0" and DcmInOut off, and it filters on
                    // branch_flag "0000". curBranchNo is never used for this type.
                    if ("0".Equals(tradeType) && !DcmInOut)
                    {
                        pridicatesPID.Add(m => m.branch_flag == "0000");
                    }
                    pridicatesPID.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                    var sheetsPID = Repository.Query<t_pm_sheet_master, string>(pridicatesPID, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    result = Convert2SheetNoPIDTO(sheetsPID);
                    break;
                default:
                    total = 0;
                    break;
            }
            return result;
        }
    }
}
