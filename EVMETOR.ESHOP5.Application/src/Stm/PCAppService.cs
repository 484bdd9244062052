/*
 * Application service for cost price adjustment sheets, built on the shared business base class
 * with the price-flow master and detail entities. The base class drives the workflow and calls
 * back into these overrides to name export files, adjust imported rows, build master entities and
 * fill the DTOs returned after create, update and approve. Item lookup runs as a chain of
 * IQueryable steps: pick items by class, brand or supplier, apply the shared filters,
 * de-duplicate, count, optionally page, then convert each item to a PCItemDTO. Every scan, entry,
 * selection and import filter comes from the same base where-expression builder, so all four paths
 * filter items the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Linq.Expressions;
using System.Reflection;

using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class PCAppService : BaseBusinessAppService<PCMasterDTO, PCDetailDTO, PCOrderDTO, PCItemDTO,
        BaseBarcodeQtyDTO, t_pc_price_flow_master, t_pc_price_flow_detail >
    {
        ISysSettingService _sysSetSrv = null;
        IOperGrantService _grantSrv = null;
        ISheetNoService _sheetNoSrv = null;
        /// <summary>
        /// Each instance creates its own concrete setting, permission and sheet number services,
        /// and the validator is passed to the base class.
        /// </summary>
        public PCAppService()
            : base(new PCValidator())
        {
            _sysSetSrv = new SysSettingService();
            _grantSrv = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }
         /// <summary>
        /// 获取导出流水明细的报表文件名，不带后缀
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string filename = base.GenerateItemDetailsExportFileName(sheetNo);
            filename = "成本调价单" + filename;
            return filename;
        }
         /// <summary>
        /// 导出调价单序号卡
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Builds the name the same way as the details export name, from the base item-details
            // name with the same fixed label in front.
            string filename = base.GenerateItemDetailsExportFileName(sheetNo);
            filename = "成本调价单" + filename;
            return filename;
        }
        /// <summary>
        /// 导入成本价设置
        /// </summary>
        /// <param name="colNum"></param>
        /// <param name="dtSrc"></param>
        /// <param name="dto"></param>
        /// <param name="itemNO"></param>
        /// <returns></returns>
        public override void HanderCostPrice(int colNum, DataTable dtSrc, PCDetailDTO dto, string itemNO)
        {
            // The base handling runs first, and then whatever cost_price it leaves is copied into
            // old_price, so an imported row starts with both values equal.
            base.HanderCostPrice(colNum, dtSrc, dto, itemNO);
            dto.old_price = dto.cost_price.Value;
        }
        public virtual List<PCItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<PCItemDTO> itemsDTO = new List<PCItemDTO>();
            total = 0;

            IQueryable<InnerItemInfo> iquery = null;
            // Any type other than the three listed leaves iquery as null.
            switch (type)
            {
                case "cls":
                    iquery = this.GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    iquery = this.GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    iquery = this.GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default:
                    break;
            }

            IQueryable<DistinctInnerItemInfo> distinctQuery = DistinctQueryableItems(iquery);
            // The total is counted on the de-duplicated query before paging, so it is the full
            // match count and not the size of one page.
            total = distinctQuery.Count();

            var liDistinct = distinctQuery;
            // Paging happens only when both values are given, and it is 1-based: pageIndex 3 with
            // pageSize 20 skips 40 items and takes 20, ordered by item_no. Without paging, no
            // order is applied.
            if (pageIndex != null && pageSize != null)
            {
                liDistinct = distinctQuery.OrderBy(i => i.item_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            List<PCItemDTO> lstItems = Convert2ItemDTO(liDistinct).ToList();
            if (lstItems != null && lstItems.Count > 0)
            {
                itemsDTO.AddRange(lstItems);
            }
            return itemsDTO;
        }
        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo)
        {
            // When the itemNo key is absent, an empty string is passed on as the search text.
            string queryParam = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            IQueryable<InnerItemInfo> iquery = this.GetLikeQueryableItemsWithItemNameQuery(stockNo,curOperId, queryParam);

            iquery = this.GetValidQueryableItems(iquery);

            //增加查询参数条件WHERE
            var whereExprLst = this.CreateSelectItemWhereExpr(dicQueryParams);
            if (whereExprLst != null && whereExprLst.Count > 0)
            {
                // Each expression is added as a separate Where, so all of them must hold for an
                // item to be kept.
                foreach (var whereLambdaExpr in whereExprLst)
                {
                    iquery = iquery.Where(whereLambdaExpr);
                }
            }

            return iquery;
        }
         /// <summary>
        /// linq搜索
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="valueSelector"></param>
        /// <param name="propertyName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static Expression<Func<TElement, bool>> BuildContainsExpression<TElement, TValue>(
    Expression<Func<TElement, TValue>> valueSelector, string propertyName, IEnumerable<TValue> values)
        {
            // Despite the method's name, each value is matched with string.StartsWith and not with
            // an equality test or Contains, so TValue has to be string for Expression.Call to
            // accept the constant.
            System.Reflection.MethodInfo startsWithMethod = typeof(string).GetMethod("StartsWith", new Type[] { typeof(string) });
            ParameterExpression parameter = Expression.Parameter(typeof(TElement));
            MemberExpression property = Expression.Property(parameter, typeof(TElement).GetProperty(propertyName));
            IEnumerable<Expression> equivalentStatements = values.Select(value =>
                            Expression.Call(property, startsWithMethod,
                            Expression.Constant(value, typeof(TValue)))
            );
            // Aggregate has no seed, so an empty values list throws InvalidOperationException. For
            // the values "01" and "02" the result is x => x.prop.StartsWith("01") |
            // x.prop.StartsWith("02"). Expression.Or is the non-short-circuit OR.
            Expression largerCondition = equivalentStatements.Aggregate((accumulate, equal) => Expression.Or(accumulate, equal));
            return Expression.Lambda<Func<TElement, bool>>(largerCondition, parameter);
        }
        protected override PCMasterDTO GetMasterDTO(t_pc_price_flow_master master)
        {
            PCMasterDTO dto = new PCMasterDTO();
            return dto;
        }
        protected override void DealNewReturnMasterDTO(PCMasterDTO mstDTO, t_pc_price_flow_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            // A null sheet amount is returned as 0.
            mstDTO.sheet_amt = master.sheet_amt.HasValue ? master.sheet_amt.Value : 0;
            mstDTO.print_num = master.print_num;
        }
        protected override void DealUpdateReturnMasterDTO(PCMasterDTO mstDTO, t_pc_price_flow_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        protected override t_pc_price_flow_master CreateUpdateMaster(PCMasterDTO dto, string operId, string branchNo)
        {
            string sheetNo = dto.sheet_no;
            t_pc_price_flow_master master = new t_pc_price_flow_master();
            {
                // Each master built here is tagged with the fixed transaction code "PC".
                // branch_flag takes the caller's branch, while branch_no comes from the DTO, so
                // the two can differ.
                master.trans_no = "PC";
                master.branch_flag = branchNo;
                master.sheet_no = sheetNo;
                master.branch_no = dto.branchNo;
                // The operation date is set from the server clock at build time, while time_stamp
                // is carried over from the DTO.
                master.oper_date = DateTime.Now;
                master.oper_id = operId;
                master.time_stamp = dto.time_stamp;
                master.memo = dto.memo;
                master.import_flag = dto.import_flag;
            }
            return master;
        }
        protected override void DealApproveReturnMasterDTO(PCMasterDTO mstDTO, t_pc_price_flow_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            // Marks the returned DTO as approved, so the caller sees the new state without
            // reloading the sheet.
            mstDTO.isApproved = true;
        }
        protected override PCItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // A new adjustment line starts from the item's average cost as both cost_price and
            // old_price, with price_diff at 0. Null item_price and stock_qty become 0.
            PCItemDTO innerItem = new PCItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price.HasValue ? item.item_price : 0,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                old_price = item.avg_cost,
                stock_qty = item.stock_qty == null ? 0 : item.stock_qty,
                price_diff = 0
            };
            return innerItem;
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {
            // Looks up price type "2" for this one item in the given stock. Only the first
            // returned price is used, and if none comes back, sale_price keeps its previous value.
            List<PriceDTO> lstSalePrices2 = base.getItemPriceBase(
              new List<string> { item.item_no }, stockNo, "2");
            if (lstSalePrices2.Any())
            {
                item.sale_price = lstSalePrices2.First().price;
            }
        }     
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
    }
}
