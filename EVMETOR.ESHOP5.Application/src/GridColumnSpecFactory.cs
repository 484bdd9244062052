/*
 * Picks the column-spec object for a grid from two strings. The grid flag selects a family, and
 * for several families the sheet type then selects the concrete class. A sheet type of
 * "RptWProfitAnalysis" overrides whatever flag was passed. Every call builds a new instance, and
 * nothing is cached between calls. The result is null whenever no flag and sheet type pair
 * matches, so callers must handle a missing spec.
 */
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Application.Wsm;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// GridColumnSpec工厂类，创建GridColumnSpec实体对象
    /// </summary>
    public class GridColumnSpecFactory
    {
        /// <summary>
        /// 创建GridColumnSpec对象
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="sheetType"></param>
        /// <returns></returns>
        public static IGridColumnSpec CreateGridColumnSpec( string gridFlag, string sheetType )
        {
            // Stays null when nothing matches. A null flag also matches no case, since the switch
            // has no default branch.
            IGridColumnSpec gridColumnSpec = null;
            // This is checked before the switch so it beats any flag. For example, flag "SOGrid"
            // with sheet type "RptWProfitAnalysis" yields RptWProfitAnalysisColumnSpec, not
            // SOGridColumnSpec.
            if( sheetType == "RptWProfitAnalysis" )
            {
                gridFlag = "RptWProfitAnalysis";
            }
            switch( gridFlag )
            {
                case "AuditCenter":
                    // The first set of sheet types gets the supply-info spec and the second set
                    // gets the customer-info spec. Any other sheet type, such as "TO", leaves the
                    // result null.
                    if( sheetType == "PO" || sheetType == "PI" || sheetType == "RO" || sheetType == "CP" || sheetType == "DX" || sheetType == "FG" || sheetType == "LY" )
                    {
                        gridColumnSpec = new AuditCenterSupplyInfoGridColumnSpec();
                    }
                    else if( sheetType == "FC" || sheetType == "RP" || sheetType == "SO" || sheetType == "RI" )
                    {
                        gridColumnSpec = new AuditCenterCustomerInfoGridColumnSpec();
                    }
                    break;
                case "BaseSelectSheetNo":
                    // String comparisons here are ordinal and case-sensitive, so "pi" matches
                    // nothing. Each sheet type appears in only one branch, so the order of the
                    // chain does not change the result. "RORT" shares the PI spec with "PI", "PO"
                    // and "YX".
                    if( sheetType == "PI" || sheetType == "PO" || sheetType == "YX" || sheetType == "RORT" )
                    {
                        gridColumnSpec = new PISelectSheetNoGridColumnSpec();
                        break;
                    }
                    else if( sheetType == "ROPI" )
                    {
                        gridColumnSpec = new ROPISelectSheetNoGridColumnSpec();
                        break;
                    }
                    else if( sheetType == "RODI" )
                    {
                        gridColumnSpec = new RODISelectSheetNoGridColumnSpec();
                        break;
                    }
                    else if(sheetType == "DY")
                    {
                        gridColumnSpec = new DOSelectDYSheetNoGridColumnSpec();
                        break;
                    }
                    else if( sheetType == "SO" || sheetType == "RI" )
                    {
                        gridColumnSpec = new SOSelectSheetNoGridColumnSpec();
                        break;
                    }
                    else if( sheetType == "WO" )
                    {
                        gridColumnSpec = new SOSelectSheetNoGridColumnWO();
                        break;
                    }
                    else if( sheetType == "DI" )
                    {
                        gridColumnSpec = new DISelectSheetNoGridColumnSpec();
                        break;
                    }
                    else if( sheetType == "DO" || sheetType == "MD" )
                    {
                        // "DO" and "MD" reuse the DI spec class but pass the sheet type to its
                        // constructor, while plain "DI" uses the parameterless constructor.
                        gridColumnSpec = new DISelectSheetNoGridColumnSpec( sheetType );
                        break;
                    }
                    else if( sheetType == "CR" )
                    {
                        gridColumnSpec = new CRSelectYPSheetNoGridColumnSpec();
                        break;
                    }
                    else if( sheetType == "CS" )
                    {
                        gridColumnSpec = new CSSelectCSItemsGridColumnSpec();
                        break;
                    }
                    else if( sheetType == "TO" )
                    {
                        gridColumnSpec = new TOSelectSheetNoGridColumnSpec();
                        break;
                    }
                    else if( sheetType == "TI" )
                    {
                        gridColumnSpec = new TISelectSheetNoGridColumnSpec();
                        break;
                    }
                    else if( sheetType == "TN" )
                    {
                        gridColumnSpec = new TNSelectSheetNoGridColumnSpec();
                        break;
                    }
                    else if( sheetType == "WORD" )
                    {
                        // Unlike the other branches, this one has no break of its own. It relies
                        // on the break after the chain, which also ends unmatched sheet types with
                        // a null result.
                        gridColumnSpec = new BaseSelectSheetNoGridColumnSpec( sheetType );
                    }
                    break;
                case "SOGrid":
                    gridColumnSpec = new SOGridColumnSpec();
                    break;
                case "TAQueryGrid":
                    gridColumnSpec = new TAQueryGridColumnSpec();
                    break;
                case "BaseSelectPayWayGrid":
                    // Only "JK" produces the pay-way spec, and any other sheet type returns null
                    // for this flag.
                    if( sheetType == "JK" )
                    {
                        gridColumnSpec = new BaseSelectPayWayGridColumnSpec();
                    }
                    break;
                case "RptSaleManPlanAnalysis":
                    gridColumnSpec = new RptSaleManPlanAnalysisColumnSpec();
                    break;
                case "LYGrid":
                    gridColumnSpec = new LYGridColumnSpec();
                    break;
                case "DXGrid":
                    // "DXGrid" is given the same LYGridColumnSpec class as "LYGrid".
                    gridColumnSpec = new LYGridColumnSpec();
                    break;
                case "RptWProfitAnalysis":
                    gridColumnSpec = new RptWProfitAnalysisColumnSpec();
                    break;
                case "RptSaleAnalysisItem":
                    gridColumnSpec = new RptSaleAnalysisItemGridColumnSpec();
                    break;
                case "RptSaleAnalysisItemNoGroup":
                    // Both item-analysis flags share one spec class.
                    gridColumnSpec = new RptSaleAnalysisItemGridColumnSpec();
                    break;
            }
            // May be null, as described above.
            return gridColumnSpec;
        }
    }
}
