/*
 * Adds to the sales application service the checks on whether items may be sold, read-only
 * pass-throughs to sales, purchasing and customer settings services, a customer credit and
 * receivables summary, and paged lookup of sheet detail lines. Both item checks apply an extra
 * rule only when the "TradeVersions" system value is "A". That rule joins the combine/split table
 * to item records whose combine_sta is "4" and whose sale_flag is "1" or "2", and yields the
 * component item numbers. The results go back through the ref msg argument. The two GetDetails
 * overloads validate arguments first, then query through GetInnerDetails and convert rows with
 * GetDetailDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 销售应用服务
    /// </summary>
    public partial class SSAppService : BaseFSBusinessAppService<SSMasterDTO, SSDetailDTO, SSOrderDTO, SSItemDTO, BaseBarcodeQtyDTO, Entity.t_wm_sheet_master, Entity.t_wm_sheet_detail>
    {
        /// <summary>
        /// Builds an HTML-style warning text in msg and returns true whatever it finds, so callers
        /// must inspect msg rather than the return value. Each group starts with "&lt;br&gt;" and a
        /// heading, lists item numbers joined by commas, and has its trailing comma cut off before
        /// "。" is added. For example, stopped items A and C give "&lt;br&gt;已停售：A,C。".
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            var innerItems = items;
            msg = string.Empty;
            if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
            {
                // Loads into memory every component item_no whose combined item is retired or
                // stopped under combine_sta "4", so the Contains below runs on a list rather than
                // in SQL.
                var combItemNos = Repository.t_bd_item_combsplit.Join(Repository.t_bd_item_info.Where(e => e.combine_sta == "4" && (e.sale_flag == "2" || e.sale_flag == "1")), t1 => t1.comb_item_no, i => i.item_no, (t1, i) => t1.item_no).ToList();
                var autoTransItems = innerItems.Where(e => combItemNos.Contains(e.item_no)).ToList();
                if (autoTransItems.Count > 0)
                {
                    msg = string.Empty;
                    string message = string.Empty;
                    foreach (var item in autoTransItems)
                    {
                        if (string.IsNullOrWhiteSpace(message))
                        {
                            message = "<br>淘汰和停售的自动转货主商品和成分商品：";
                        }
                        message += string.Format("{0},", item.item_no);
                    }
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        message = message.Substring(0, message.Length - 1);
                        msg += message + "。";
                    }
                }
            }
            // Sale_flag "1" is reported under the stopped-sale heading and "2" under the retired
            // heading; any other flag adds nothing.
            var notSaleItems = innerItems.Where(x => x.sale_flag == "1" || x.sale_flag == "2").ToList();
            if (notSaleItems.Count > 0)
            {
                string msg1 = string.Empty;
                string msg2 = string.Empty;
                foreach (var item in notSaleItems)
                {
                    if (item.sale_flag == "1")
                    {
                        if (string.IsNullOrWhiteSpace(msg1))
                        {
                            msg1 = "<br>已停售：";
                        }
                        msg1 += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(msg2))
                        {
                            msg2 = "<br>已淘汰：";
                        }
                        msg2 += string.Format("{0},", item.item_no);
                    }
                }
                if (!string.IsNullOrWhiteSpace(msg1))
                {
                    msg1 = msg1.Substring(0, msg1.Length - 1);
                    msg += msg1 + "。";
                }
                if (!string.IsNullOrWhiteSpace(msg2))
                {
                    msg2 = msg2.Substring(0, msg2.Length - 1);
                    msg += msg2 + "。";
                }
            }
            return true;
        }
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            bool isValid = true;
            // Rebuilds the full component list on every call, so checking many items repeats this
            // query once per item.
            if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A" && Repository.t_bd_item_combsplit.Join(Repository.t_bd_item_info.Where(e => e.combine_sta == "4" && (e.sale_flag == "2" || e.sale_flag == "1")), t1 => t1.comb_item_no, i => i.item_no, (t1, i) => t1.item_no).ToList().Contains(item.item_no))
            {
                isValid = false;
                // Appends rather than assigns, so text already in msg from earlier checks is kept.
                msg += "自动转货主商品已经淘汰或者停售了，所以成分商品也不允许销售！";
            }
            return isValid;
        }
        /// <summary>
        /// 会员管理方式
        /// </summary>
        public string VipManageByArea
        {
            // Each property read calls the settings service again; nothing is cached here.
            get { return _ssSetSrv.VipManageByArea(); }
        }
        /// <summary>
        /// 销售小票有效天数
        /// </summary>
        public int SSValidDay
        {
            get
            {
                return _ssSetSrv.SSValidDay();
            }
        }
        /// <summary>
        /// 开销售小票时，按最低分店成本价限价
        /// </summary>
        public bool PromptPriceBelowCost
        {
            get
            {
                return _ssSetSrv.PromptPriceBelowCost();
            }
        }
        /// <summary>
        /// 付款有效天数
        /// </summary>
        public int PayValidDay
        {
            get
            {
                return _poSetSrv.PayValidDay();
            }
        }
        /// <summary>
        /// 根据会员来源单据的优惠价来自动保存会员享受的优惠价
        /// </summary>
        public bool AutoCalcPrice
        {
            get { return _ssSetSrv.AutoCalcPrice(); }
        }
        /// <summary>
        /// 判断客户是否超过可赊销额度
        /// </summary>
        /// <param name="custId"></param>
        /// <returns></returns>
        public bool isOverCredit(string custId)
        {
            // The credit decision is made entirely by the customer validation service.
            return _custValid.ValidOverCredit(custId);
        }

        /// <summary>
        /// 客户的信用额度与往来欠款：本单已付、本单欠款、上一张未结清单据的欠款、累计欠款，剩余额度为额度减累计欠款
        /// </summary>
        public FmRecpayFlowAndCreditDTO GetFmRecpayFlowAndCreditDTO(string custNo, string sheetNo)
        {
            // isJMDShop is always false here, and every amount starts from a known value even when
            // the customer has no records.
            var dto = new FmRecpayFlowAndCreditDTO { supcust_no = custNo, isJMDShop = false };
            // Only records with supcust_flag "C" count as customers; a missing record or a null
            // limit gives a credit limit of 0.
            var cust = Repository.t_bd_supcust_info.FirstOrDefault(c => c.supcust_no == custNo && c.supcust_flag == "C");
            dto.credit_amt = cust == null ? 0 : (cust.credit_amt ?? 0);
            //已审核的费用单
            dto.pri_amt = Repository.t_fm_charge_master.Where(c => c.supcust_no == custNo && c.approve_flag == "1").Sum(c => c.sheet_amt) ?? 0;
            // Every later figure is derived from this customer's receivable/payable flow rows.
            var flows = Repository.t_fm_recpay_flow.Where(f => f.supcust_no == custNo);
            //本单往来流水，之前的未结清单据以本单流水的日期为界
            DateTime? cutoff = DateTime.Now;
            dto.already_amt = 0;
            dto.should_amt = 0;
            // With no sheet number, this sheet's figures stay 0 and the cutoff stays at the
            // current time.
            if (!string.IsNullOrEmpty(sheetNo))
            {
                var own = flows.Where(f => f.voucher_no == sheetNo);
                dto.already_amt = own.Sum(f => f.already_amt) ?? 0;
                // should_amt holds what is still unpaid on this sheet, not the gross amount. For
                // example, a flow with should 500 and already 200 gives already_amt 200 and
                // should_amt 300.
                dto.should_amt = own.Sum(f => f.should_amt - f.already_amt) ?? 0;
                // The cutoff becomes the latest flow date of this sheet, or stays at now if the
                // sheet has no flows.
                cutoff = own.Max(f => f.oper_date) ?? cutoff;
            }
            //上一笔未结清单据
            string lastSheetNo = flows.Where(f => f.oper_date < cutoff && f.should_amt > f.already_amt).Max(f => f.voucher_no);
            dto.last_amt = flows.Where(f => f.voucher_no == lastSheetNo).Sum(f => f.should_amt - f.already_amt) ?? 0;
            // Total debt covers every unsettled flow of the customer, including this sheet.
            dto.total_amt = flows.Sum(f => f.should_amt - f.already_amt) ?? 0;
            // Can be negative when debt exceeds the limit; for example, a limit of 1000 and a debt
            // of 1300 give -300.
            dto.credit_use_amt = dto.credit_amt - dto.total_amt;
            return dto;
        }
        /// <summary>
        /// 查询销售单据下的所有明细,当商品编号存在重复的时候，不自动合并
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="total">返回总数</param>
        /// <returns>pageIndex从0开始</returns>
        public List<SSDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // Arguments are validated before any query runs; pageIndex is zero-based.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            var retval = new List<SSDetailDTO>();

            // Paging and the total count are decided by GetInnerDetails; total is set from there
            // even when no rows convert.
            IQueryable<Entity.t_wm_sheet_detail> sheetDetailList = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            List<SSDetailDTO> details = GetDetailDTO(sheetDetailList, branchNo);
            // The result is never null, only empty when GetDetailDTO returns null or nothing.
            if (details != null && details.Any())
            {
                retval.AddRange(details);
            }

            return retval;
        }

        /// <summary>
        /// 查询销售单据下的所有明细,当商品编号存在重复的时候，不自动合并
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">是否升序</param>
        /// <param name="total">返回总数</param>
        /// <returns>pageIndex从0开始</returns>
        public List<SSDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            var retval = new List<SSDetailDTO>();

            // The sort field and direction go to the query and are applied again below to the
            // converted rows.
            IQueryable<Entity.t_wm_sheet_detail> sheetDetailList = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            List<SSDetailDTO> details = GetDetailDTO(sheetDetailList, branchNo);
            if (details != null && details.Any())
            {
                retval.AddRange(details);
            }

            //排序
            retval = OrderByDetailDTOList(retval)(sort)(asc);

            return retval;
        }
    }
}
