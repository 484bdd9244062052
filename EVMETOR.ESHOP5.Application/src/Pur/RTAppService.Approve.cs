/*
 * Implements the save, approval, query and export-name hooks of RTAppService for sheets stored in
 * t_pm_sheet_master and t_pm_sheet_detail. After a new or updated sheet is saved, details whose
 * items have combine_sta "1" trigger a stored procedure on the sheet number, and err gets a notice
 * listing those items. Before approval, detail rows with zero real_qty and send_qty are removed,
 * validated and saved as deletions, and then the base approval runs. Approval writes only the
 * three header columns that CreateApproveMaster fills for it. GetOrdersByWhere checks its paging
 * arguments, queries masters and joins branch names into RTOrderDTO rows.
 */
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO,
        t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region 页面操作方法

        /// <summary>
        /// Lists the detail columns the update save writes; a column left out here keeps its stored
        /// value even if the DTO changed it.
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var retList = new List<Expression<Func<t_pm_sheet_detail, object>>>();
            retList.Add(e => e.item_no);
            retList.Add(e => e.large_qty);
            retList.Add(e => e.memo);
            retList.Add(e => e.order_qty);
            retList.Add(e => e.orgi_price);
            retList.Add(e => e.produce_date);
            retList.Add(e => e.real_qty);

            retList.Add(e => e.row_id);
            retList.Add(e => e.sale_price);
            retList.Add(e => e.send_qty);
            retList.Add(e => e.sheet_no);
            retList.Add(e => e.sub_amt);
            retList.Add(e => e.tax);
            retList.Add(e => e.valid_price);
            retList.Add(e => e.valid_date);
            retList.Add(e => e.produce_date);
            retList.Add(e => e.item_barcode);

            return retList;
        }

        /// <summary>
        /// The combine-item conversion runs before the base hook, so the base hook is skipped only
        /// if the conversion returns false.
        /// </summary>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details,
            string operId, string branchNo,
            ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Same order as AfterNewSave: the conversion runs over the full details list first, not
        /// over the added, deleted or updated subsets.
        /// </summary>
        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details,
            List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 捆绑强转成分
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
        {
            // If details is empty, itemNos is empty, the query finds nothing and no procedure
            // runs.
            var itemNos = details.Select(e => e.item_no).ToList();
            // The query reads from the item table, so an item repeated in details still shows up
            // once per matching item row.
            var q = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var combiItemNOs = q.ToList();

            //强转成分－－捆绑进入的是总部商品编码item_no,保存后其childItemNos属性为有效数据
            if (combiItemNOs != null && combiItemNOs.Count > 0)
            {
                //提示
                string combiItemMsg = "";
                foreach (var item in combiItemNOs)
                {
                    combiItemMsg += item + ",";
                }
                //提示：商品[001]是捆绑商品，将被转换成成分商品出库!
                if (!string.IsNullOrEmpty(combiItemMsg))
                {
                    // err holds this notice even though the method still returns true, so callers
                    // may see a non-empty err on a successful save.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品出库!", combiItemMsg.Trim(','));
                }
                //转换
                System.Data.SqlClient.SqlParameter pSheetNo = new System.Data.SqlClient.SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20) { Value = master.sheet_no.Trim() };
                // The procedure runs against the rows already saved, found by the trimmed sheet
                // number sent as varchar(20); the in-memory details list is not reloaded
                // afterwards.
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", pSheetNo);//执行保存过程,转换会影响明细
            }
            return true;
        }

        /// <summary>
        /// A null DTO returns null. Otherwise the master is built only from the header fields
        /// copied below.
        /// </summary>
        protected override t_pm_sheet_master CreateApproveMaster(RTMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            var sm = new t_pm_sheet_master();
            sm.sheet_no = dto.sheet_no;
            sm.branch_no = dto.branch_no;
            sm.voucher_no = dto.voucher_no;
            sm.supcust_no = dto.sup_no;
            sm.pay_date = dto.pay_date;
            sm.order_man = dto.order_man;
            sm.time_stamp = dto.time_stamp;

            // The confirming operator and the server's local time are recorded here. They are
            // written together with approve_flag through the list from GetMasterApproveProperties.
            sm.confirm_man = operId;
            sm.work_date = System.DateTime.Now;

            //处理审核标志
            sm.approve_flag = ApproveFlag.Approved;

            return sm;
        }

        /// <summary>
        /// Only these three columns are listed, so the other fields CreateApproveMaster sets are
        /// not written by this list.
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            var retList = new List<Expression<Func<t_pm_sheet_master, object>>>();

            retList.Add(e => e.approve_flag);
            retList.Add(e => e.confirm_man);
            retList.Add(e => e.work_date);
            return retList;
        }
        /// <summary>
        /// Any exception is caught and turned into err plus false, so approval stops without the
        /// exception reaching the caller.
        /// </summary>
        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                /*删除实验品为0并且退货数量为0的信息,因为退货数量为0目前对退货商品审核和修改没有实际意义,无法区分是直接新增还是来源于其他单据复制得到的,
                 * 所以需删除实验品和退货数量为0的信息(多码商品没有退货数量他返回来的值right.send_qty是0,所以也要删除)如果是通过采购入库单复合生成退货单的话,以防
                 * 采购入库单的因为修改导致之前生成的退货单明细信息的数量为0而有草稿状态下的退货单通过审核保存会丢失之前复合出来的明细信息(之前复合出来的信息其实是保存在
                 * 后台的,1.在复合生成了退货单基础上还可能在采购入库单上修改了明细信息,2.并且修改完采购入库单后要再去复合生成一个新的退货单) 回报:bugID:1216 */
                var listDel = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();//这里的0实际上是decimal类型,0==0.实际是0m==0m
                // Rows are removed, validated and saved only when some qualify. Otherwise control
                // goes straight to the base approval.
                if (listDel != null && listDel.Count > 0)
                {
                    foreach (var d in listDel)
                    {
                        // Removes rows from the caller's list itself, so the base hooks after this
                        // see the shortened list. Example: three rows, one with real_qty 0 and
                        // send_qty 0, leave two rows and one deleted row.
                        details.Remove(d);
                    }
                    // If every row had zero quantities, approval fails, because an empty sheet
                    // can't be approved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    //为了防止任意修改从传过来的数据“不涉及数据库的数据插入和修改”,这里会进行数据校验目前是验证明细商品的数据
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details,
                        null, null,
                        listDel, ref err))
                    {
                        return false;
                    }
                    // Saves the removed rows as deletions, with no added or updated rows, so the
                    // database matches the shortened list before the base approval.
                    if (!SaveUpdate(master, details, null, listDel, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Passes straight to the base hook.
        /// </summary>
        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details,
            string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        public override List<RTOrderDTO> GetOrdersByWhere(List<Expression<Func<t_pm_sheet_master, bool>>> wheres, string areaNo,
            int? pageIndex, int? pageSize, Expression<Func<RTOrderDTO, object>> orderBy, bool asc,
            out int total)
        {
            // A null pageIndex or pageSize skips these checks and is passed to the repository
            // query as is.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            // total comes from the repository query through its out parameter.
            var retList = new List<RTOrderDTO>();
            //查询符合条件的单据
            var q = Repository.Query<t_pm_sheet_master, DateTime?>(wheres, e => e.oper_date, false,
                pageIndex, pageSize, out total);

            #region 迁移自IShopQueryService.GetPmmstForBill方法

            //bill_no/sender_no/receiver_no为换货单独有字段
            var q1 = from p in q
                     from d in Repository.t_bd_branchinfo.Where(e => e.branch_no == p.branch_no)
                     select new RTOrderDTO
                     {
                         // The second from clause is an inner join on branch_no, so a master with
                         // no matching branch row is left out of the results. The amount-before,
                         // amount-after, entry_type, oper_name and item_count fields get fixed
                         // values.
                         sub_amt = p.sub_amt,
                         sub_amt_after = 0,
                         sub_amt_before = 0,
                         branch_no = p.branch_no,
                         branch_name = d.full_name,

                         oper_date = p.oper_date,
                         @operator = p.@operator,
                         sheet_no = p.sheet_no,
                         cons_no = p.cons_no,//合同 cons_no
                         memo = p.memo,
                         sheet_sta = p.sheet_sta,
                         finish_flag = p.finish_flag,
                         entry_type = 0,//是否在途 0不在途 1 服装上货在途

                         oper_name = string.Empty,
                         item_count = 0,//需要查询,单独取出
                     };

            #endregion

            // The caller's orderBy is applied to the projected DTO query. With no orderBy, the
            // order set by the repository query stays.
            if (orderBy != null)
            {
                if (asc)
                {
                    q1 = q1.OrderBy(orderBy);
                }
                else
                {
                    q1 = q1.OrderByDescending(orderBy);
                }

            }
            // The query executes here.
            var retSheets = q1.ToList();

            if (retSheets != null && retSheets.Count > 0)
            {
                retList.AddRange(retSheets);
            }

            return retList;
        }

        /// <summary>
        /// Matches sheet_no exactly, with no trimming.
        /// </summary>
        public override List<t_pm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_pm_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// A fixed prefix goes before the name that the base class builds.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string str = base.GenerateItemDetailsExportFileName(sheetNo);
            str = "采购退货通知" + str;
            return str;
        }

        /// <summary>
        /// Uses the same prefix as the item-details export name.
        /// </summary>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string str = base.GenerateItemNoExportFileName(sheetNo);
            str = "采购退货通知" + str;
            return str;
        }

        /// <summary>
        /// Uses the base where-expressions unchanged, with no sheet-specific filter added.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var retList = CreateBaseWhereExpr(dicQueryParams);

            return retList;
        }
        #endregion
    }
}
