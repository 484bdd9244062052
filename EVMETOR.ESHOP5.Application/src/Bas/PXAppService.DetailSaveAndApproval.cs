/*
 * Approves a price-flow sheet and copies each adjusted minimum sale price back to item info when
 * the sheet's flags call for it. ApproveSheet opens a transaction, builds the master and detail
 * entities through CreateApproveMaster and CreateDetail, and stops if BeforeApprove rejects them.
 * It then marks the stored master approved and calls UpdateSaleMinPrice, which only changes
 * tracked item entities. One SaveChanges writes both before the commit, so the price copy must run
 * before that save. After the commit, DealApproveReturnMasterDTO fills the returned DTO and
 * rewrites its branch list into display form.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO,
                                                    t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        /// <summary>
        /// Override that returns selectors for the detail columns it names: row_id and item_no as
        /// the key, then memo, sheet_no, new_price to new_price5, new_vip1 to new_vip5, and
        /// old_base1 to old_base8 with new_base1 to new_base8.
        /// </summary>
        protected override List<Expression<Func<t_pc_price_flow_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_pc_price_flow_detail, object>>> properties =
                new List<Expression<Func<t_pc_price_flow_detail, object>>>();
            //主键
            properties.Add((e) => e.row_id);
            properties.Add((e) => e.item_no);
            //调整信息
            properties.Add((e) => e.memo);
            properties.Add((e) => e.sheet_no);
            properties.Add((e) => e.new_price);
            properties.Add((e) => e.new_price1);
            properties.Add((e) => e.new_price2);
            properties.Add((e) => e.new_price3);
            properties.Add((e) => e.new_price4);
            properties.Add((e) => e.new_price5);
            properties.Add((e) => e.new_vip1);
            properties.Add((e) => e.new_vip2);
            properties.Add((e) => e.new_vip3);
            properties.Add((e) => e.new_vip4);
            properties.Add((e) => e.new_vip5);
            properties.Add((e) => e.old_base1);
            properties.Add((e) => e.old_base2);
            properties.Add((e) => e.old_base3);
            properties.Add((e) => e.old_base4);
            properties.Add((e) => e.old_base5);
            properties.Add((e) => e.old_base6);
            properties.Add((e) => e.old_base7);
            properties.Add((e) => e.old_base8);
            properties.Add((e) => e.new_base1);
            properties.Add((e) => e.new_base2);
            properties.Add((e) => e.new_base3);
            properties.Add((e) => e.new_base4);
            properties.Add((e) => e.new_base5);
            properties.Add((e) => e.new_base6);
            properties.Add((e) => e.new_base7);
            properties.Add((e) => e.new_base8);
            return properties;
        }


        /// <summary>
        /// Maps one DTO row onto a new detail entity under the given sheet number, with price_type
        /// always "1".
        /// </summary>
        protected override t_pc_price_flow_detail CreateDetail(string sheetNo, PXDetailDTO dto)
        {
            // Each old/new pair comes from matching DTO fields, so sale_min_price lands in
            // new_price5, the column UpdateSaleMinPrice reads. Nullable vip2 to vip5 and base1 to
            // base8 values become 0 when absent.
            return new t_pc_price_flow_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                price_type="1",
                old_price = dto.old_price,
                new_price = dto.price,
                old_price1 = dto.old_sale_price,
                new_price1 = dto.sale_price,

                old_price2 = dto.old_vip_price,
                new_price2 = dto.vip_price,

                old_price3 = dto.old_base_price,
                new_price3 = dto.base_price,

                old_price4 = dto.old_scheme_price,
                new_price4 = dto.scheme_price,

                old_price5 = dto.old_sale_min_price,
                new_price5 = dto.sale_min_price,

                old_vip2 = dto.old_vip_price2 ?? 0,
                new_vip2 = dto.vip_price2 ?? 0,

                old_vip3 = dto.old_vip_price3 ?? 0,
                new_vip3 = dto.vip_price3 ?? 0,

                old_vip4 = dto.old_vip_price4 ?? 0,
                new_vip4 = dto.vip_price4 ?? 0,

                old_vip5 = dto.old_vip_price5 ?? 0,
                new_vip5 = dto.vip_price5 ?? 0,

                old_base1 = dto.old_base_price1 ?? 0,
                new_base1 = dto.base_price1 ?? 0,

                old_base2 = dto.old_base_price2 ?? 0,
                new_base2 = dto.base_price2 ?? 0,

                old_base3 = dto.old_base_price3 ?? 0,
                new_base3 = dto.base_price3 ?? 0,

                old_base4 = dto.old_base_price4 ?? 0,
                new_base4 = dto.base_price4 ?? 0,

                old_base5 = dto.old_base_price5 ?? 0,
                new_base5 = dto.base_price5 ?? 0,

                old_base6 = dto.old_base_price6 ?? 0,
                new_base6 = dto.base_price6 ?? 0,

                old_base7 = dto.old_base_price7 ?? 0,
                new_base7 = dto.base_price7 ?? 0,

                old_base8 = dto.old_base_price8 ?? 0,
                new_base8 = dto.base_price8 ?? 0
            };
        }

        /// <summary>
        /// 批量调价后的最低售价和商品信息中的最低售价一致
        /// </summary>
        public void UpdateSaleMinPrice(string[] branch_list, string priceList, string sheet_no)
        {
            try
            {
                // Acts only when the branch list has an entry exactly equal to "0000" and
                // priceList is long enough to have an 18th character.
                if (branch_list.Contains("0000") && priceList.Length >= 18)
                {
                    // Index 17 is the 18th character; only the value "1" turns the copy on.
                    string subres = priceList.Substring(17, 1);
                    if (subres .Equals("1"))
                    {
                        // Maps each item number on this sheet to its stored new_price5.
                        var UPitemNo = Repository.t_pc_price_flow_detail.Where(x => x.sheet_no == sheet_no).ToDictionary(a => a.item_no, a => a.new_price5);
                        var items = Repository.t_bd_item_info.Where(a => UPitemNo.Keys.Contains(a.item_no));
                        foreach (var item in items)
                        {
                            // Changes only tracked entities; nothing is saved here, so the
                            // caller's SaveChanges is what persists these values.
                            item.sale_min_price = UPitemNo.FirstOrDefault(x => x.Key == item.item_no).Value;
                        }

                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override PXMasterDTO ApproveSheet(PXMasterDTO mstDTO, List<PXDetailDTO> detDTOs,
                                                    string operId, string operName,
                                                    string branchNo, string branchName,
                                                    ref string err,
                                                    FocusHelper focus = null)
        {
            // One transaction covers marking the master approved and updating item minimum prices,
            // so both are kept or both are dropped.
            var transaction = Repository.Database.BeginTransaction();
            bool committed = false;
            try
            {
                var master = this.CreateApproveMaster(mstDTO, operId, branchNo);
                // These details are built only so BeforeApprove can check them; this method does
                // not save them.
                List<t_pc_price_flow_detail> details = detDTOs.Select(a => this.CreateDetail(master.sheet_no, a)).ToList();
                // On rejection err comes from BeforeApprove and null is returned; nothing was
                // committed, and the finally block disposes the transaction.
                if (!this.BeforeApprove(master, details, operId, branchNo, ref err))
                    return null;

                var old = Repository.t_pc_price_flow_master.FirstOrDefault(x => x.sheet_no == mstDTO.sheet_no);
                old.confirm_man = operId;
                old.work_date = DateTime.Now;
                old.approve_flag = "1";

                // A null list becomes empty, so "0000" is not found and no prices are copied. For
                // example, "0000|0101" splits into "0000" and "0101".
                string[] branch_list = (old.branch_list ?? string.Empty).Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                // Must run before SaveChanges so its item changes are saved in the same
                // transaction.
                this.UpdateSaleMinPrice(branch_list, old.price_list, master.sheet_no);

                Repository.SaveChanges();

                transaction.Commit();
                committed = true;

                // Past Commit a failure is reported through err, with nothing to roll back.
                this.DealApproveReturnMasterDTO(mstDTO, old, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                transaction.Rollback();
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                // The flag keeps Rollback from being called on a committed transaction when
                // DealApproveReturnMasterDTO throws after the commit.
                if (!committed)
                {
                    transaction.Rollback();
                }
                err = ex.Message;
                return null;
            }
            finally
            {
                transaction.Dispose();
            }
        }

        protected override void DealApproveReturnMasterDTO(PXMasterDTO mstDTO, t_pc_price_flow_master master,
                                                            string operId, string operName,
                                                            string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;

            // Splits the DTO's own branch list, not the stored master's.
            string[] sp = mstDTO.branch_list.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            var branchs = Repository.t_bd_branch_info.Where(e => sp.Contains(e.branch_no)).ToList();
            var list = sp.Select(x =>
            {
                // Branches are fetched by exact number but matched here with StartsWith. A code
                // with no match becomes an empty string, so that entry leaves only its separator.
                var z = branchs.FirstOrDefault(y => y.branch_no.StartsWith(x));
                if (z == null)
                    return string.Empty;
                return string.Format("{0}[{1}]", z.branch_name, x);
            });
            // Joins the entries with ";". For example, "0101|0202" with both found becomes
            // "nameA[0101];nameB[0202]".
            mstDTO.branch_list = list.Aggregate((x, y) => x + ";" + y);

        }
    }
}
