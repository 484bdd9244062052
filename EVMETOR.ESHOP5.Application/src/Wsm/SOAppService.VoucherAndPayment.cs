/*
 * Loads sales-order detail lines from a source voucher, reads order and POS settings, computes the
 * open quantity on approved sales orders, records payments against an approved sheet, and expands
 * bundle or auto-processed items into their components. Voucher import takes either of two paths
 * by sheet type. Sheets of type "WO" are read page by page from the order table and converted
 * here. Any other type goes to the base service. Payment writes one receipt/payment master and one
 * detail row and adds to the sheet's paid amount inside a single database transaction, while
 * component expansion is left to stored procedures keyed by sheet number.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Wsm;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService : BaseFSBusinessAppService<
        SOMasterDTO,
        SODetailDTO,
        SOOrderDTO,
        SOItemDTO,
        BaseBarcodeQtyDTO,
        Entity.t_wm_sheet_master,
        Entity.t_wm_sheet_detail
    >
    {
        /// <summary>
        /// 获取导入价外复制的销售明细
        /// </summary>
        public override List<SODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }
            // A null pageIndex or pageSize makes these lifted comparisons false, so nulls pass
            // validation and reach the paged query unchanged.
            if (pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            List<SODetailDTO> dtoList = new List<SODetailDTO>();
            // total is an out parameter; it starts at 0 and each branch below sets it.
            total = 0;
            // Only "WO" vouchers are read from t_order_bill_weixin here; every other sheet type
            // uses the base implementation, which sets total itself.
            if (sheetType == "WO")
            {
                List<Expression<Func<t_order_bill_weixin, bool>>> whereLambdaList = new List<Expression<Func<t_order_bill_weixin, bool>>>();
                whereLambdaList.Add(d => d.sheet_no == voucherNo);
                // Rows are filtered by sheet number and ordered by flow_id, converted to int and
                // then to nullable decimal to fit the key type. The page is applied in the query,
                // and total receives the count from the repository.
                var voucherIQ = this.Repository.Query<t_order_bill_weixin, decimal?>(whereLambdaList, d => (decimal?)(int)d.flow_id, true, pageIndex, pageSize, out total);
                // A null or empty converted list leaves dtoList empty, but total still holds the
                // count from the query.
                var tmpList = ConvertVoucher2DetailDTO(voucherIQ);
                if (tmpList != null && tmpList.Count > 0)
                {
                    dtoList.AddRange(tmpList);
                }
            }
            else
            {
                dtoList = base.ImportVoucherOrderDetails(voucherNo, pageIndex, pageSize, out total);
            }
            return dtoList;
        }

        /// <summary>
        /// 获取导入价外复制的销售明细
        /// </summary>
        public List<SODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // Works the same as the overload above, but passes branchNo both to the voucher
            // conversion and to the base import.
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }
            if (pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            List<SODetailDTO> dtoList = new List<SODetailDTO>();
            total = 0;
            if (sheetType == "WO")
            {
                List<Expression<Func<t_order_bill_weixin, bool>>> whereLambdaList = new List<Expression<Func<t_order_bill_weixin, bool>>>();
                whereLambdaList.Add(d => d.sheet_no == voucherNo);
                var voucherIQ = this.Repository.Query<t_order_bill_weixin, decimal?>(whereLambdaList, d => (decimal?)(int)d.flow_id, true, pageIndex, pageSize, out total);
                var tmpList = ConvertVoucher2DetailDTO(voucherIQ, branchNo);
                if (tmpList != null && tmpList.Count > 0)
                {
                    dtoList.AddRange(tmpList);
                }
            }
            else
            {
                dtoList = base.ImportVoucherOrderDetails(voucherNo, branchNo, pageIndex, pageSize, out total);
            }
            return dtoList;
        }

        /// <summary>
        /// 会员是否区域管理
        /// </summary>
        public string VipManageByArea
        {
            // Each property reads the settings service on every access, so a settings change shows
            // up on the next read.
            get
            {
                return _ssSetSrv.VipManageByArea();
            }
        }
        /// <summary>
        /// 是否签单后支付
        /// </summary>
        public bool PayAfterApprove
        {
            get
            {
                return this._ssSetSrv.PayAfterApprove();
            }
        }
        /// <summary>
        /// POS支付有效天数
        /// </summary>
        public int PayValidDay
        {
            get
            {
                return this._poSetSrv.PayValidDay();
            }
        }
        /// <summary>
        /// POS预售有效天数
        /// </summary>
        public int SSValidDay
        {
            get
            {
                return this._ssSetSrv.SSValidDay();
            }
        }
        /// <summary>
        /// POS门店自动计算批发价
        /// </summary>
        public bool AutoCalcPrice
        {
            get
            {
                return this._ssSetSrv.AutoCalcPrice();
            }
        }

        /// <summary>
        /// POS是否显示预售商品
        /// </summary>
        public bool SODisplayPresale
        {
            get
            {
                return this._ssSetSrv.SODisplayPresale();
            }
        }

        /// <summary>
        /// 商品的预售（已订未发）数量：本机构已审核、未终止且未过期的批发订单中订货数减已发数。
        /// 竖排条码模式下 itemNos 为条码，按条码统计；结果与 itemNos 一一对应
        /// </summary>
        public List<PresellHelp> GetPresellItems(string branchNo, List<string> itemNos, string pattern)
        {
            // In vertical-barcode grid mode both the filter and the grouping key use item_barcode;
            // in every other pattern they use item_no.
            bool byBarcode = pattern == GridPattern.V_BarCode.ToString();
            DateTime date = DateTime.Now.Date;
            // Counts only lines on this branch's "SO" sheets that are approved (approve_flag "1"),
            // whose order_status is not "3" and whose valid_date is today or later. A null
            // quantity counts as 0.
            var lines = from d in Repository.t_wm_sheet_detail
                        join m in Repository.t_wm_sheet_master on d.sheet_no equals m.sheet_no
                        where m.branch_no == branchNo && m.trans_no == "SO" && m.approve_flag == "1"
                            && m.order_status != "3" && m.valid_date >= date
                            && itemNos.Contains(byBarcode ? d.item_barcode : d.item_no)
                        select new { key = byBarcode ? d.item_barcode : d.item_no, qty = (d.real_qty ?? 0) - (d.order_qty ?? 0) };
            // Grouping runs in memory after ToList. For example, two lines for item A with
            // real_qty 10/order_qty 4 and real_qty 5/order_qty 5 sum to 6 + 0 = 6.
            var sums = lines.ToList().GroupBy(l => l.key).ToDictionary(g => g.Key, g => g.Sum(l => l.qty));
            // Output follows itemNos in order, one entry per input, duplicates included; codes
            // with no matching lines get 0.
            return itemNos.Select(no => new PresellHelp
            {
                item_no = no,
                presell_qty = sums.ContainsKey(no) ? sums[no] : 0
            }).ToList();
        }


        /// <summary>
        /// 单据审核后支付，（暂时设计成订货会加价订单才会执行此方法）
        /// </summary>
        public bool PayMoneyAfterApprove(string sheet_no, string pay_type, decimal pay_money, string operId, ref string err, out decimal payMoney)
        {
            payMoney = 0;
            // pay_type "1" means pay the whole sheet amount and ignores pay_money; for any other
            // type, pay_money must be positive.
            if (pay_type != "1" && pay_money <= 0)
            {
                return false;
            }

            var t_wm_sheet_master = this.Repository.t_wm_sheet_master.SingleOrDefault(t => t.sheet_no == sheet_no);
            if (t_wm_sheet_master == null)
            {
                // A missing sheet returns false without setting err, so callers cannot tell it
                // apart from a rejected amount by err alone.
                return false;
            }
            // Takes the first four characters of branch_no for the number prefix. This runs before
            // the try block, so an exception here is not caught and no rollback applies.
            string sheetNo = _sheetNoSrv.GetSheetNo("RP", t_wm_sheet_master.branch_no.Substring(0, 4));
            t_fm_recpay_master master = new t_fm_recpay_master
            {
                sheet_no = sheetNo,
                trans_no = "RP",
                supcust_no = t_wm_sheet_master.supcust_no,
                settle_date = t_wm_sheet_master.pay_date,
                is_bysheet = "1",
                pay_way = string.IsNullOrEmpty(t_wm_sheet_master.pay_way) ? "PTB" : t_wm_sheet_master.pay_way,
                approve_flag = "0",
                oper_id = operId,
                oper_date = DateTime.Now,
                flag_post = "0",

                other2 = t_wm_sheet_master.other,
                other1 = t_wm_sheet_master.other1
            };
            // The detail links the new payment sheet to the source sheet through voucher_no, with
            // discount 1 and currency "RMB".
            t_fm_recpay_detail detail = new t_fm_recpay_detail
            {
                sheet_no = sheetNo,
                voucher_no = t_wm_sheet_master.sheet_no,
                discount = 1,
                chr_selected = "1",
                coin_no = "RMB"
            };

            if (pay_type == "1")
            {
                master.sheet_amt = t_wm_sheet_master.sheet_amt;
                detail.sheet_amt = t_wm_sheet_master.sheet_amt;
                detail.sheet_amt_native = t_wm_sheet_master.sheet_amt;
            }
            else
            {
                master.sheet_amt = pay_money;
                detail.sheet_amt = pay_money;
                detail.sheet_amt_native = pay_money;
            }

            using (var ts = Repository.Database.BeginTransaction())
            {
                try
                {
                    // The first Save inserts the payment as unapproved (approve_flag "0"). The
                    // second Save then marks it approved and adds its amount to the sheet's
                    // paid_amt.
                    this.Repository.Add(master);
                    this.Repository.Add(detail);
                    this.Repository.Save();

                    master.approve_flag = "1";
                    master.confirm_man = operId;
                    master.work_date = DateTime.Now;
                    // A null paid_amt counts as 0; for example, 100 already paid plus a 50 payment
                    // gives 150.
                    t_wm_sheet_master.paid_amt = (t_wm_sheet_master.paid_amt ?? 0) + (master.sheet_amt ?? 0);
                    this.Repository.Save();

                    // payMoney is set only after the commit, so on failure it stays 0.
                    ts.Commit();
                    payMoney = master.sheet_amt.Value;
                    return true;
                }
                catch (Exception ex)
                {
                    // Rollback undoes both saves; err receives the exception message and the
                    // method returns false.
                    ts.Rollback();
                    err = ex.Message;
                    return false;
                }
            }
        }

        public bool CombineStaToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            // Finds which of the detail items are marked combine_sta "1"; only when at least one
            // matches is the stored procedure run.
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            var query = from i in Repository.t_bd_item_info
                        where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                        select i.item_no;

            List<string> strRet = query.ToList();
            if (strRet != null && strRet.Count > 0)
            {
                var strInfo = "";
                foreach (var str in strRet)
                {
                    // Builds a comma list such as "A,B,"; Trim(',') then removes the trailing
                    // comma to give "A,B".
                    strInfo += str + ",";
                }
                if (!string.IsNullOrEmpty(strInfo))
                {
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品入库!", strInfo.Trim(','));
                    // The default message says the items will be received as components; "SO"
                    // sheets use the wording for shipping them out instead.
                    if (master.trans_no == "SO")
                    {
                        err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品出库!", strInfo.Trim(','));
                    }
                }

                // The procedure takes the trimmed sheet number and an empty temporary sheet
                // number.
                SqlParameter[] parms = new SqlParameter[] {
				new SqlParameter("@sheet_no", SqlDbType.VarChar,20),//单号
				new SqlParameter("@tempsheet_no", SqlDbType.VarChar,20)//对传客户端生成的临时单号
				};
                parms[0].Value = master.sheet_no.Trim();
                parms[1].Value = string.Empty;
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no,@tempsheet_no", parms);
                // Both paths return true; err carries a notice about the converted items, not a
                // failure.
                return true;
            }
            return true;
        }

        public bool AutoProcessToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // Same flow as CombineStaToComponent, but it selects items whose combine_sta is "P"
            // and calls the auto-process procedure. Its message always uses the shipping-out
            // wording.
            var query = from i in Repository.t_bd_item_info
                        where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                        select i.item_no;

            List<string> strRet = query.ToList();
            if (strRet != null && strRet.Count > 0)
            {
                var strInfo = "";
                foreach (var str in strRet)
                {
                    strInfo += str + ",";
                }
                if (!string.IsNullOrEmpty(strInfo))
                {
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品出库!", strInfo.Trim(','));
                }

                SqlParameter[] parms = new SqlParameter[] {                
				new SqlParameter("@sheet_no", SqlDbType.VarChar,20),//单号
				new SqlParameter("@tempsheet_no", SqlDbType.VarChar,20)//对传客户端生成的临时单号
				};
                parms[0].Value = master.sheet_no.Trim();
                parms[1].Value = "";
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_autoprocess_combitem @sheet_no,@tempsheet_no", parms);
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 基础验证，基础筛选
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Adds one condition, dropping items whose sale_flag is "1" or "2"; the entries in
            // dicQueryParams add no conditions.
            List<Expression<Func<InnerItemInfo, bool>>> whereLambdaList = new List<Expression<Func<InnerItemInfo, bool>>>();

            whereLambdaList.Add(t => t.sale_flag != "1" && t.sale_flag != "2");

            return whereLambdaList;
        }
    }
}
