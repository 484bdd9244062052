/*
 * Terminates a transfer sheet and, before the transaction commits, writes a reverse sheet for it.
 * StopSheet checks its arguments, builds a stop master from the DTO and runs the validator and the
 * BeforeStop hook. It then writes the chosen master columns and calls GenNewDOOrder. That method
 * copies the stored sheet into a new sheet with a negated amount, moves the stored detail and
 * barcode rows onto the new number, saves it and then approves it. AfterStop and the DTO refresh
 * run only after the commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;

using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Cache;
namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region 加载参数信息

        /// <summary>
        /// Both flags are read once per service instance and are true only when the setting is
        /// exactly "1"; an unset setting falls back to "0", which makes the flag false.
        /// </summary>
        public DOAppService()
            : base(new DOValidator())
        {
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
            _chAppSrv = new CHAppService();
            _cache = new Cache();
            //是否查询并显示供应商售价重新获取
            isQuerySalePrice = this._sysSetSrv.GetSystemValByVarId("do_query_sale_price", "0").Equals("1");
            isZBInOut = this._sysSetSrv.GetSystemValByVarId("dcm_in_out", "0").Equals("1");
        }

        #endregion

        /// <summary>
        /// 单据终止方法
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <returns></returns>
        public override DOMasterDTO StopSheet(DOMasterDTO mstDTO,
            List<DODetailDTO> detDTOs,
            string operId,
            string operName,
            string branchNo,
            string branchName,
            ref string err)
        {
            //参数验证
            if (mstDTO == null)
            {
                // These argument checks sit outside the try blocks, so they reach the caller as
                // exceptions instead of being turned into a message in err.
                throw new ArgumentNullException("mstDTO");
            }
            if (detDTOs == null)
            {
                throw new ArgumentNullException("detDTOs");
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
                #region 构造数据

                //构造数据库实体
                var master = CreateStopMaster(mstDTO, operId, branchNo);
                // Every detail entity is keyed to the DTO's sheet number, the same number the stop
                // master carries.
                var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();

                #endregion
                //事物开始
                DbContextTransaction trans = Repository.Database.BeginTransaction();

                try
                {
                    //终止前业务数据验证
                    bool bv = this.BusinessValidator.ValidateBeforeStop(master, details, ref err);
                    if (!bv)
                    {
                        // A failed validation returns null with err filled by the validator;
                        // nothing is committed, and the finally block disposes the transaction.
                        return null;
                    }

                    //终止前处理(处理逻辑)
                    this.BeforeStop(master, details, operId, branchNo);
                    //更新Master
                    var properties = this.GetMasterStopProperties();
                    // Only the properties returned by GetMasterStopProperties are written, so the
                    // partly filled master does not overwrite the other stored columns.
                    this.Repository.UpdateProperties(master, properties);
                    this.Repository.Save();

                    #region 添加反向单据逻辑
                    //状态判断：全部终止、自动终止时，需要回调单据添加反向单据。
                    //实际使用时，只能由“DOG-移入登记单（DO）、DOG-移出申请单（DOS）”使用
                    if (!this.GenNewDOOrder(master, operId, operName, branchNo, branchName, ref err))
                    {
                        // If the reverse sheet cannot be saved, the stop is not committed either,
                        // and the caller gets null with err set.
                        return null;
                    }
                    #endregion

                    //提交
                    trans.Commit();
                    //终止后处理(处理逻辑)
                    this.AfterStop(master, details, operId, branchNo);
                    //处理终止返回的DTO
                    this.DealStopReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                    // The caller receives its own DTO instance, as updated by
                    // DealStopReturnMasterDTO.
                    return mstDTO;
                }
                catch (Exception e)
                {
                    // Any exception after the transaction begins rolls everything back, and only
                    // the message is handed back through err.
                    trans.Rollback();
                    err = e.Message;
                    return null;
                }
                finally
                {
                    if (trans != null)
                        trans.Dispose();
                }
            }
            catch (Exception e)
            {
                // This catch covers failures while building the entities or starting the
                // transaction.
                err = e.Message;
                return null;
            }
        }

        /// <summary>
        /// 生成移入单、DOG移出申请单  CH移出申请单、反向单据
        /// </summary>
        /// <param name="master"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool GenNewDOOrder(t_im_sheet_master master, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            // The reverse sheet is copied from the stored row, not from the partly filled master
            // passed in; if no row matches, the dereference below throws into StopSheet's catch.
            t_im_sheet_master orgMaster = base.Repository.t_im_sheet_master.FirstOrDefault(c => c.sheet_no == master.sheet_no);

            t_im_sheet_master tagMaster = new t_im_sheet_master();
            DateTime operDate = DateTime.Now;
            tagMaster.branch_no = orgMaster.branch_no;
            tagMaster.order_man = orgMaster.order_man;
            tagMaster.memo = "反冲单：终止调出单[" + orgMaster.sheet_no.Trim() + "]";
            tagMaster.supcust_no = orgMaster.supcust_no;
            tagMaster.d_branch_no = orgMaster.d_branch_no;
            tagMaster.oper_date = operDate;
            tagMaster.oper_id = operId;
            tagMaster.time_stamp = orgMaster.time_stamp;
            tagMaster.voucher_no = "";
            tagMaster.sale_way = orgMaster.sale_way;

            // The new number comes from the sheet-number service for type "DO" and the operating
            // branch, not the original sheet's branch.
            tagMaster.sheet_no = _sheetNoSrv.GetSheetNo("DO", branchNo);
            tagMaster.branch_flag = branchNo;
            // The sheet is first saved as not approved and is only approved in the second step
            // below.
            tagMaster.approve_flag = ApproveFlag.NotApproved;
            tagMaster.order_status = OrderStatus.Not;
            tagMaster.db_no = "-";
            tagMaster.trans_no = "DO";
            // The amount is negated, so an original total of 250 gives -250 on the reverse sheet.
            tagMaster.sheet_amt = orgMaster.sheet_amt * -1;

            // The stored detail rows of the original sheet are loaded and given the new sheet
            // number before SaveNew receives them.
            List<t_im_sheet_detail> details = base.Repository.t_im_sheet_detail.Where(p => p.sheet_no == orgMaster.sheet_no).ToList();
            details.ForEach(p => p.sheet_no = tagMaster.sheet_no);

            List<t_im_sheet_barcode_qty> barcodeDetails = base.Repository.t_im_sheet_barcode_qty.Where(p => p.sheet_no == orgMaster.sheet_no).ToList();
            barcodeDetails.ForEach(p =>
            {
                p.sheet_no = tagMaster.sheet_no;
                // Barcode rows take the same operation time as the new master's oper_date.
                p.create_date = operDate;
            });
            if (!this.SaveNew(tagMaster, details, barcodeDetails, operId, branchNo, ref err))
            {
                // SaveNew reports failure through err, and StopSheet then returns null without
                // committing.
                return false;
            }
            
            #region 审批新单
            // Status "5" is the same value CreateStopMaster uses for full termination, so the
            // reverse sheet is stored as already finished and approved.
            tagMaster.order_status = "5";
            tagMaster.confirm_man = operId;
            tagMaster.work_date = operDate;
            tagMaster.approve_flag = ApproveFlag.Approved;

            //更新Master
            var master_properties = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>>();
            master_properties.Add(e => e.order_status);
            master_properties.Add(e => e.approve_flag);
            master_properties.Add(e => e.confirm_man);
            master_properties.Add(e => e.work_date);
            this.Repository.UpdateProperties(tagMaster, master_properties);
            this.Repository.Save();
            #endregion
            return true;
        }
        /// <summary>
        /// 构造终止master
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_im_sheet_master CreateStopMaster(DOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                // A null DTO yields a null master; StopSheet rejects a null DTO before it ever
                // gets here.
                return null;
            }

            // Only the key, branch, supplier, operator, time-stamp, status and memo fields are
            // filled, because the stop only needs these.
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            //移入单号
            master.voucher_no = dto.voucher_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.order_status = "5"; // 单状态为5全部终止
            master.memo = dto.memo;
            return master;
        }
    }
}
