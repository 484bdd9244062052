/*
 * Maps a grid flag string, and for a few flags a second sheet-type string, to a newly built
 * IGridColumnCtrl instance drawn from several sub-namespaces (Pur, Bas, DCM, Stm, Wsm, Fim, Rpt,
 * Rtm, Prc, Vip, Cloth.Query, WeiXin and others). A single static method holds all the logic and
 * keeps no state between calls, so every call constructs a fresh object and nothing is cached or
 * shared. sheetType is read only in the SelectItemGrid, BaseSelectSheetNo and PXGrid branches and
 * is ignored for every other flag. Any flag or sheet type that no branch recognises leaves the
 * result null.
 */
namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 单列授权
    /// </summary>
    public class GridColumnGrantCtrlFactory
    {
        /// <summary>
        /// Returns a new column-control object chosen by gridFlag, or null when nothing matches.
        /// For example, gridFlag "POGrid" yields a Pur.POGridColumnCtrl whatever sheetType holds,
        /// while gridFlag "Unknown" returns null. Because C# rejects duplicate case labels at
        /// compile time, each flag string reaches at most one branch; adding a flag that is already
        /// listed elsewhere in this switch will not compile, so search the switch before adding
        /// one.
        /// </summary>
        public static IGridColumnCtrl CreateGridColumnCtrl(string gridFlag,string sheetType)
        {
	
			// Starting from null is what makes an unmatched flag, or an unmatched sheetType inside
			// the nested tests, come back as null: no branch assigns a fallback and there is no
			// default section.
			IGridColumnCtrl ctrl = null;
            // A C# string switch compares ordinally and case-sensitively, so "pogrid" or "POGrid "
            // with a trailing space match nothing. A null gridFlag also matches no label here,
            // since there is no case null, and the method returns null instead of throwing. Case
            // sections can appear in any order because labels are unique, so where a flag sits in
            // the list has no effect on which branch runs.
            switch (gridFlag)
            {
				// Most branches call a parameterless constructor, so the object built does not
				// learn which flag selected it; only the branches that pass gridFlag hand that
				// value on.
				case "POGrid"://订单
               		ctrl = new Pur.POGridColumnCtrl();
                    break;
				case "POQueryGrid"://订单查询
               		ctrl = new Pur.POQueryGridColumnCtrl();
                    break;
				case "PIGrid"://进货
               		ctrl = new Pur.PIGridColumnCtrl();
                    break;
				case "PIQueryGrid"://进货查询
               		ctrl = new Pur.PIQueryGridColumnCtrl();
                    break;
				case "RptPurchaseDetailQuery"://订单/进货明细查询
					ctrl = new Pur.RptPurchaseDetailQueryGridColumnCtrl();
					break;
				case "RptPurAnalysis"://进货毛利情况分析
					ctrl = new Pur.RptPurAnalysisGridColumnCtrl();
					break;

				// Six stacked labels share one section, which C# allows because the empty labels
				// fall straight through to the statements below. The constructor is handed
				// gridFlag itself, so one class serves all six and still receives the exact flag,
				// e.g. "RptArrivalRateBrand".
				case "RptArrivalRateSheet":
				case "RptArrivalRateSupply":
				case "RptArrivalRateClass":
				case "RptArrivalRateBrand":
				case "RptArrivalRateItem":
				case "RptArrivalRateBarcode":
					ctrl = new Pur.RptArrivalRateGridColumnCtrl(gridFlag);
					break;
				// This and the next branch build two separate classes, one per flag, rather than
				// one class that receives the flag.
				case "ROGrid"://退货
               		ctrl = new Pur.ROGridColumnCtrl();
                    break;
				case "ROQueryGrid"://退货查询
               		ctrl = new Pur.ROQueryGridColumnCtrl();
                    break;
				case "PurOrderStatus"://采购订单执行情况查询
					ctrl = new Pur.PurOrderStatusGridColumnCtrl();
					break;
				case "PurOrderStatusSummary"://采购订单执行情况查询汇总
					ctrl = new Pur.PurOrderStatusSummaryGridColumnCtrl();
					break;
				
				// As with the arrival-rate group, the four flags share a class whose constructor
				// receives gridFlag, so the requested variant is passed through unchanged.
				case "RptPurchaseROItemQueryItem":
				case "RptPurchaseROItemQueryClass":
				case "RptPurchaseROItemQueryBrand":
				case "RptPurchaseROItemQuerySupply"://订单进货退货商品汇总查询
					ctrl = new Pur.RptPurchaseROQueryItemGridColumnCtrl(gridFlag);
					break;
				case "RptCostExceptionQuery"://成本异动查询
					// Branches are grouped loosely by topic, not by namespace: this Bas class sits
					// among Pur cases, and the order has no bearing on matching.
					ctrl = new Bas.RptCostExceptionQueryGridColumnCtrl();
					break;				
				// Each flag in this DCM run pairs with its own class; a flag ending in QueryGrid
				// and the matching Grid flag produce two distinct types, e.g. "DOGrid" gives
				// DCM.DOGridColumnCtrl and "DOQueryGrid" gives DCM.DOQueryGridColumnCtrl.
				case "DYGrid"://配送预约单
               		ctrl = new DCM.DYGridColumnCtrl();
                    break;
				case "DYQueryGrid"://配送预约单查询
               		ctrl = new DCM.DYQueryGridColumnCtrl();
                    break;
				case "APQueryGrid"://配送拣货查询
               		ctrl = new DCM.APQueryGridColumnCtrl();
                    break;
				case "APGrid"://配送拣货
               		ctrl = new DCM.APGridColumnCtrl();
                    break;
				case "DOQueryGrid"://配送出货查询
               		ctrl = new DCM.DOQueryGridColumnCtrl();
                    break;
				case "DOGrid"://配送出货
               		ctrl = new DCM.DOGridColumnCtrl();
                    break;
				case "TYQueryGrid"://配送预约调拨单查询
               		ctrl = new DCM.TYQueryGridColumnCtrl();
                    break;
				case "TYGrid"://配送预约调拨单
               		ctrl = new DCM.TYGridColumnCtrl();
                    break;
				case "TOQueryGrid"://配送调拨拣货查询
               		ctrl = new DCM.TOQueryGridColumnCtrl();
                    break;
				case "TOGrid"://配送调拨拣货
               		ctrl = new DCM.TOGridColumnCtrl();
                    break;
				case "DIQueryGrid"://配送入库查询
               		ctrl = new DCM.DIQueryGridColumnCtrl();
                    break;
				case "DIGrid"://配送入库
               		ctrl = new DCM.DIGridColumnCtrl();
                    break;
				case "TIQueryGrid"://配送调拨入库查询
               		ctrl = new DCM.TIQueryGridColumnCtrl();
                    break;
				case "TIGrid"://配送调拨入库
               		ctrl = new DCM.TIGridColumnCtrl();
                    break;
				case "TAQueryGrid"://配送调拨分拣查询
               		ctrl = new DCM.TAQueryGridColumnCtrl();
                    break;
				case "TAGrid"://配送调拨分拣
               		ctrl = new DCM.TAGridColumnCtrl();
                    break;
				case "TNQueryGrid"://配送调拨出货查询
               		ctrl = new DCM.TNQueryGridColumnCtrl();
                    break;
				case "TNGrid"://配送调拨出货
               		ctrl = new DCM.TNGridColumnCtrl();
                    break;
				case "TCQueryGrid"://配送调拨中转查询
               		ctrl = new DCM.TCQueryGridColumnCtrl();
                    break;
				case "TCGrid"://配送调拨中转
               		ctrl = new DCM.TCGridColumnCtrl();
                    break;
				case "CHGrid"://加工单
               		ctrl = new DCM.CHGridColumnCtrl();
                    break;
				// The Stm run follows the same one-flag-one-class pattern with parameterless
				// constructors.
				case "OOQueryGrid"://其他出库查询
               		ctrl = new Stm.OOQueryGridColumnCtrl();
                    break;
				case "OOGrid"://其他出库
               		ctrl = new Stm.OOGridColumnCtrl();
                    break;
				case "IOQueryGrid"://其他入库查询
               		ctrl = new Stm.IOQueryGridColumnCtrl();
                    break;
				case "IOGrid"://其他入库
               		ctrl = new Stm.IOGridColumnCtrl();
                    break;
				case "CSQueryGrid"://门店店内调整查询
               		ctrl = new Stm.CSQueryGridColumnCtrl();
                    break;
				case "CSGrid"://门店店内调整
               		ctrl = new Stm.CSGridColumnCtrl();
                    break;
				case "CRQueryGrid"://配送库存调整查询
               		ctrl = new Stm.CRQueryGridColumnCtrl();
                    break;
				case "CRGrid"://配送库存调整
               		ctrl = new Stm.CRGridColumnCtrl();
                    break;			
				case "PDQueryGrid"://盘点单查询
               		ctrl = new Stm.PDQueryGridColumnCtrl();
                    break;
				case "PDGrid"://盘点单
               		ctrl = new Stm.PDGridColumnCtrl();
                    break;	
				// "PFGrid" as a gridFlag yields a Pur class, whereas sheetType "PF" under
				// "SelectItemGrid" below yields a Bas class; the two strings are read in different
				// places and lead to unrelated types.
				case "PFGrid"://定价调价单
               		ctrl = new Pur.PFGridColumnCtrl();
                    break;				
				case "PurItemSummaryGrid"://商品进货汇总查询
					ctrl = new Pur.PurSummaryRptItemGridColumnCtrl();
					break;
				
				// Here sheetType, not gridFlag, picks the class through an if/else-if chain tested
				// top to bottom. The == operator on strings is null-safe, so a null sheetType
				// fails every test without throwing and ctrl stays null.
				case "SelectItemGrid":
					// Example: sheetType "RT" fails the "PO" test, matches the second test, and
					// produces Pur.PISelectItemGridColumnCtrl; sheetType "KB" falls through to the
					// last test and produces Bas.PFSelectItemGridColumnCtrl; sheetType "ZZ"
					// matches no test and the method returns null.
					if (sheetType == "PO")
						ctrl = new Pur.POSelectItemGridColumnCtrl();
                    else if (sheetType == "PI" || sheetType == "RO" || sheetType == "RT")
                        ctrl = new Pur.PISelectItemGridColumnCtrl();
                    else if (sheetType == "DO" || sheetType == "DI" || sheetType == "DY" || sheetType == "AP")
                        ctrl = new DCM.DOSelectItemGridColumnCtrl();
                    else if (sheetType == "OO" || sheetType == "IO" || sheetType == "CR" || sheetType == "YP")
                        ctrl = new Stm.OOSelectItemGridColumnCtrl();
                    else if (sheetType == "SS" || sheetType == "SO" || sheetType == "RI")
                        ctrl = new Wsm.SSSelectItemGridColumnCtrl();
                    else if (sheetType == "PX")
                        ctrl = new Bas.PXSelectItemGridColumnCtrl();
                    else if (sheetType == "PF" || sheetType == "KB")
                        ctrl = new Bas.PFSelectItemGridColumnCtrl();
					// This break is reached whether or not a sheetType test matched, so an
					// unlisted sheetType ends the method with null instead of falling into another
					// case.
					break;	
				case "SSQueryGrid"://销售单查询
               		ctrl = new Wsm.SSQueryGridColumnCtrl();
                    break;
				case "SSGrid"://销售单
               		ctrl = new Wsm.SSGridColumnCtrl();
                    break;
				case "SOQueryGrid"://销售订单查询
               		ctrl = new Wsm.SOQueryGridColumnCtrl();
                    break;
				case "SOGrid"://销售订单
               		ctrl = new Wsm.SOGridColumnCtrl();
                    break;
				case "RIQueryGrid"://销售退货查询
               		ctrl = new Wsm.RIQueryGridColumnCtrl();
                    break;
				// A Fim class placed among Wsm cases; moving it would change nothing because case
				// order does not affect matching.
				case "RCQueryGrid"://账龄查询
					ctrl = new Fim.RCQueryGridColumnCtrl();
					break;
					
				
				case "RIGrid"://销售退货
               		ctrl = new Wsm.RIGridColumnCtrl();
                    break;
				case "YPGrid"://预盘单
               		ctrl = new Stm.YPGridColumnCtrl();
                    break;
				
				// The three flags build the same parameterless class, so the returned objects are
				// indistinguishable by construction; any difference between these reports must
				// come from outside this method.
				case "RptStockRateItem":   
				case "RptStockRateClass":
				case "RptStockRateItemAllBranch":
					ctrl = new Rpt.RptStockRateItemGridColumnCtrl(); 
					break;
				// Five flags share one parameterless class, and "RptSaleSummaryDateProfit" in its
				// own section below builds that same class too, so six flags end in identical
				// objects.
				case "RptSaleSummaryBranch":
				case "RptSaleSummaryItem":
				case "RptSaleSummaryClass"://毛利与销售毛利分析
				case "RptSaleSummaryBrand"://毛利与销售毛利分析
				case "RptSaleSummaryBigClass"://毛利与销售毛利分析
					ctrl = new Rpt.RptSaleSummaryGridColumnCtrl();
					break;
				case "RptBranchSaleSummaryItem":
				case "RptBranchSaleSummaryClass":
				case "RptBranchSaleSummaryBrand":
					ctrl = new Rpt.RptBranchSaleSummaryGridColumnCtrl();
					break;	
				// Kept as a separate section, yet it constructs exactly what the group above
				// constructs; merging the label into that group would not change the result.
				case "RptSaleSummaryDateProfit":					
					ctrl = new Rpt.RptSaleSummaryGridColumnCtrl();
					break;
				case "RptSalesDayAnalysisBranch"://分店销售日期分析
					ctrl = new Rpt.RptSalesDayAnalysisGridColumnCtrl();
					break;
				case "RptSalesMonthAnalysisBranch"://月统计
					ctrl = new Rpt.RptSalesMonthAnalysisGridColumnCtrl();
					break;
				case "RptDaysumAnalysis"://日统计
					ctrl = new Rpt.RptDaysumAnalysisGridColumnCtrl();
					break;
				case "RptDaysumAnalysisGroupByItem"://日统计
					ctrl = new Rpt.RptDaysumAnalysisGroupByItemGridColumnCtrl();
					break;
				case "RptWeeksumAnalysis"://周统计
					ctrl = new Rpt.RptWeeksumAnalysisGridColumnCtrl();
					break;
				case "RptHistoricalStock":
					ctrl = new Rpt.RptHistoricalStockGridColumnCtrl();
					break;
				// All five transfer-profit flags share one parameterless class; the flag is not
				// passed on.
				case "RptTransferProfitBrand"://配销流向毛利表
				case "RptTransferProfitBranch"://配销流向毛利表
				case "RptTransferProfitItem"://配销流向毛利表
				case "RptTransferProfitBranchItem"://配销流向毛利表
				case "RptTransferProfitClass"://配销流向毛利表
					ctrl = new Rpt.RptTransferProfitGridColumnCtrl();
					break;
				case "RptSamePeriodComparativeBrand":
				case "RptSamePeriodComparativeBranch":
				case "RptSamePeriodComparativeItem":
				case "RptSamePeriodComparativeClass"://同比分析
					ctrl = new Rpt.RptSamePeriodComparativeGridColumnCtrl();
					break;
				case "RptBranchSaleReport":
					ctrl = new Rpt.RptBranchSaleReportGridColumnCtrl();
					break;
				case "RptBranchSalePeopleAnalysis":
					ctrl = new Rpt.RptBranchSalePeopleAnalysisGridColumnCtrl();
					break;
				// The Rtm sale-analysis cases split into many classes; flags ending in NoGroup or
				// NoBranch get their own classes rather than sharing with the base flag.
				case "RptSaleAnalysisItem":
					ctrl = new Rtm.RptSaleAnalysisItemColumnCtrl();
					break;
				case "RptSaleAnalysisBarcode":
				    ctrl = new Rtm.RptSaleAnalysisBarcodeColumnCtrl();
					break;
				case "RptSaleAnalysisBarcodeNoBranch":
				    ctrl = new Rtm.RptSaleAnalysisBarcodeNoBranchColumnCtrl();
					break;
				// Six flags, including the bare "RptSalelessnessAnalysis", reach the same
				// parameterless class.
				case "RptSalelessnessAnalysis":
				case "RptSalelessnessAnalysisGoods":
				case "RptSalelessnessAnalysisBarcode"://滞销分析
				case "RptSalelessnessAnalysisClass"://滞销分析
				case "RptSalelessnessAnalysisBrand"://滞销分析
				case "RptSalelessnessAnalysisBranch"://滞销分析
					ctrl = new Rpt.RptSalelessnessAnalysisColumnCtrl();
					break;
				case "RptSaleAnalysisItemNoGroup":
				    ctrl = new Rtm.RptSaleAnalysisItemNoGroupGridColumnCtrl();
					break;
				// "RptSaleAnalysisCounter" shares the class chosen for "RptSaleAnalysisClass".
				case "RptSaleAnalysisClass":
				case "RptSaleAnalysisCounter":
				    ctrl = new Rtm.RptSaleAnalysisClassColumnCtrl();
					break;
				case "RptSaleAnalysisClassNoGroup":
				    ctrl = new Rtm.RptSaleAnalysisClassNoGroupGridColumnCtrl();
					break;
				case "RptSaleAnalysisBrand":
				    ctrl = new Rtm.RptSaleAnalysisBrandColumnCtrl();
					break;
				case "RptSaleAnalysisItemNoBranch":
				    ctrl = new Rtm.RptSaleAnalysisItemNoBranchColumnCtrl();
					break;
                // Six flags, both with and without the Group suffix, share one class; unlike the
                // NoGroup split above, the Group and plain variants here are not separated.
                case "RptSaleAnalysisBigClass":
				case "RptSaleAnalysisMidClass":
				case "RptSaleAnalysisSmallClass":
                case "RptSaleAnalysisBigClassGroup"://没有考虑尺码情况下的销售汇总
                case "RptSaleAnalysisMidClassGroup":
                case "RptSaleAnalysisSmallClassGroup":
					ctrl = new Rtm.RptSaleAnalysisClassLColumnCtrl();
					break;
				case "RptBadsaleItem"://滞销分析表
				case "RptBadSaleItemWh"://仓库滞销分析表
					ctrl = new Rpt.RptBadsaleItemGridColumnCtrl ();
					break;
				case "RptNewItemSaleSummary"://新品销售
					ctrl = new Rpt.RptNewItemSaleSummaryGridColumnCtrl();
					break;
				case "RptSupplierSaleRankingSum"://供应商销售排行 
				case "RptSupplierSaleRankingTop":
					ctrl = new Rpt.RptSupplierSaleRankingGridColumnCtrl();
					break;

				// A Fim class selected by a single flag.
				case "RptSupplierFundsQueryAccountsPayableSummary"://供应商资金查询
					ctrl = new Fim.RptSupplierFundsQueryAccountsPayableSummaryGridColumnCtrl();
					break;
				// Five flags share one Wsm class that receives gridFlag, so a summary-level flag
				// and "RptWholesaleItemClsQueryDetail" both reach it and stay distinguishable.
				case "RptWholesaleItemClsQueryItemSummary":
				case "RptWholesaleItemClsQueryClsSummary":
				case "RptWholesaleItemClsQueryBrandSummary":
				case "RptWholesaleItemClsQuerySheetSummary":
				case "RptWholesaleItemClsQueryDetail":
					ctrl = new Wsm.RptWholesaleItemClsQueryItemSummaryGridColumnCtrl(gridFlag);
					break;
				case "RptWholesaleProfitItemSummary":
					ctrl = new Wsm.RptWholesaleProfitItemSummaryGridColumnCtrl();
					break;
				case "RptWholesaleProfitCustSummary":
					ctrl = new Wsm.RptWholesaleProfitCustSummaryGridColumnCtrl();
					break;
				case "RptTryStockQueryStockSummary":
					ctrl = new DCM.RptTryStockQueryStockSummaryGridColumnCtrl();
					break;
				// This flag and "RptStockAdjustQuerySumGroup" in the next section build the same
				// parameterless class, so the two produce identical objects.
				case "RptStockAdjustQuerySum":
					ctrl = new Stm.RptStockAdjustQuerySumGridColumnCtrl();
					break;
				case "RptStockAdjustQuerySumGroup":
					ctrl = new Stm.RptStockAdjustQuerySumGridColumnCtrl();
					break;
				case "RptStockAdjustQueryTop":
					ctrl = new Stm.RptStockAdjustQueryTopGridColumnCtrl();
					break;
				case "RptCostPriceChangeQuery":
					ctrl = new Stm.RptCostPriceChangeQueryGridColumnCtrl();
					break;
				case "RptTryStockQueryItemStockSummary":
					ctrl = new DCM.RptTryStockQueryItemStockSummaryGridColumnCtrl();
					break;
				// The history flag "RptSaleFlowHis" shares the class used for "RptSaleFlow".
				case "RptSaleFlow":
				case "RptSaleFlowHis":
				    ctrl = new Rtm.RptSaleFlowColumnCtrl();
					break;
				case "RptSaleFlowNoGroup":
				    ctrl = new Rtm.RptSaleFlowNoGroupColumnCtrl();
					break;
                // Four flags share one Stm class; the Brand and Det flags each get their own Stm
                // class, and the Stock flag below is served from Rtm instead.
                case "RptPDSheetAnalysisItem":
                case "RptPDSheetAnalysisWS":
                case "RptPDSheetAnalysisBranch":
                case "RptPDSheetAnalysisCls"://盘点差异分析
                    ctrl = new Stm.RptPDSheetAnalysisItemGridColumnCtrl();
                    break;
                case "RptPDSheetAnalysisBrand":
                    ctrl = new Stm.RptPDSheetAnalysisBrandGridColumnCtrl();
                    break;
                case "RptPDSheetAnalysisDet":
                    ctrl = new Stm.RptPDSheetAnalysisRetGridColumnCtrl();
                    break;
                case "RptPDSheetAnalysisStock":
                    ctrl = new Rtm.RptPDSheetAnalysisStockColumnCtrl();
                    break;
				case "RptSSItemQuery"://销售报表查询
					ctrl = new Wsm.RptSSItemQueryGridColumnCtrl();
					break;
				case "RptSaleClsSummary"://销售类别汇总
					ctrl = new Rpt.RptSaleClsSummaryGridColumnCtrl();
					break;
				case "RptTrySaleQueryItemSummaryIncludeBranch"://商品试销报表
					ctrl = new DCM.RptTrySaleQueryItemSummaryIncludeBranchGridColumnCtrl();
					break;
				case "RptTrySaleQueryItemSummaryNotIncludeBranch"://商品试销报表
					ctrl = new DCM.RptTrySaleQueryItemSummaryNotIncludeBranchGridColumnCtrl();
					break;
				// Fourteen flags share one class whose constructor receives gridFlag, the largest
				// such group; a new stock-query variant only needs another label here if that
				// class already accepts the new flag.
				case "RptStockQueryWS":
				case "RptStockQueryItem":
				case "RptStockQueryWSNoneSubSum":
				case "RptStockQueryWSItemSubnoSum":
				case "RptStockQueryClass":
				case "RptStockQueryBigClass":
				case "RptStockQueryBrand":
				case "RptStockQueryBranch":
				case "RptStockQuerySupply":
				case "RptStockQueryBarcode":
				case "RptStockQueryBarcodeGroup":
				case "RptStockQuerySeason":
				case "RptStockQueryPriceFeature":
				case "RptStockQueryAge":
					ctrl = new Stm.RptStockQueryGridColumnCtrl(gridFlag);
					break;
				// Four routing-stock flags share a class that is handed gridFlag.
				case "RptRoutingStockQueryGroup":
				case "RptRoutingStockQueryPO":
				case "RptRoutingStockQueryDO":
				case "RptRoutingStockQuerySS":
					ctrl = new Stm.RptRoutingStockQueryGridColumnCtrl(gridFlag);
					break;
				case "RptStockWarning":
					ctrl = new Wsm.RptStockWarningGridColumnCtrl();
					break;
				case "RptPromotionSumQuery"://促销活动汇总查询
					ctrl = new Prc.RptPromotionSumQueryGridColumnCtrl();
					break;
				case "RptPriceChangeQuery"://调价查询
					ctrl = new Bas.RptPriceChangeQueryGridColumnCtrl();
					break;
				case "RptPriceChangeDiffQuery"://调价查询
					ctrl = new Bas.RptPriceChangeDiffQueryGridColumnCtrl();
					break;
				case "RptItemNoSupcust"://商品-供应商货号查询
					ctrl = new Wsm.RptItemNoSupcustGridColumnCtrl();
					break;
				case "RptItemNoBusiness"://商品-业务伙伴货号查询
					ctrl = new Wsm.RptItemNoBusinessGridColumnCtrl();
					break;
				case "RptPromotionPlanQuery"://促销方案查询
					ctrl = new Prc.RptPromotionPlanQueryGridColumnCtrl();
					break;
				case "RptBranchItemQuery"://卖场商品查询
					ctrl = new Bas.RptBranchItemQueryGridColumnCtrl();
					break;
				case "RptItemQuery"://商品查询
					ctrl = new Bas.RptItemQueryGridColumnCtrl();
					break;
				case "RptItemDailyVariation":
					ctrl = new Rtm.RptItemDailyVariationColumnCtrl();
					break;
				// These three flags share a class without receiving the flag, in contrast to the
				// ABC pair just below, whose constructor is given gridFlag.
				case "RptGoodSalesQty":
				case "RptGoodSalesProfit":
				case "RptGoodSalesAmt":
					ctrl = new Rpt.RptGoodSalesGridColumnCtrl();
					break;
				case "RptABCSaleSummaryAmt":
				case "RptABCSaleSummaryProfit":
					ctrl = new Rpt.RptABCSaleSummaryGridColumnCtrl(gridFlag);
					break;
				case "RptSalesAnalysis"://销售分析
					ctrl = new Rpt.RptSalesAnalysisGridColumnCtrl();
					break;
				case "RptTimeSale"://时段销售汇总
					ctrl = new Rtm.RptTimeSaleColumnCtrl();
					break;
				case "RptCustomerConsumeBranch":
					ctrl = new Rtm.RptCustomerConsumeBranchColumnCtrl();
					break;

				case "RptVipPlusSaleItemDetail"://加盟积分兑换-货品单品查询
					ctrl = new Vip.RptVipPlusSaleItemDetailGridColumnCtrl();
					break;
                // A nested switch on sheetType decides this flag; only the two sheet types listed
                // produce an object, and any other value, including null, leaves ctrl null.
                case "BaseSelectSheetNo":
                    switch (sheetType)
                    {
                        // Both inner labels share one section, so either sheet type yields the
                        // same class.
                        case "RptExpiredOrderQuery":
                        case "RptStopOrderQuery":
                            // The type is named with a full namespace path under WebApi, unlike
                            // the short Wsm prefix used in the other Wsm cases.
                            ctrl = new EVMETOR.ESHOP5.WebApi.Wsm.RptExpiredOrderQuerySelectSheetNoGridColumnCtrl();
                            break;
                    }
                    // The inner break only leaves the nested switch; this outer break is still
                    // required because C# does not allow control to fall out of a non-empty case
                    // section.
                    break;
                case "RptDaySumAndGrossProfitAnalysisSum":
                    ctrl = new Rpt.RptDaySumAndGrossProfitAnalysisSumGridColumnCtrl();
                    break;
                case "RptDaySumAndGrossProfitAnalysisProfit":
                    ctrl = new Rpt.RptDaySumAndGrossProfitAnalysisProfitGridColumnCtrl();
                    break;
                // The two class-level flags share one class; each other direct-delivery flag gets
                // its own class.
                case "RptDirectDeliveryQueryClass":
                case "RptDirectDeliveryQueryBigCls":
                    ctrl = new DCM.RptDirectDeliveryQueryClassColumnCtrl();
                    break;
                case "RptDirectDeliveryQueryItem":
                    ctrl = new DCM.RptDirectDeliveryQueryItemColumnCtrl();
                    break;
                case "RptDirectDeliveryQuerySheet":
                    ctrl = new DCM.RptDirectDeliveryQuerySheetColumnCtrl();
                    break;
                case "RptDirectDeliveryQueryItemBranch":
                    ctrl = new DCM.RptDirectDeliveryQueryItemBranchColumnCtrl();
                    break;
                case "RptDirectDeliveryQueryBrand":
                    ctrl = new DCM.RptDirectDeliveryQueryBrandColumnCtrl();
                    break;
                case "RptDirectDeliveryQueryBranch":
                    ctrl = new DCM.RptDirectDeliveryQueryBranchColumnCtrl();
                    break;
                case "RptDirectDeliveryDetailQuery":
                    ctrl = new DCM.RptDirectDeliveryDetailQueryColumnCtrl();
                    break;
                case "RptDirectDeliveryQueryBarcode":
                    ctrl = new DCM.RptDirectDeliveryQueryBarcodeColumnCtrl();
                    break;
                case "RptDirectDeliveryQueryWarehouse":
                    ctrl = new DCM.RptDirectDeliveryQueryWarehouseColumnCtrl();
                    break;
                case "RptDeliveryProfitBrand":
                    ctrl = new DCM.RptDeliveryProfitBrandColumnCtrl();
                    break;
                case "RptDeliveryProfitClass"://配送毛利表(大中小类)
                    ctrl = new DCM.RptDeliveryProfitClassColumnCtrl();
                    break;
                case "RptDeliveryProfitItem":
                    ctrl = new DCM.RptDeliveryProfitItemColumnCtrl();
                    break;
                case "RptDeliveryProfitBranch":
                    ctrl = new DCM.RptDeliveryProfitBranchColumnCtrl();
                    break;
                case "RptReplenishTrace":
                    ctrl = new DCM.RptReplenishTraceColumnCtrl();
                    break;
                case "RptReplenishTraceShort":
                    ctrl = new DCM.RptReplenishTraceShortColumnCtrl();
                    break;
                case "RptDeliveryProfitSheet":
                // Two flags share a class whose constructor receives gridFlag, letting it tell the
                // sheet view from the by-sheet view.
                case "RptDeliveryProfitBySheet":
                    //配送毛利明细/按单据类别统计
                    ctrl = new DCM.RptDeliveryProfitSheetColumnCtrl(gridFlag);
                    break;
                case "RptReplenishTraceSum":
                    ctrl = new DCM.RptReplenishTraceSumColumnCtrl();
                    break;
                case "RptDOSheetTraceState":
                    ctrl = new DCM.RptDOSheetTraceStateColumnCtrl();
                    break;
                case "RptSalemanProfit"://营业员毛利
                    ctrl = new Rtm.RptSalemanProfitColumnCtrl();
                    break;
                // sheetType is checked for the one value "BasItemList"; every other value builds
                // Bas.PXGridColumnCtrl.
                case "PXGrid":
                    // The IsNullOrEmpty check runs first so that Equals is never called on a null
                    // sheetType, which would throw. Example: sheetType null gives true on the
                    // first test, the condition short-circuits to false, and PXGridColumnCtrl is
                    // built.
                    if (!string.IsNullOrEmpty(sheetType) && sheetType.Equals("BasItemList"))
                        ctrl = new Bas.ItemListGridColumnCtrl();
                    else
                        ctrl = new Bas.PXGridColumnCtrl();
                    break;
                // Four salesman-percentage flags share a class that receives gridFlag.
                case "RptSaleManPercentageSum":
                case "RptSaleManPercentageItemDetail":
                case "RptSaleManPercentageBrandSum":
                case "RptSaleManPercentageClassSum":
                    ctrl = new Rtm.RptSaleManPercentageGridColumnCtrl(gridFlag);
                    break;
                // Each stock in/out flag in this run has its own parameterless class.
                case "RptStockInOut":
                    ctrl = new Stm.RptStockInOutGridColumnCtrl();
                    break;
                case "RptStockInOutSummary":
                    ctrl = new Stm.RptStockInOutSummaryGridColumnCtrl();
                    break;
                case "RptStockInOutSummaryBarcode":
                    ctrl = new Stm.RptStockInOutSummaryBarcodeGridColumnCtrl();
                    break;
                case "RptStockInOutSummaryBigClass":
                    ctrl = new Stm.RptStockInOutSummaryBigClassGridColumnCtrl();
                    break;
                case "RptStockInOutSummaryBrand":
                    ctrl = new Stm.RptStockInOutSummaryBrandGridColumnCtrl();
                    break;
                case "RptStockInOutSummaryMidClass":
                    ctrl = new Stm.RptStockInOutSummaryMidClassGridColumnCtrl();
                    break;
                // Within the profit-analysis flags, NoGroup variants usually get separate classes,
                // but "RptProfitAnalysisClassSaleNoGroup" below shares its class with
                // "RptProfitAnalysisClassSale".
                case "RptProfitAnalysisItem":
                    ctrl = new Rtm.RptProfitAnalysisItemGridColumnCtrl();
                    break;
                case "RptProfitAnalysisItemNoGroup"://毛利分析
                    ctrl = new Rtm.RptProfitAnalysisItemNoGroupGridColumnCtrl();
                    break;
                case "RptProfitAnalysisPosSum":
                    ctrl = new Rtm.RptProfitAnalysisPosSumGridColumnCtrl();
                    break;
                case "RptProfitAnalysisPosSumNoGroup":
                    ctrl = new Rtm.RptProfitAnalysisPosSumNoGroupGridColumnCtrl();
                    break;
                case "RptProfitAnalysisClassSaleNoGroup":
                case "RptProfitAnalysisClassSale":
                    ctrl = new Rtm.RptProfitAnalysisClassSaleGridColumnCtrl();
                    break;
                // Five flags share one parameterless class; their NoGroup counterparts in the next
                // group share a different one.
                case "RptProfitAnalysisClass":
                case "RptProfitAnalysisBrand":
                case "RptProfitAnalysisBranch":
                case "RptProfitAnalysisTotalClass":
                case "RptProfitAnalysisMidClass": //毛利分析增加列
                    ctrl = new Rtm.RptProfitAnalysisGridColumnCtrl();
                    break;
                case "RptProfitAnalysisClassNoGroup"://毛利分析
                case "RptProfitAnalysisBrandNoGroup":
                case "RptProfitAnalysisBranchNoGroup":
                case "RptProfitAnalysisTotalClassNoGroup":
                case "RptProfitAnalysisMidClassNoGroup"://毛利分析增加列
                    ctrl = new Rtm.RptProfitAnalysisNoGroupGridColumnCtrl();
                    break;
				// This flag is in its own section but builds the same class as the four flags in
				// the next section, so all five produce identical objects.
				case "RptMonthJXCAnalysisGroup"://月进销分析
					ctrl = new Rpt.RptMonthJXCAnalysisGridColumnCtrl();
                    break;
                case "RptMonthJXCAnalysis":
                case "RptMonthJXCBigClassAnalysis":
                case "RptMonthJXCMidClassAnalysis":
                case "RptMonthJXCItemSumAnalysis":
                    ctrl = new Rpt.RptMonthJXCAnalysisGridColumnCtrl();
                    break;
                case "RptMonthJXCBrandAnalysis":
                    ctrl = new Rpt.RptMonthJXCBrandAnalysisGridColumnCtrl();
                    break;
                case "RptMonthJXCClassAnalysis":
                    ctrl = new Rpt.RptMonthJXCClassAnalysisGridColumnCtrl();
                    break;
                case "RptAItemSaleQuery":
                    ctrl = new Bas.RptAItemSaleQueryColumnCtrl();
                    break;
                case "RptAItemStockQuery":
                    ctrl = new Bas.RptAItemStockQueryColumnCtrl();
                    break;
                // Three daily-sale flags share a class that is handed gridFlag.
                case "RptSaleDailyCasher":
                case "RptSaleDailyBranch":
                case "RptSaleDailyDate":
                    ctrl = new Rtm.RptSaleDailyColumnCtrl(gridFlag);
                    break;
                case "RptSalePriceItem":			   //商品
                case "RptSalePriceClass":			   //商品大类统计
                case "RptSalePriceBrand":			   //品牌
                    ctrl = new Rpt.RptSalePriceAnalysisGridColumnCtrl();
                    break;
                case "RptIOSheetAnalysisItem":
                    ctrl = new Stm.RptIOSheetAnalysisItemColumnCtrl();
                    break;
                case "RptTakeOutQuery":
                    ctrl = new Rtm.RptTakeOutQueryColumnCtrl();
                    break;
                case "RptDayProfitAnalysisItem":
                    ctrl = new Rpt.RptDayProfitAnalysisItemGridColumnCtrl();
                    break;
                case "RptBranchProfit"://成本界面分析表
                    ctrl = new DCM.RptBranchProfitColumnCtrl();
                    break;
                case "RptLuggageQuerySum":
                    ctrl = new Rtm.RptLuggageQuerySumGridColumnCtrl();
                    break;
                #region 加工
                // The region directive only groups these lines for editors and has no effect on
                // matching.
                case "DCQueryGrid"://加工拆零查询
					ctrl = new Stm.DCQueryGridColumnCtrl();
					break;
				case "DCGrid"://加工拆零
					ctrl = new Stm.DCGridColumnCtrl();
					break;
				case "JOGrid"://加工
					ctrl = new Stm.JOGridColumnCtrl();
					break;
                #endregion
                // Eight purchase-item flags share a Pur class whose constructor receives gridFlag.
                case "RptPurchaseItemQueryItem":
				case "RptPurchaseItemQueryClass":
				case "RptPurchaseItemQueryBrand":
				case "RptPurchaseItemQuerySupply":
				case "RptPurchaseItemQuerySheet":
				case "RptPurchaseItemQueryBranch":
				case "RptPurchaseItemQuerySeason":
                case "RptPurchaseItemQueryTopClass"://进货商品汇总查询
					ctrl = new Pur.RptPurchaseItemQueryGridColumnCtr(gridFlag);
					break;
				case "RptCustSaleQueryCusSummary"://业务伙伴统销汇总表
				case "RptCustSaleQueryCusItem":
				case "RptCustSaleQueryCusOper":
				case "RptCustSaleQueryAreaSummary":
				case "RptCustSaleQueryCusCls":
                case "RptCustSaleQueryCusBrand":
                case "RptCustSaleQueryDetail":
                    // This class is named without any sub-namespace prefix, unlike the
                    // neighbouring cases, and its constructor receives gridFlag for all seven
                    // flags above.
                    ctrl = new RptCustSaleQueryGridColumnCtrl(gridFlag);
					break;
				// Both ranking flags reach one Wsm class that is given gridFlag.
				case "RptWholesaleRankingByAmt":
				case "RptWholesaleRankingByNum"://批发商品销售排行
					ctrl = new Wsm.RptWholesaleRankingGridColumnCtrl(gridFlag);
					break;
                //报损单
				case "RptBreakageQuerySum":
				case "RptBreakageQuerySumGroup":
				case "RptBreakageQueryTop":
                    ctrl = new Stm.RptBreakageQueryGridColumnCtrl(gridFlag);//报损单汇总查询
					break;
				case "RptNewItemQuery":	//新品查询追踪
					// Built from the Cloth.Query namespace and given gridFlag even though only one
					// flag reaches it.
					ctrl = new Cloth.Query.RptNewItemQueryGridColumnCtrl(gridFlag);	
					break;
				case "RptSaleDetailsOfCounter":		//时段销售汇总(按柜台)
					ctrl = new Rtm.RptSaleDetailsOfCounterColumnCtrl();	
					break;
				case "RptUnusualSaleFlow":		//异常销售流水帐
					ctrl = new Rtm.RptUnusualSaleFlowCtrl();	
					break;
				case "RptBarcodeSales"://商品条码销售统计表
					ctrl = new Rpt.SaleAnalysis.RptBarcodeSalesColumnCtrl ();
					break;
				case "RptBranchStockQueryNew"://库存查询
					ctrl = new Stm.RptBranchStockQueryNewCtrl();
					break;
				case "RptGZDetailQueryDetail"://业绩汇总明细冲抵查询
					ctrl = new Rtm.RptGZDetailQueryDetailGridColumnCtrl();
					break;
				case "RptGZDetailQuerySum"://业绩汇总明细查询
					ctrl = new Rtm.RptGZDetailQuerySumGridColumnCtrl();
					break;
				//新品销售统计表
				case "RptNewItemSaleQuery":
				case "RptNewItemSaleQueryBranch":
					ctrl = new Cloth.Query.RptNewItemSaleQueryGridColumnCtrl();
					break;
                case "WScanOrderQuery"://微信扫码购查询
                    ctrl = new WeiXin.WScanOrderQueryGridColumnCtrl();
                    break;		
					//比例达成统计表
				case "RptCLSTargetCLSYear":		//商品类统计
				case "RptCLSTargetCLSMonth":
				case "RptBranchTargetBranchYear":		//-分店统统计
				case "RptBranchTargetBranchMonth":		
				case "RptBrandTargetBrandYear":		//-品牌统统计
				case "RptBrandTargetBrandMonth":
				case "RptTargetSellManYear":		//-营业员统计
				case "RptTargetSellManMonth":
				case "RptTargetOperYear":		//-制单人统计
				case "RptTargetOperMonth":			
				case "RptWarehouseTargetYear":		//-仓库统计
				case "RptWarehouseTargetMonth":
					ctrl = new Rpt.RpTargetDetailGridColumnCtrl();
					break;
				case "RptCustBadSale"://定金单查询
                    ctrl = new Rpt.RptCustBadSaleGridColumnCtrl();
                    break;
				//批发商品利润汇总表
				case "RptWProfitSummary":		//批发商品利润汇总表
				case "RptWProfitDetail":
					ctrl = new Rtm.RptWProfitSummaryGridColumnCtrl();
					break;
				//分品牌利润汇总表	
				case "RptBProfitSummary":				//分品牌利润汇总表
					ctrl = new Rtm.RptBProfitSummaryGridColumnCtrl();
					break; 
				//批发价格分析表
				case "RptWhSalePriceItem"://批发商品
				case "RptWhSalePriceClass"://批发大类
				case "RptWhSalePriceBrand"://批发品牌
					ctrl = new Rpt.RptWhSalePriceAnalysisGridColumnCtrl();
					break;
				//销售经理查询订单配送商品查询：补货申请流水帐查询
				case "RptWhDirectDeliveryQueryItem":	   //商品
					ctrl = new DCM.RptWhDirectDeliveryQueryItemColumnCtrl();
					break;
				//门店进价分析表
				case "RptStockPriceItem"://门店商品
				case "RptStockPriceClass"://门店大类
				case "RptStockPriceBrand"://门店品牌
					ctrl = new Rpt.RptStockPriceItemColumnCtrl();
					break;
				//进销存分析表
				case "RptSalesAndStockAnalysisGoods"://门店商品
				case "RptSalesAndStockAnalysisBarcode"://门店条码
				case "RptSalesAndStockAnalysisClass"://门店大类
				case "RptSalesAndStockAnalysisBrand"://门店品牌
					ctrl = new Rpt.RptSalesAndStockAnalysisColumnCtrl();
					break;

				// The season pair here and the year pair in the next section all build the same
				// parameterless class, so four flags produce identical objects.
				case "RptSeasonSalesAnalysisItem"://商品季节销售分析表
				case "RptSeasonSalesAnalysisSeason":
					ctrl = new Rpt.RptSeasonSalesAnalysisItemGridColumnsCtrl();
					break;
				case "RptYearSalesAnalysisItem"://商品年度销售分析表
				case "RptYearSalesAnalysisYear":
					ctrl = new Rpt.RptSeasonSalesAnalysisItemGridColumnsCtrl();
					break;
				//批发新品销售统计表
				case "RptNewItemSaleWhSummary":
					ctrl = new Rpt.RptNewItemSaleWhSummaryGridColumnCtrl();
					break;
				//批发ABC分析表(按金额)
				case "RptABCSaleWhSummaryAmt":
				case "RptABCSaleWhSummaryProfit":
					ctrl = new Rpt.RptABCSaleWhSummaryGridColumnCtrl();
                    break;
                #region
                //采购退货单和采购退货查询
                case "RTQueryGrid":
                    // The namespace is written out in full as EVMETOR.ESHOP5.Application.Pur; the
                    // next case reaches its Pur class through the short prefix.
                    ctrl = new EVMETOR.ESHOP5.Application.Pur.RTQueryGridColumnCtrl();
                    break;
                case "RTGrid":
                    ctrl = new Pur.RTGridColumnCtrl();
                    break;
                //采购退货商品明细表
                case "RptPurRTQueryDetail":
                    ctrl = new Pur.RptPurRTQueryDetailGridColumnCtrl();
                    break;
                //采购退货商品汇总表
                case "RptPurRTQuerySummary":
                    // The class name is used exactly as declared.
                    ctrl = new Pur.RptPurRTQuerySummaryGrilColumnCtrl();
                    break;
                case "RptBranchStockQuery"://门店库存查询
                    ctrl = new Stm.RptBranchStockQueryGridColumnCtrl();
                    break;
                #endregion
                // From here each flag maps to its own class except the customer sale-flow pair,
                // which shares one.
                case "RptSaleStockSummary":
                    ctrl = new Rtm.RptSaleStockSummaryGridColumnCtrl();
                    break;
                case "RptItemStockSummary":
                    ctrl = new Stm.RptItemStockSummaryGridColumnCtrl();
                    break;
                case "RptSaleFlowCust":
                case "RptSaleFlowNoGroupCust":
                    ctrl = new Rtm.RptSaleFlowCustColumnCtrl();
                    break;
                // Two warehouse-branch transfer flags share one Rpt class, separate from the plain
                // transfer-profit group.
                case "RptTransferProfitWhBranch"://分仓分店配销流向毛利表
                case "RptTransferProfitWhBranchItem"://分仓分店商品配销流向毛利表
					ctrl = new Rpt.RptTransferProfitWhGridColumnCtrl();
					break;
                case "RptSaleAnalysisTopClass":
                    ctrl = new Rtm.RptSaleAnalysisTopClassGridColumnCtrl();
                    break; 
                case "RptSaleAnalysisSup":
                    ctrl = new Rtm.RptSaleAnalysisSupGridColumnCtrl();
                    break; 
                case "RptSaleAnalysisSeason":
                    ctrl = new Rtm.RptSaleAnalysisSeasonGridColumnCtrl();
                    break;
                case "RptSaleAnalysisPriceFeature":
                    ctrl = new Rtm.RptSaleAnalysisPriceFeatureGridColumnCtrl();
                    break; 
                case "RptSaleAnalysisAge":
                    ctrl = new Rtm.RptSaleAnalysisAgeGridColumnCtrl();
                    break; 
            }
			// ctrl may be null here, for an unknown gridFlag, a null gridFlag, or a
			// sheet-type-driven branch whose sheetType matched nothing.
			return ctrl;
        }
    }
}
