/*
 * Serves as the shared base for purchase-sheet application services, built on the FS business
 * service base with the DTO and entity types left open to subclasses. It works out which branch
 * data an operator may see from their data rights and matches an item code against detail DTOs.
 * For sheet detail reads, it builds the parameter list and a long SQL query, and turns a requested
 * column and direction into an ORDER BY clause appended to that query. The import SQL and its
 * parameters throw until a subclass overrides them, and the "After" hooks do nothing until
 * overridden.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using DATA = EVMETOR.ESHOP5.Common;
    using DOM = EVMETOR.ESHOP5.Domain;
    using DOMPur = EVMETOR.ESHOP5.Domain.Pur;
    using ENT = EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Application.Core;
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
  : BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseFSBusinessDetailDTO,new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : ENT.BaseBusinessMaster,new()
        where TDetail : ENT.BaseBusinessDetail
    {
        protected DOM.Pur.Contract.IPOSetting _poSetSrv;
        private DOM.Common.Contract.ISheetNoService _sheetNoSrv;
        private DOM.Admin.Contract.ISysSettingService _sysSrv;
        
        private static bool _isItemExactMatch;
        /// <summary>
        /// Builds each collaborator as a concrete implementation rather than receiving it, so every
        /// instance gets its own setting, sheet-number, system-setting and grant services; only the
        /// validator passes through to the base.
        /// </summary>
        public PurchaseBusinessAppService(DOM.Core.BaseFSBusinessValidator<TMaster, TDetail> busVal)
            : base(busVal)
        {
            this._poSetSrv = new DOM.Pur.Implement.POSetting();
            this._sheetNoSrv = new DOM.Common.Implement.SheetNoService();
            this._sysSrv = new DOM.Admin.Implement.SysSettingService();
            this._grantSrv = new DOM.Admin.Implement.OperGrantService();
        }


        private DOM.Admin.Contract.IOperGrantService _grantSrv;
        /// <summary>
        /// Returns false when the operator has no data rights at all; otherwise returns true with a
        /// scope. A Branch right anywhere in the list leaves type as Branch and grantData empty,
        /// and nothing else is looked at.
        /// </summary>
        protected virtual bool CheckDataGrant(string operId, out DOM.Admin.Contract.DataRightType type,out string grantData)
        {
            type = DOM.Admin.Contract.DataRightType.Branch;
            grantData = string.Empty;

            List<DOM.Admin.Contract.DataRight> dataRights = this._grantSrv.GetDataRights(operId);
            if (!dataRights.Any())
            {
                return false;
            }

            // With no Branch right, each BranchType or Area entry that has a non-empty typeList
            // sets both outputs, and a later such entry replaces an earlier one. If none
            // qualifies, the method still returns true with Branch and an empty grantData.
            if (!dataRights.Any(e => e.dataRightType == DOM.Admin.Contract.DataRightType.Branch))
            {
                foreach (DOM.Admin.Contract.DataRight r in dataRights)
                {
                    if (r.dataRightType == DOM.Admin.Contract.DataRightType.BranchType && r.typeList.Count > 0)
                    {
                        type = DOM.Admin.Contract.DataRightType.BranchType;
                        // Wraps each code in single quotes and doubles any quote inside it, with
                        // null read as empty, so the result reads as a SQL IN-list body: ["A",
                        // "O'B"] becomes 'A','O''B'.
                        List<string> s = r.typeList.Select(e => string.Format("'{0}'", (e ?? string.Empty).Replace("'", "''"))).ToList();
                        grantData = string.Join(",", s);
                    }
                    if (r.dataRightType == DOM.Admin.Contract.DataRightType.Area && r.typeList.Count > 0)
                    {
                        type = DOM.Admin.Contract.DataRightType.Area;
                        List<string> s = r.typeList.Select(e => string.Format("'{0}'", (e ?? string.Empty).Replace("'", "''"))).ToList();
                        grantData = string.Join(",", s);
                    }
                }
            }
            
            return true;
        }

        protected virtual void GetImportAfter(Dictionary<string, object> dicQueryParams, List<TDetailDTO> ret)
        {

        }
        /// <summary>
        /// Must be overridden by each subclass that supports import, since the base throws; it
        /// receives the item numbers to import along with the caller's operator and branch.
        /// </summary>
        protected virtual string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            throw new NotImplementedException("导入数据的SQL需要重写");
        }
        protected virtual List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            throw new NotImplementedException("导入数据的SQL条件需要重写");
        }
   

   

        /// <summary>
        /// Tries the trimmed code against item_no first, then item_subno, item_supcust and
        /// item_rem, returning the first DTO matched at the earliest field. A null itemNo throws,
        /// and null fields are skipped. For example, " 123 " matches a DTO whose item_no is "123"
        /// before any DTO whose subno is "123".
        /// </summary>
        protected virtual TDetailDTO GetFirstItem(string itemNo,List<TDetailDTO> items)
        {
           var ret= items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (ret != null)
            {
                return ret;
            }
           
            ret = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (ret != null)
            {
                return ret;
            }

            ret = items.FirstOrDefault(p => p.item_supcust != null && p.item_supcust.Trim() == itemNo.Trim());
            if (ret != null)
            {
                return ret;
            }

            ret = items.FirstOrDefault(p => p.item_rem != null && p.item_rem.Trim() == itemNo.Trim());
            if (ret != null)
            {
                return ret;
            }
            return null;
        }


        protected virtual void GetDetailsAfter(Dictionary<string, object> dicParams, List<TDetailDTO> dtos)
        {

        }
        /// <summary>
        /// Rejects an empty or null sheet number, a negative page index and a page size below one
        /// before building anything. The parameter sizes (8 for branch, 20 for sheet) bound the
        /// values sent to the SQL text from GetDetailsSqlString.
        /// </summary>
        protected virtual List<SqlParameter> GetDetailsParams(Dictionary<string, object> dicParams,
            string sheetNo,
            string branchNo,
            int? pageIndex,
            int? pageSize)
        {
            if (string.IsNullOrEmpty(sheetNo))
            { throw new ArgumentNullException("sheetNo"); }
            if (pageIndex.HasValue && pageIndex.Value < 0)
            { throw new ArgumentOutOfRangeException("pageIndex", string.Format(DATA.Message.ArgOutOfRange, ">=0")); }
            if (pageSize.HasValue && pageSize.Value <= 0)
            { throw new ArgumentOutOfRangeException("pageSize", string.Format(DATA.Message.ArgOutOfRange, ">0")); }

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // @p_branch_no is the branch used by the storage-place lookup in the detail query, not
            // the sheet's own branch, which the stock-cost join takes from the master row.
            sqlParams.Add(new SqlParameter("@p_branch_no", SqlDbType.VarChar, 8) { Value = branchNo });
            sqlParams.Add(new SqlParameter("@p_sheet_no", SqlDbType.VarChar, 20) { Value = sheetNo });
            sqlParams.Add(new SqlParameter("@p_pageIndex", SqlDbType.Int) { Value = pageIndex.Value });
            sqlParams.Add(new SqlParameter("@p_pageSize", SqlDbType.Int) { Value = pageSize.Value });
            return sqlParams;
        }

        /// <summary>
        /// Selects one row per detail line and barcode-quantity row of the sheet, joining item
        /// master data, stock cost, six property codes, colour, size, fabric, lining, a storage
        /// place and the matching line of a linked sheet. The caller's orderBy is appended as-is,
        /// so it must be a complete ORDER BY clause such as the one from CreateDetailDTOOrderBy.
        /// </summary>
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams,
            string sheetNo,
            string branchNo,
            string orderBy)
        {
            StringBuilder sqlBuilder = new StringBuilder();


            // Quantities come from t_im_sheet_barcode_qty via a left join, so an item with several
            // barcode rows appears once per barcode, and one with none appears once with zero
            // quantities. sub_amt is valid_price times qty, and tax_amt treats the price as
            // tax-inclusive: price 11.3, tax 0.13 and qty 10 give 11.3*0.13*10/1.13 = 13.0000. The
            // inner joins on item info, brand and class drop detail lines lacking any of them.
            // Apply1 picks one place per item at @p_branch_no, the one with the lowest status, and
            // the po_* columns come from the detail line of the sheet named by the master's
            // voucher_no for the same item. The text ends with a space so the appended clause
            // joins cleanly.
            sqlBuilder.Append(@"SELECT 
    1 AS [C1], 
    [Extent1].[flow_id] AS [flow_id], 
    [Extent1].[item_no] AS [item_no], 
    [Extent7].[item_name] AS [item_name], 
    [Extent7].[item_size] AS [item_size], 
    [Extent7].[item_subno] AS [item_subno], 
    [Extent7].[item_rem] AS [item_rem], 
    [Extent7].[item_supcust] AS [item_supcust], 
    CASE WHEN ( NOT (([Extent13].[type_no] IS NULL) AND ([Extent13].[code_id] IS NULL))) THEN [Extent13].[code_name] ELSE '' END AS [pro_code1], 
    CASE WHEN ( NOT (([Extent14].[type_no] IS NULL) AND ([Extent14].[code_id] IS NULL))) THEN [Extent14].[code_name] ELSE '' END AS [pro_code2], 
    CASE WHEN ( NOT (([Extent15].[type_no] IS NULL) AND ([Extent15].[code_id] IS NULL))) THEN [Extent15].[code_name] ELSE '' END AS [pro_code3], 
    CASE WHEN ( NOT (([Extent16].[type_no] IS NULL) AND ([Extent16].[code_id] IS NULL))) THEN [Extent16].[code_name] ELSE '' END AS [pro_code4], 
    CASE WHEN ( NOT (([Extent17].[type_no] IS NULL) AND ([Extent17].[code_id] IS NULL))) THEN [Extent17].[code_name] ELSE '' END AS [pro_code5], 
    CASE WHEN ( NOT (([Extent18].[type_no] IS NULL) AND ([Extent18].[code_id] IS NULL))) THEN [Extent18].[code_name] ELSE '' END AS [pro_code6], 
    CASE WHEN ([Extent12].[avg_cost] IS NULL) THEN cast(0 as decimal(18)) ELSE [Extent12].[avg_cost] END AS [cost_price], 
    [Extent7].[package_ratio] AS [package_ratio], 
   isnull([Extent1].[valid_price],0.0) AS [price], 
    [Extent7].[stock_type] AS [stock_type], 
    [Extent7].[purchase_spec] AS [purchase_spec], 
    [Extent7].[unit_no] AS [unit_no], 
    CASE WHEN ([Extent3].[flow_id] IS NULL) THEN cast(0 as decimal(18)) ELSE [Extent3].[qty] END AS [real_qty], 
    CASE WHEN ([Extent3].[flow_id] IS NULL) THEN cast(0 as decimal(18)) ELSE [Extent3].[qty2] END AS [order_qty], 
    [Extent1].[row_id] AS [row_id], 
    [Extent1].[sheet_no] AS [sheet_no], 
    [Extent1].[memo] AS [memo], 
    [Extent1].[sale_price] AS [sale_price], 
    (isnull([Extent1].[sale_price],0.00) *  
	(CASE WHEN ([Extent3].[flow_id] IS NULL) THEN cast(0 as decimal(18)) 
	WHEN [Extent3].[qty] IS NULL THEN 0 else [Extent3].[qty] end)) as sale_total,
    [Extent1].[send_qty] AS [send_qty], 
    (isnull([Extent1].[valid_price],0.00)  * (CASE WHEN ([Extent3].[flow_id] IS NULL) 
	THEN cast(0 as decimal(18)) WHEN ([Extent3].[qty] IS NULL)
	 THEN cast(0 as decimal(18)) ELSE [Extent3].[qty] END))
	  AS [sub_amt], 
    [Extent1].[tax] AS [tax], 
  	 tax_amt = round( isnull([Extent1].[valid_price],0.00) * isnull([Extent1].[tax],0.00) * isnull([Extent3].[qty],0.00) / (1+isnull([Extent1].[tax],0.00)),4 ),
    isnull([Extent1].[valid_price],0.00) AS [valid_price], 
    isnull([Apply1].[place_no],'') AS [place_no], 
    isnull([Apply1].[place_name],'') AS [place_name], 
    [Extent7].[product_area] AS [product_area], 
    [Extent10].[item_brandname] AS [item_brandname], 
    [Extent11].[item_clsname] AS [item_clsname], 
    [Extent3].[item_barcode] AS [item_barcode], 
    [Extent4].[color_id] AS [color_id], 
    [Extent4].[size_id] AS [size_id], 
    CASE WHEN ([Extent5].[color_id] IS NULL) THEN [Extent4].[color_id] ELSE [Extent5].[color_name] END AS [color_name], 
    CASE WHEN ([Extent6].[size_id] IS NULL) THEN [Extent4].[size_id] ELSE [Extent6].[size_name] END AS [size_name], 
    isnull(Extent6.sort_no,0) as sort_no,
    [Extent7].[lining_no] AS [lining_no], 
    [Extent7].[fabric_no] AS [fabric_no], 
    CASE WHEN ([Extent9].[lining_id] IS NULL) THEN '' ELSE [Extent9].[lining_name] END AS [lining_name], 
    CASE WHEN ([Extent8].[fabric_id] IS NULL) THEN '' ELSE [Extent8].[fabric_name] END AS [fabric_name], 
    [Extent7].[item_picture] AS [item_picture],
    po_large_qty = pd.large_qty ,
    po_real_qty = pd.real_qty ,
    po_send_qty = pd.send_qty ,
    po_price = pd.valid_price
    FROM                   [dbo].[t_pm_sheet_detail] AS [Extent1]
    INNER JOIN [dbo].[t_pm_sheet_master] AS [Extent2] ON [Extent1].[sheet_no] = [Extent2].[sheet_no]
    LEFT OUTER JOIN [dbo].[t_im_sheet_barcode_qty] AS [Extent3] ON (([Extent1].[sheet_no] = [Extent3].[sheet_no]) OR (([Extent1].[sheet_no] IS NULL) AND ([Extent3].[sheet_no] IS NULL))) AND (([Extent1].[item_no] = [Extent3].[item_no]) OR (([Extent1].[item_no] IS NULL) AND ([Extent3].[item_no] IS NULL)))
    LEFT JOIN [dbo].[t_bd_item_barcode] AS [Extent4] ON [Extent3].[item_barcode] = [Extent4].[item_barcode]
    LEFT JOIN [t_pm_sheet_detail] pd ON pd.sheet_no = [Extent2].voucher_no AND pd.item_no = Extent1.item_no
    LEFT OUTER JOIN [dbo].[t_bd_color_code] AS [Extent5] ON [Extent4].[color_id] = [Extent5].[color_id]
    LEFT OUTER JOIN [dbo].[t_bd_size_code] AS [Extent6] ON [Extent4].[size_id] = [Extent6].[size_id]
    INNER JOIN [dbo].[t_bd_item_info] AS [Extent7] ON [Extent1].[item_no] = [Extent7].[item_no]
    LEFT OUTER JOIN [dbo].[t_bd_fabric_code] AS [Extent8] ON [Extent7].[fabric_no] = [Extent8].[fabric_id]
    LEFT OUTER JOIN [dbo].[t_bd_lining_code] AS [Extent9] ON [Extent7].[lining_no] = [Extent9].[lining_id]
    INNER JOIN [dbo].[t_bd_item_brand] AS [Extent10] ON [Extent7].[item_brand] = [Extent10].[item_brand]
    INNER JOIN [dbo].[t_bd_item_cls] AS [Extent11] ON [Extent7].[item_clsno] = [Extent11].[item_clsno]
    LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent12] ON ([Extent1].[item_no] = [Extent12].[item_no]) AND ([Extent2].[branch_no] = [Extent12].[branch_no])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent13] ON ('S1' = [Extent13].[type_no]) AND ([Extent7].[pro_code1] = [Extent13].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent14] ON ('S2' = [Extent14].[type_no]) AND ([Extent7].[pro_code2] = [Extent14].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent15] ON ('S3' = [Extent15].[type_no]) AND ([Extent7].[pro_code3] = [Extent15].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent16] ON ('S4' = [Extent16].[type_no]) AND ([Extent7].[pro_code4] = [Extent16].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent17] ON ('S5' = [Extent17].[type_no]) AND ([Extent7].[pro_code5] = [Extent17].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent18] ON ('S6' = [Extent18].[type_no]) AND ([Extent7].[pro_code6] = [Extent18].[code_id])
    LEFT OUTER JOIN  (SELECT [Limit1].[item_no] AS [item_no1], [Limit1].[place_no] AS [place_no], [Limit1].[place_name] AS [place_name]
        FROM   (SELECT 
           @p_branch_no AS [p__linq__1], 
            [Distinct1].[item_no] AS [item_no]
            FROM ( SELECT DISTINCT 
                [Extent19].[item_no] AS [item_no]
                FROM  [dbo].[t_im_stock_target] AS [Extent19]
                INNER JOIN [dbo].[t_bd_item_place] AS [Extent20] ON [Extent19].[place_no] = [Extent20].[place_no]
                WHERE (([Extent19].[branch_no] =@p_branch_no) AND ( NOT ([Extent19].[branch_no] IS NULL OR @p_branch_no IS NULL))) OR (([Extent19].[branch_no] IS NULL) AND (@p_branch_no IS NULL))
            )  AS [Distinct1] ) AS [Project2]
        OUTER APPLY  (SELECT TOP (1) [Project3].[item_no] AS [item_no], [Project3].[place_no] AS [place_no], [Project3].[place_name] AS [place_name]
            FROM ( SELECT 
                [Extent21].[item_no] AS [item_no], 
                [Extent22].[place_no] AS [place_no], 
                [Extent22].[place_name] AS [place_name], 
                [Extent22].[status] AS [status]
                FROM  [dbo].[t_im_stock_target] AS [Extent21]
                INNER JOIN [dbo].[t_bd_item_place] AS [Extent22] ON [Extent21].[place_no] = [Extent22].[place_no]
                WHERE ((([Extent21].[branch_no] =@p_branch_no) AND ( NOT ([Extent21].[branch_no] IS NULL OR   @p_branch_no IS NULL))) OR (([Extent21].[branch_no] IS NULL) AND (@p_branch_no IS NULL))) AND (([Project2].[item_no] = [Extent21].[item_no]) OR (([Project2].[item_no] IS NULL) AND ([Extent21].[item_no] IS NULL)))
            )  AS [Project3]
            ORDER BY [Project3].[status] ASC ) AS [Limit1] ) AS [Apply1] ON ([Extent1].[item_no] = [Apply1].[item_no1]) OR (([Extent1].[item_no] IS NULL) AND ([Apply1].[item_no1] IS NULL))
    WHERE [Extent1].[sheet_no] = @p_sheet_no ");


            if (!string.IsNullOrEmpty(orderBy))
            {
                sqlBuilder.Append(orderBy);
            }
            else
            {
                // Falls back to detail row order so paged reads stay stable when no ordering is
                // given.
                sqlBuilder.Append(" ORDER BY Extent1.row_id");
            }

            return sqlBuilder.ToString();
        }
        /// <summary>
        /// Maps a DTO column name to a qualified column in the detail query's aliases and adds the
        /// direction. For example, ("item_barcode", false) gives "order by Extent4.item_barcode
        /// desc", and an empty order gives "order by Extent1.row_id asc".
        /// </summary>
        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string s = string.Empty;
            string col = string.Empty;
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    // These names have no matching column in the query, so they sort by row order
                    // instead.
                    case "row_id":
                    case "size_group":
                    case "difference_price":
                    case "avg_rate":
                    case "untaxed_income":
                        col = "Extent1.row_id";
                        break;
                    case "flow_id":
                        col = "Extent1.flow_id";
                        break;
                    case "sheet_no":
                        col = "Extent1.sheet_no";
                        break;
                    case "item_no":
                        col = "Extent1.item_no";
                        break;
                    case "item_barcode":
                        col = "Extent4.item_barcode";
                        break;
                    case "item_clsname":
                        col = "Extent11.item_clsname";
                        break;
                    case "item_brandname":
                        col = "Extent10.item_brandname";
                        break;
                    case "color_id":
                        col = "Extent4.color_id";
                        break;
                    case "size_id":
                        col = "Extent4.size_id";
                        break;
                    default:
                        // Any other name is used only if it contains nothing but letters, digits,
                        // underscores, dots and square brackets. "Extent7.item_name" passes as-is,
                        // while anything with spaces, commas or semicolons falls back to
                        // Extent1.row_id.
                        col = Regex.IsMatch(order, @"^[A-Za-z0-9_\.\[\]]+$") ? order : "Extent1.row_id";
                        break;
                }
            }
            // The result has no leading space, which relies on the detail query text ending in a
            // space before it is appended.
            s = string.Format("order by {0} {1}", col, asc ? "asc" : "desc");
            return s;
        }
    }
}
