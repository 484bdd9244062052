/*
 * Supplies the sheet-specific hooks for a stock-count sheet whose master entity is t_im_check_init
 * and detail entity is t_im_check_sum, built on BaseSheetAppService. The base class calls these
 * overrides to build the master row from a DTO, to copy results back into the master DTO after
 * create, update and approve, to sort detail rows, and to build delete SQL. To that delete SQL
 * this class appends statements for t_im_check_detail and t_im_check_master. Item lookups for
 * scanning, entering, selecting and importing all share one base filter, and the validation
 * helpers keep items that are not retired and that track stock or are bundles. A comparer matches
 * detail DTOs by flow_id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点单业务处理模块
    /// </summary>
    public partial class PDAppService
        : BaseSheetAppService<PDMasterDTO, PDDetailDTO, PDOrderDTO, t_im_check_init, t_im_check_sum>
    {
        #region Contstructed

        /// <summary>
        /// The PDValidator passed here becomes the base SheetValidator that the Validator property
        /// later casts back.
        /// </summary>
        public PDAppService()
            : base(new PDValidator())
        {
            _pdSetSrv = new PDSetting();
            _sheetNoSrv = new SheetNoService();
        }

        #endregion

        #region Validator

        /// <summary>
        /// The cast throws InvalidCastException if the stored validator does not implement
        /// IPDValidator.
        /// </summary>
        protected virtual IPDValidator Validator
        {
            get { return (IPDValidator)SheetValidator; }
        }

        #endregion

        #region Private Members

        private IPDSetting _pdSetSrv;
        private ISheetNoService _sheetNoSrv;

        #endregion

        #region Create Master & Detail

        /// <summary>
        /// Copies only sheet_no, time_stamp, branch_no and memo from the DTO; approve_flag is
        /// always set to NotApproved whatever the DTO carries, so a master built here starts out
        /// unapproved.
        /// </summary>
        protected override t_im_check_init CreateUpdateMaster(PDMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_im_check_init();
            master.sheet_no = dto.sheet_no;
            master.time_stamp = dto.time_stamp;

            master.approve_flag = ApproveFlag.NotApproved;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;

            return master;
        }

        /// <summary>
        /// Fills the returned DTO from the master entity, so sheet number, time stamp, amount and
        /// print count reflect the entity rather than what the caller sent, while operator id and
        /// name come from the arguments.
        /// </summary>
        protected override void DealNewReturnMasterDTO(
            PDMasterDTO mstDTO, t_im_check_init master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an update only the modifier name and time stamp are refreshed; oper_id and
        /// oper_name keep their earlier values.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(
            PDMasterDTO mstDTO, t_im_check_init master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Lists approve_flag, confirm_man and memo as the master properties returned for updates;
        /// other columns such as branch_no or sheet_no are not in this list.
        /// </summary>
        protected override List<Expression<Func<t_im_check_init, object>>> GetMasterUpdateProperties()
        {
            var list = new List<Expression<Func<t_im_check_init, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.memo,
            };
            return list;
        }

        #endregion

        #region Approve

        /// <summary>
        /// The confirming person is recorded as the operator id, with the name going to
        /// confirm_manName, and isApproved is set to true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(
            PDMasterDTO mstDTO, t_im_check_init master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;

            mstDTO.isApproved = true;
        }

        #endregion

        #region GetDTO

        /// <summary>
        /// Starts from the base ordering so any key other than the four below keeps the base
        /// behaviour; for example "check_qty" sorts by counted quantity while "memo" falls back to
        /// the base result.
        /// </summary>
        protected override Func<PDDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            var funOrderBy = base.CreateDetailDTOOrderBy(order);

            switch (order)
            {
                case "item_no":
                    funOrderBy = e => e.item_no;
                    break;
                case "balance_qty":
                    funOrderBy = e => e.balance_qty;
                    break;
                case "stock_qty":
                    funOrderBy = e => e.stock_qty;
                    break;
                case "check_qty":
                    funOrderBy = e => e.check_qty;
                    break;
            }

            return funOrderBy;
        }

        #endregion

        public void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj,
               string loginBranchNo, Dictionary<string, object> queryParams)
        {

        }
        public void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj,
                        string loginBranchNo, Dictionary<string, object> queryParams)
        {

        }
      

        protected override string GetDeleteDetailSql(string sheetNo)
        {
            // Each delete override appends to the base statement with "; " so the result is one
            // batch of several statements.
            var sql_parent = base.GetDeleteDetailSql(sheetNo);
            var tableName = "t_im_check_detail";
            // Doubling single quotes lets the value sit inside a quoted SQL literal, e.g. PD'01
            // becomes PD''01.
            var safeSheetNo = sheetNo?.Replace("'", "''");
            // Detail rows are found through t_im_check_master rows whose check_no equals the sheet
            // number, so this statement only reaches them while those master rows still exist.
            var sql = $"{sql_parent}; DELETE FROM {tableName} where sheet_no in (select sheet_no from t_im_check_master where check_no='{safeSheetNo}')";
            return sql;
        }
        protected override string GetDeleteMasterSql(string sheetNo)
        {
            var sql_parent = base.GetDeleteMasterSql(sheetNo);
            var tableName = "t_im_check_master";
            var safeSheetNo = sheetNo?.Replace("'", "''");
            // Removes every t_im_check_master row tied to the sheet through check_no, which may be
            // more than one.
            var sql = $"{sql_parent}; DELETE FROM {tableName} where check_no='{safeSheetNo}'";
            return sql;
        }

        #region IFamilyItemMatch

        public System.Collections.Generic.List<Domain.Common.Contract.PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo
               , System.Collections.Generic.Dictionary<string, object> queryParams, List<string> itemNos)
        {
            return null;

        }

        #region [扫描]

        //目标商品扫描时的匹配条件
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The scan, enter, select and import filters all return CreateBaseWhereExpr unchanged,
            // so the four lookups share one set of matching conditions.
            return CreateBaseWhereExpr(dicQueryParams);
        }


        //完善价格信息
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo,
            Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            return;
        }

        //扫描的匹配条件
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        #region 选择明细（查询）
        //选择明细
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion


        #region （导入）
        public void CompletePriceInfo(List<PDDetailDTO> items, string stockNo,
            Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            return;
        }


        //导入 
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #endregion

        /// <summary>
        /// Returns the number of usable items and sets msg when it is zero. With a single match the
        /// status, stock-or-bundle and retirement checks run in that order, and the first failure
        /// gives the message. With several matches no status check is made and they are only
        /// filtered: e.g. three matches where one has sale_flag "2", one has item_stock and
        /// combine_sta both not "1", and one has item_stock "1" give a count of 1.
        /// </summary>
        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems,
    ref string msg)
        {
            // Assigned first so the out list is empty, not unset, on every early return.
            validItems = new List<InnerItemInfo>();

            // A null list is treated as no matches.
            var matchedItems = items ?? new List<InnerItemInfo>();
            var matchCount = matchedItems.Count;
            if (matchCount == 0)
            {
                msg = $"商品【{itemNo}】不存在或无效！";
                return 0;
            }
            else if (matchCount == 1)
            {
                var item = matchedItems.First();

                if (item.status != "1")
                {
                    msg = $"商品【{itemNo}】不允许处理！";
                    return 0;
                }

                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg =
                        $"商品【{itemNo}】不管理库存并且非捆绑商品，禁止发生盘点业务！";
                    return 0;
                }

                if (item.sale_flag == "2")
                {
                    msg = $"商品【{itemNo}】已淘汰，禁止发生任何业务！";
                    return 0;
                }
            }

            validItems = matchedItems.Where(
                e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Applies the same filter as ValidateItems without the status check; Enumerable.Where
        /// throws ArgumentNullException for a null list.
        /// </summary>
        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var validItems =
                items.Where(
                    e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        /// <summary>
        /// Same three rules as the single-match path of ValidateItems, checked in the same order,
        /// so a retired item whose status is not "1" reports the status message.
        /// </summary>
        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = $"商品【{item.item_no}】不允许处理！";
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg =
                    $"商品【{item.item_no}】不管理库存并且非捆绑商品，禁止发生盘点业务！";
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = $"商品【{item.item_no}】已淘汰，禁止发生任何业务！";
                return false;
            }
            return true;
        }

        #endregion

        #endregion

    }

    /// <summary>
    /// Treats two detail DTOs as equal when their flow_id values match.
    /// </summary>
    public class PDDetailsDTOComparer : IEqualityComparer<PDDetailDTO>
    {
        public bool Equals(PDDetailDTO x, PDDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(PDDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
