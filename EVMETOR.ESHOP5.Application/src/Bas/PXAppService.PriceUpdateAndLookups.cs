/*
 * Applies a price adjustment sheet's detail lines to per-branch prices and to the item records,
 * and serves item lookups and export data for those sheets. UpdatePrice reads the sheet's details
 * once, upserts one branch-price row per detail and branch, then copies each detail onto its item
 * record. The lookup methods map an item into a ReferenceInfoDTO, and LoadReferenceInfo also
 * zeroes prices the operator has no right to see. Of the methods here, only SetPrintNumber calls
 * SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 调价单应用服务类
    /// </summary>
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        public void UpdatePrice(string[] branch_list, string sheet_no)
        {
            // All detail lines of the sheet are loaded first, so the nested loops touch details ×
            // branches rows; for example, 3 details and 2 branches give 6 branch-price rows.
            List<PXDetailDTO> list = GetDetailDTO(Repository.t_pc_price_flow_detail.Where(x => x.sheet_no == sheet_no));
            foreach (var detailDto in list)
            {
                foreach (var branch_no in branch_list)
                {
                    // A row is keyed by branch and item. A missing row is created with just those
                    // keys and added, and Mapper then fills in the prices from the detail for new
                    // and existing rows alike.
                    t_pc_branch_price branchPrice = Repository.t_pc_branch_price.FirstOrDefault(x => x.branch_no == branch_no
                        && x.item_no == detailDto.item_no);

                    if (branchPrice == null)
                    {
                        branchPrice = new t_pc_branch_price { branch_no = branch_no, item_no = detailDto.item_no };
                        Repository.t_pc_branch_price.Add(branchPrice);
                    }

                    Mapper(detailDto, branchPrice);
                }

                // After all branches are handled, the same detail is also mapped onto the item's
                // own record.
                var item = Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == detailDto.item_no);
                Mapper(detailDto, item);
            }
        }

        protected override PXMasterDTO GetMasterDTO(t_pc_price_flow_master master)
        {
            return new PXMasterDTO();
        }

        /// <summary>
        /// 打印次数加1
        /// </summary>
        /// <param name="sheetNo"></param>
        public void SetPrintNumber(string sheetNo)
        {
            var master = this.Repository.t_pc_price_flow_master.FirstOrDefault(x=>x.sheet_no==sheetNo);
            // A null print count is read as 0, so the first print stores 1.
            master.print_num = master.print_num.GetValueOrDefault() + 1;
            Repository.SaveChanges();
        }

        /// <summary>
        /// 返回商品信息
        /// </summary>
        /// <param name="item_no"></param>
        /// <returns></returns>
        public ReferenceInfoDTO GetItemByNo(string item_no)
        {
            var item = this.Repository.t_bd_item_info.Where(x => x.item_no == item_no).FirstOrDefault();
            // The DTO is returned even when no item matches, leaving its fields at their default
            // values.
            ReferenceInfoDTO dto = new ReferenceInfoDTO();
            if (item != null)
            {
                base.Mapper(item, dto);
            }

            return dto;
        }

        /// <summary>
        /// 返回商品引用信息
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public ReferenceInfoDTO LoadReferenceInfo(string itemNo, string operId)
        {
            OperGrantService service = new OperGrantService();
            List<PriceGrantType> priceGrants = service.GetPriceRights(operId);

            var item = this.Repository.t_bd_item_info.Where(x => x.item_no == itemNo).FirstOrDefault();
            ReferenceInfoDTO dto = new ReferenceInfoDTO();
            if (item != null)
            {
                base.Mapper(item, dto);

                // When the item appears in the combine/split table, the DTO price is replaced by
                // the price of the linked comb_item_no record, but only if that record has
                // combine_sta "4".
                var combiItem = this.Repository.t_bd_item_combsplit.Where(x => x.item_no == itemNo).FirstOrDefault();

                if (combiItem != null)
                {
                    var bIitemOnly = Repository.t_bd_item_info.Where(x => x.item_no == combiItem.comb_item_no && x.combine_sta == "4").FirstOrDefault();
                    if (bIitemOnly != null)
                    {
                        dto.price = bIitemOnly.price;
                    }
                }

                // main_supcust is turned from a supplier code into the supplier name, looked up
                // among rows flagged "S". It becomes null if no such row exists.
                dto.main_supcust = Repository.t_bd_supcust_info.Where(x => x.supcust_no == dto.main_supcust && x.supcust_flag == "S").Select(x => x.sup_name).FirstOrDefault();
            }
            // These rights checks run even when the item was not found. PriceGrantType.All grants
            // both prices, while sale and party each grant only their own price.
            if ( !priceGrants.Contains(PriceGrantType.sale) && !priceGrants.Contains(PriceGrantType.All))
            {
                dto.sale_price = 0;
            }
            if (!priceGrants.Contains(PriceGrantType.party) && !priceGrants.Contains(PriceGrantType.All))
            {
                dto.price = 0;
            }

            return dto;
        }

        /// <summary>
        /// 按调价单号获取导出明细
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <returns></returns>
        /// <summary>
        /// 按单号取单据主表(导出用)，单据不存在时为空表
        /// </summary>
        public List<PXMasterDTO> GetMasterBySheetNo(string sheet_no)
        {
            PXMasterDTO master = GetMaster(sheet_no);
            // The result is an empty list when the sheet is not found and a one-element list
            // otherwise.
            return master == null ? new List<PXMasterDTO>() : new List<PXMasterDTO> { master };
        }

        public List<PXDetailDTO> GetExcelDetailsBySheetNo(string sheet_no)
        {
            // The query is passed unexecuted to GetDetailDTO, the same mapping UpdatePrice uses.
            IQueryable<t_pc_price_flow_detail> q = Repository.t_pc_price_flow_detail.Where(x => x.sheet_no == sheet_no);
            return GetDetailDTO(q);
        }
    }
}
