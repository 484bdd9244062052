/*
 * Implements the sheet operations of CFAppService for a VIP project conversion sheet, which is a
 * master row in t_rm_tend_vip_conver_master with detail rows in t_rm_tend_vip_conver_detail. The
 * overrides map between DTOs and entities for new, updated and approved sheets. ApproveSheet runs
 * its own transaction that writes a payment flow row and deducts the card's stored-value balance
 * when the pay way is "sav". It then calls BeforeApprove, updates the master and calls
 * AfterApprove before committing. GetCFDTOBySelectedCardId prepares candidate detail rows for a
 * card, while AlterPayWay and SetPrintNumber each change one master field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class CFAppService : BaseSheetAppService<CFMasterDTO, CFDetailDTO, CFOrderDTO, Entity.t_rm_tend_vip_conver_master, Entity.t_rm_tend_vip_conver_detail>
    {
        /// <summary>
        /// 修改打印次数
        /// </summary>
        /// <param name="sheetNo"></param>
        public void SetPrintNumber(string sheetNo)
        {
            // Finds the master by exact sheet_no. A null print_num counts as 0, so the first print
            // stores 1 and each later call adds one before saving.
            var master = Repository.t_rm_tend_vip_conver_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            master.print_num = (master.print_num ?? 0) + 1;
            Repository.SaveChanges();
        }

        protected override List<CFDetailDTO> GetDetailDTO(IQueryable<Entity.t_rm_tend_vip_conver_detail> details)
        { 
            // Joins each detail to t_bd_item_info on item_no to get item_name, so a detail without
            // an item record is left out. Stored real_qty comes back as num2, the reverse of
            // CreateDetail. After materialising, rows are ordered and duplicates are dropped by
            // CFDetailsDTOComparer.
            var dtos = (from p in details
                        join i in Repository.t_bd_item_info on p.item_no equals i.item_no
                        select new CFDetailDTO
                        {
                            flow_id = p.flow_id,
                            item_no = p.item_no,
                            item_name = i.item_name,
                            num2 = p.real_qty,
                            num1 = p.num1,
                            sale_price = p.sale_price,
                            comments = p.comments,
                            old_qty = p.old_qty,
                            old_amt = p.old_amt,
                            sheet_no = p.sheet_no,
                            begin_date = p.begin_date,
                            end_date = p.end_date
                        }).ToList().OrderBy(p => p.row_id).Distinct(new CFDetailsDTOComparer()).ToList();
            return dtos;
        } 
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo,ref string err)
        {
            // The argument is trimmed before both deletes, so spaces around the caller's sheet
            // number do not prevent a match.
            sheetNo = sheetNo.Trim();
            Repository.t_rm_tend_vip_conver_master.RemoveRange(Repository.t_rm_tend_vip_conver_master.Where(x => x.sheet_no == sheetNo));// 直接删除主表
            // Details are materialised with ToList and filtered in memory, comparing the stored
            // sheet_no after Trim with the trimmed argument, so stored values padded with spaces
            // still match.
            IEnumerable<Entity.t_rm_tend_vip_conver_detail> details = Repository.t_rm_tend_vip_conver_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo); // 直接删除明细表
            Repository.t_rm_tend_vip_conver_detail.RemoveRange(details);
            // Both removals are sent in one SaveChanges. True comes back only when at least one
            // row was deleted, so a sheet number with no rows gives false.
            return Repository.SaveChanges() > 0;
        }
        protected override Entity.t_rm_tend_vip_conver_master CreateNewMaster(CFMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields null, so callers must check the result.
            if (dto == null)
                return null;

            // A new sheet starts NotApproved, with oper_date set to now and a fresh number from
            // SheetNoService with the "CF" prefix for this branch. card_no is looked up in
            // t_rm_vip_info by the DTO's card_id, and oper_id is taken from the DTO, not from the
            // operId argument.
            Entity.t_rm_tend_vip_conver_master master = new Entity.t_rm_tend_vip_conver_master()
            {
                branch_no = branchNo,
                comments = dto.memo,
                approve_flag = ApproveFlag.NotApproved,
                card_no = Repository.t_rm_vip_info.FirstOrDefault(x => x.card_id == dto.card_id).card_no,
                sheet_amt = dto.sheet_amt,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                com_flag = "0",
                card_id = dto.card_id,
                time_stamp = dto.time_stamp,
                sheet_no = new SheetNoService().GetSheetNo("CF", branchNo),
                trans_no = "CF",
                sale_man_id = dto.sale_id,
                pay_way = dto.pay_way,
                branch_flag = branchNo
            };
            return master;
        }
        /// <summary>
        /// 处理修改后返回的Master DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(CFMasterDTO mstDTO, Entity.t_rm_tend_vip_conver_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Starts from an empty operator so that, when no row matches master.oper_id, oper_name
            // is copied from the empty entity instead of failing.
            Entity.t_sys_operator oper = new Entity.t_sys_operator();
            var query = Repository.t_sys_operator.Where(a => a.oper_id == master.oper_id);
            if (query.Any())
            {
                oper = query.First();
            }
            // Copies back values from the stored master, including the sheet number, time_stamp
            // and print count.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = master.oper_id;
            mstDTO.oper_name = oper.oper_name;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.branch_no = master.branch_no;
        }
        /// <summary>
        /// 修改时创建新的Master
        /// 按应用接口要求，此处master可能为null
        /// 调用时需判断是否为null
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override Entity.t_rm_tend_vip_conver_master CreateUpdateMaster(CFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            // Uses the same mapping as CreateNewMaster, except that dto.sheet_no is kept instead
            // of drawing a new number, so the update targets the same sheet. The sheet is reset to
            // NotApproved and oper_date is set to now.
            Entity.t_rm_tend_vip_conver_master master = new Entity.t_rm_tend_vip_conver_master()
            {
                branch_no = branchNo,
                comments = dto.memo,
                approve_flag = ApproveFlag.NotApproved,
                card_no = Repository.t_rm_vip_info.FirstOrDefault(x => x.card_id == dto.card_id).card_no,
                sheet_amt = dto.sheet_amt,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                com_flag = "0",
                card_id = dto.card_id,
                time_stamp = dto.time_stamp,
                sheet_no = dto.sheet_no,
                trans_no = "CF",
                sale_man_id = dto.sale_id,
                pay_way = dto.pay_way,
                branch_flag = branchNo
            };
            return master;
        }
        /// <summary>
        /// 创建明细类
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override Entity.t_rm_tend_vip_conver_detail CreateDetail(string sheetNo, CFDetailDTO dto)
        {
            // Maps one detail DTO onto the entity under the given sheet number. num2 is stored as
            // real_qty, mirroring GetDetailDTO, and row_id and flow_id are taken from the DTO
            // unchanged.
            return new Entity.t_rm_tend_vip_conver_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                old_qty = dto.old_qty,
                old_amt = dto.old_amt,
                num1 = dto.num1,
                real_qty = dto.num2,
                sale_price = dto.sale_price,
                comments = dto.comments,
                begin_date = dto.begin_date,
                end_date = dto.end_date
            };
        }
        /// <summary>
        /// 创建审核用的Master
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        [Obsolete]
        protected override Entity.t_rm_tend_vip_conver_master CreateApproveMaster(CFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            // Builds the master used by ApproveSheet. It is marked Approved, confirm_man is the
            // approving operId and work_date is now, while oper_date, branch_no and branch_flag
            // are kept from the DTO. card_no is read again from t_rm_vip_info by card_id.
            Entity.t_rm_tend_vip_conver_master master = new Entity.t_rm_tend_vip_conver_master()
            {
                sheet_no = dto.sheet_no,
                card_id = dto.card_id,
                card_no = Repository.t_rm_vip_info.FirstOrDefault(x => x.card_id == dto.card_id).card_no,
                com_flag = "0",
                sale_man_id = dto.sale_id,
                sheet_amt = dto.sheet_amt,
                branch_no = dto.branch_no,
                branch_flag = dto.branch_flag,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                pay_way = dto.pay_way,
                oper_id = dto.oper_id,
                oper_date = dto.oper_date,
                comments = dto.memo,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };
            return master;
        }

        public List<CFDetailDTO> GetCFDTOBySelectedCardId(string card_id,string branch_no, out string msg)
        {
            // msg stays empty unless an unapproved sheet blocks the card.
            msg = string.Empty;
            // 先判断单据中是否存在，未审核的旧记录
            var models = Repository.t_rm_tend_vip_conver_master.Where(s => s.card_id == card_id && s.approve_flag == ApproveFlag.NotApproved).Select(p => p);
            // Any pending NotApproved sheet for this card blocks a new one. The first such sheet's
            // number goes into msg and an empty list is returned.
            if (models.Any())
            {
                string sheetNo = models.First().sheet_no.Trim();
                msg = "会员[" + card_id.Trim() + "]存在单号为[" + sheetNo.Trim() + "]的未审核单据，请先审核此单据！";
                return new List<CFDetailDTO>();
            }

            List<CFDetailDTO> dtos = new List<CFDetailDTO>();
            List<CFDetailDTO> vipItemInfosList = new List<CFDetailDTO>();
            // The first source is the card's existing project balances in t_rm_tend_vip_info,
            // joined to item info for name and current price.
            var vipInfoList = Repository.t_rm_tend_vip_info.Where(t => t.card_id == (card_id));
            // 会员项目的可扣次数需计算，而不从会员项目表取
            var dto = (from f in vipInfoList
                       join p in Repository.t_bd_item_info on f.item_no equals p.item_no
                       select new CFDetailDTO
                       {
                           // The remaining quantity is limit_qty minus real_qty, taken as 0 when
                           // either is null, and old_amt prices that remainder at the item's
                           // current price. For example, limit 10, used 3 and price 50 give
                           // old_qty 7 and old_amt 350.
                           item_no = f.item_no,
                           item_name = p.item_name,
                           sale_price = p.sale_price, // 项目价格，应取item的，不从f中取
                           old_amt = (f.limit_qty - f.real_qty ?? 0) * p.sale_price,
                           old_qty = f.limit_qty - f.real_qty ?? 0,
                           num2 = 0, // 初始化
                           num1 = 0, // 初始化
                           begin_date = f.begin_date,
                           end_date = f.end_date
                       }).ToList();
            dtos.AddRange(dto);

            // The second source is the projects configured for the card's card_type in
            // t_rm_tend_vip_item_info. They are offered with a zero balance and are valid from now
            // to two years ahead; the end date is computed once so all rows share it.
            DateTime afterTwoYearsDateTime = DateTime.Now.AddYears(2);
            var dto2 = (from f in Repository.t_rm_vip_info.Where(t => t.card_id == card_id)
                        join v in Repository.t_rm_tend_vip_item_info on f.card_type equals v.card_type
                        join p in Repository.t_bd_item_info on v.item_no equals p.item_no
                        select new CFDetailDTO
                        {
                            item_no = v.item_no,
                            item_name = p.item_name,
                            sale_price = p.sale_price,
                            old_amt = 0,
                            old_qty = 0,
                            num2 = 0, // 初始化
                            num1 = 0, // 初始化
                            begin_date = DateTime.Now,
                            end_date = afterTwoYearsDateTime
                        }).ToList();
            vipItemInfosList.AddRange(dto2);
            // With no existing balances, all card-type projects are taken as they are. Otherwise a
            // card-type project is added only when its item_no is not already in the list, so an
            // existing balance row is kept instead of a zero-balance one.
            if (dtos.Count < 1)
            {
                dtos.AddRange(vipItemInfosList);
            }
            else
            {
                foreach (var dto3 in vipItemInfosList)
                {
                    CFDetailDTO dto5 = dtos.Find(e => e.item_no == dto3.item_no); //查找是否重复，dtos中没有
                    if (dto5 == null)
                    {
                        dtos.Add(dto3);
                    }
                }
            }
            return dtos;
        }
        public override CFMasterDTO ApproveSheet(CFMasterDTO mstDTO, List<CFDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            #region 事务操作项
            // Arguments are checked before any database work. A null DTO or list, or an empty
            // operator or branch, throws instead of setting err.
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");
            if (String.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (String.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");

            // 防止记录积分时支付方式发生改变
            if (mstDTO.pay_way == "SPY")
            {
                // When the DTO carries "SPY", the pay way stored on the sheet is used instead, so
                // the payment flow and balance steps below see the saved value.
                mstDTO.pay_way = Repository.t_rm_tend_vip_conver_master.FirstOrDefault(p => p.sheet_no == mstDTO.sheet_no).pay_way;
            }
            #endregion
            try
            {
                // The master comes back already marked Approved, and the details reuse its sheet
                // number. If validation fails, null is returned with err filled before any
                // transaction begins.
                var master = CreateApproveMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();

                if (!SheetValidator.ValidateBeforeApprove(master, details, ref err, focus))
                    return null;

                // Everything from here to Commit shares one database transaction, so the payment
                // flow, balance change and master update are kept or discarded together.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        #region 插入流水
                        // Records one payment flow row for the full sheet amount, numbered by
                        // SheetNoService with the "PT" prefix and linked to the sheet through
                        // voucher_no. Its oper_date is the approval time set in
                        // CreateApproveMaster, and oper_id is the approver.
                        Entity.t_rm_payflow model = new Entity.t_rm_payflow();
                        model.flow_no = new SheetNoService().GetSheetNo("PT", branchNo);// 获取一个栏位非空的flow_no
                        model.flow_id = 1;
                        model.card_id = master.card_id;
                        model.card_no = master.card_no;
                        model.pay_card = master.card_no;
                        model.sale_amount = master.sheet_amt;
                        model.branch_no = branchNo;
                        model.pay_way = master.pay_way;
                        model.sell_way = "A";
                        model.coin_no = "RMB";
                        model.coin_rate = 1;
                        model.pay_amount = master.sheet_amt;
                        model.oper_date = master.work_date;
                        model.sale_man = master.sale_man_id;
                        model.oper_id = master.confirm_man;
                        model.memo = "储值卡项目充值";
                        model.voucher_no = master.sheet_no;
                        Repository.Add(model);
                        Repository.Save();
                        #endregion
                        #region 消耗余额
                        // Only the stored-value pay way, compared after Trim and in lower case,
                        // spends the card balance.
                        if (master.pay_way.Trim().ToLower().Equals("sav"))
                        {
                            // Read without tracking. Exactly one card must match both card_id and
                            // card_no; otherwise the method returns without Commit, leaving the
                            // transaction uncommitted when the using block disposes it.
                            var cyVipInfos = Repository.t_rm_vip_info.AsNoTracking().Where(v => v.card_id == master.card_id && v.card_no == master.card_no).ToList();
                            if (cyVipInfos == null || cyVipInfos.Count != 1)
                            {
                                err = "没有找到对应的会员卡！";
                                return null;
                            }
                            var vipInfo = new Entity.t_rm_vip_info();
                            // The balance is stored encrypted. It is decrypted, reduced by
                            // sheet_amt and, if not negative, encrypted again. For example, a
                            // balance of 100 and a sheet of 30 leave 70, while a sheet of 120 sets
                            // err and stops.
                            decimal origin_residualAmt = AmtDeEncrypt.Decrypt(cyVipInfos[0].residual_amt); // 这是个大于等于0的数
                            decimal? residualAmt = origin_residualAmt - master.sheet_amt;
                            if (residualAmt < 0)
                            {
                                err = "会员卡余额不足！";
                                return null;
                            }
                            var en_residualAmt = AmtDeEncrypt.Encrypt(residualAmt.ToString());
                            // A fresh entity carries card_id plus the new values, and
                            // UpdateProperties writes the properties named by
                            // getVipUpdateProperties. consum_amt grows by the sheet amount,
                            // consum_count grows by one and use_num drops by one.
                            vipInfo.card_id = master.card_id;
                            vipInfo.residual_amt = en_residualAmt;
                            vipInfo.consum_amt = cyVipInfos[0].consum_amt + master.sheet_amt; // 存档扣除余额
                            vipInfo.consum_count = cyVipInfos[0].consum_count + 1;
                            vipInfo.use_num = cyVipInfos[0].use_num - 1; // 可使用次数-1
                            vipInfo.modify_date = master.oper_date;
                            vipInfo.modify_oper = master.oper_id;
                            Repository.UpdateProperties(vipInfo, getVipUpdateProperties()); // 更新会员信息表
                            Repository.Save();
                        } 
                        #endregion
                        // Inside the transaction the hooks run in a fixed order: BeforeApprove,
                        // then the master update limited to GetMasterApproveProperties, then
                        // AfterApprove. A false from either hook returns null before Commit.
                        if (!BeforeApprove(master, details, operId, branchNo, ref err))
                            return null;
                        var masterProperties = GetMasterApproveProperties();
                        Repository.UpdateProperties(master, masterProperties);
                        Repository.Save();
                        if (!AfterApprove(master, details, operId, branchNo, ref err))
                            return null;
                        trans.Commit();

                    }
                    catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                    {
                        // A concurrency conflict rolls back and reports that another user changed
                        // the sheet. Any other failure rolls back and passes its message through
                        // err.
                        trans.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception e)
                    {
                        trans.Rollback();
                        err = e.Message;
                        return null;
                    }
                }
                // The caller's DTO is refreshed from the approved master and returned only after a
                // successful commit.
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                return mstDTO;

            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                // These outer handlers cover failures outside the transaction block, such as in
                // CreateApproveMaster, CreateDetail or validation. They report the error the same
                // way, with no transaction to roll back.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception e)
            {
                err = e.Message;
                return null;
            }
        }

        /// <summary>
        /// 更改支付方式(同步完成)
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="payWay"></param>
        /// <returns></returns>
        public CFMasterDTO AlterPayWay(string sheetNo,string payWay)
        {
            using (var trans = Repository.Database.BeginTransaction())
            {
                try
                {
                    // Finds the master by exact sheet number, sets only pay_way and saves inside a
                    // transaction of its own.
                    var master = Repository.t_rm_tend_vip_conver_master.FirstOrDefault(p => p.sheet_no == sheetNo);
                    master.pay_way = payWay;
                    Repository.Update(master);
                    Repository.SaveChanges();
                    trans.Commit();

                }
                catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                {
                    // Both catch blocks roll back without rethrowing or setting any error value.
                    trans.Rollback();
                }
                catch (Exception)
                {
                    trans.Rollback();
                }
            }
            // The sheet is read again through GetMaster in every case, so the returned DTO shows
            // the stored pay way whether or not the change was saved.
            return GetMaster(sheetNo);
        }
    }
}
