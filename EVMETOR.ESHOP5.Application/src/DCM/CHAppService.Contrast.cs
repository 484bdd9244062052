/*
 * Supports comparing a sheet against the sheet its voucher_no points to, as part of the partial
 * CHAppService. QuerySheetNoList builds a list of LINQ predicates over t_im_sheet_master (sheet
 * type, optional sheet-number text, branch scope, status flags), hands them to Repository.Query
 * for paging and converts the page with Convert2SheetNoDTO. ContrastSheet validates its arguments,
 * runs a single raw SQL batch inside a read-uncommitted transaction to get per-barcode quantity
 * rows, and attaches the master returned by GetMaster. Failures inside ContrastSheet come back as
 * null plus a message in err rather than as exceptions.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class CHAppService : BaseFSBusinessAppService<CHMasterDTO, CHDetailDTO, CHOrderDTO, CHItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public List<Object> QuerySheetNoList(string sheetType, string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            
            var predicates = new List<Expression<Func<t_im_sheet_master, bool>>>();
            predicates.Add(m => m.trans_no == sheetType);//出入标志
            // A blank or whitespace-only query adds no sheet-number filter; otherwise the trimmed
            // text must appear somewhere in sheet_no.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(m => m.sheet_no.Contains(query.Trim()));//单据号
            }
            var doset = new DOSetting();
            bool DODeactivate = doset.DcmInOut();
            // Login branch "0000" is scoped by isArea and the DcmInOut setting; any other branch
            // is scoped by tradeType.
            if (loginBranchNo == "0000")
            {
                if (isArea)//区域为权限时进行过滤
                {
                    var branchNoList = new OperGrantService().GetGrantBranch1(string.Empty, "0000", isArea, areaNo, "0").GrantBranchNoList();

                    // Branches are matched on the first four characters of branch_no, so a granted
                    // "0001" matches a stored branch_no such as "000105".
                    predicates.Add(m => branchNoList.Contains(m.branch_no.Substring(0, 4)));
                }
                else
                {
                    // When DcmInOut() returns false, only sheets whose branch prefix equals "0000"
                    // are kept; otherwise the granted branch list is used, as in the area case.
                    if (!DODeactivate)
                    {
                        predicates.Add(m => m.branch_no.Substring(0, 4) == loginBranchNo);
                    }
                    else
                    {
                        var branchNoList = new OperGrantService().GetGrantBranch1(string.Empty, "0000", isArea, areaNo, "0").GrantBranchNoList();
                        predicates.Add(m => branchNoList.Contains(m.branch_no.Substring(0, 4)));
                    }
                    
                }
            }
            else
            {
                // With tradeType "1", the scope widens to the branches granted to the login
                // branch; any other value limits it to the login branch's own prefix.
                if (tradeType == "1")
                {
                    var branchNoList = new OperGrantService().GetGrantBranch1(string.Empty, loginBranchNo, isArea, areaNo, "0").GrantBranchNoList();
                    predicates.Add(m => branchNoList.Contains(m.branch_no.Substring(0, 4)));
                }
                else
                {
                    
                    predicates.Add(m => m.branch_no.Substring(0, 4) == loginBranchNo);
                }
            }

            // Keeps only sheets with approve_flag "0" and audit_status "0" or "1".
            predicates.Add(m => m.approve_flag == "0" && (m.audit_status == "1" || m.audit_status == "0") && m.trans_no == "DO");
            // Paging happens here with sheet_no as the sort key, and total is filled by
            // Repository.Query.
            var data = Repository.Query<t_im_sheet_master, string>(predicates, k => k.sheet_no, false, pageIndex, pageSize, out total);
            // This ordering runs after paging, so it reorders rows only within the current page by
            // oper_date.
            var resultData = data.OrderByDescending(t => t.oper_date);
            var result = Convert2SheetNoDTO(resultData);
            return result;
        }

        public CHContrastResponseDTO ContrastSheet(string sheetNo, string voucherNo, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            var result = new CHContrastResponseDTO();
            // These checks run outside the try block, so missing arguments reach the caller as
            // exceptions instead of being reported through err.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(operId))
            {
                throw new ArgumentNullException("operId");
            }
            if (string.IsNullOrEmpty(branchNo))
            {
                throw new ArgumentNullException("branchNo");
            }
            try
            {
                var paras = new List<SqlParameter>();
                paras.Add(new SqlParameter("@voucher_no", voucherNo));
                paras.Add(new SqlParameter("@sheet_no", sheetNo));

                // #item is the union of item/barcode pairs from the sheet and from the sheet its
                // voucher_no references, tagged with each master's branch. #mt_do holds barcode
                // quantities of the referenced sheet, and #mt_ch holds those of the sheet itself.
                // #stock adds active, displayed places. The grouped left joins give orgi_qty 0
                // when a side has no row, and a row for each place. For example, orgi_qty 5 and
                // real_qty 3 give qty_err 1.
                var strSql =
                    @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item 
from 
(
	select mt_do.branch_no, dt_do.item_no,bq_do.item_barcode 
	from t_im_sheet_master as mt_do  
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
    join t_im_sheet_barcode_qty as bq_do on dt_do.sheet_no=bq_do.sheet_no and dt_do.item_no= bq_do.item_no
	where mt_do.sheet_no = @sheet_no
	union 
	select mt_ch.branch_no, dt_do.item_no,bq_do.item_barcode 
	from t_im_sheet_master as mt_ch 
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no 
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	join t_im_sheet_barcode_qty as bq_do on dt_do.sheet_no=bq_do.sheet_no and dt_do.item_no= bq_do.item_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,dt_do.item_no,bq_do.item_barcode,bq_do.qty as real_qty into #mt_do 
from t_im_sheet_master as mt_do  
inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
join t_im_sheet_barcode_qty as bq_do on dt_do.sheet_no=bq_do.sheet_no and dt_do.item_no= bq_do.item_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,dt_ch.item_no,bq_do.item_barcode,bq_do.qty as real_qty into #mt_ch 
		from t_im_sheet_master as mt_ch  
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
        join t_im_sheet_barcode_qty as bq_do on dt_ch.sheet_no=bq_do.sheet_no and dt_ch.item_no= bq_do.item_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock 
from t_im_stock_target as a 
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1') 
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,bdsc.size_name,bdcc.color_name,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name 
	from #item as item 
	left join #mt_do as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode 
	left join #mt_ch as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode 
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no 
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no 
	left join t_bd_item_barcode as bdItemBarcode on item.item_barcode=bdItemBarcode.item_barcode
	left join t_bd_size_code as bdsc on bdItemBarcode.size_id=bdsc.size_id
	left join t_bd_color_code as bdcc on bdItemBarcode.color_id=bdcc.color_id
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,bdsc.size_name,bdcc.color_name, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,size_name,color_name,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),unit_no,item_size,place_no,place_name 
from base;  
                        ";

                List<CHContrastDetailDTO> list = new List<CHContrastDetailDTO>();
                // The query is deferred, so ToList must run inside the transaction; it is
                // committed only after the rows are materialized.
                using (var da = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        var sqlQuery = Repository.Database.SqlQuery<CHContrastDetailDTO>(strSql, paras.ToArray());
                        list = sqlQuery.ToList();
                        da.Commit();
                    }
                    catch (Exception e)
                    {
                        // On failure the transaction is rolled back and the exception rethrown, so
                        // the outer catch blocks convert it into err.
                        da.Rollback();
                        throw e;
                    }
                }

                result.rows = list;
                // The master is read separately by GetMaster and only after the detail query
                // succeeds.
                result.master = GetMaster(sheetNo);
                return result;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                // The message tells the user that another user has modified the sheet and asks
                // them to reopen it; null signals the failure.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure, including ones rethrown from the transaction block, surfaces
                // only as its message in err with a null result.
                err = ex.Message;
                return null;
            }
        }
    }   
}
