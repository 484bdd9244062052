/*
 * Recomputes the derived money fields of sheet detail lines, posts a payment record against an
 * approved sheet, and loads paged detail lists. The three refresh overrides share one formula:
 * subtotal is price times real quantity, retail total is sale price times real plus send quantity,
 * tax is taken out of the tax-inclusive subtotal, and avg_rate is the margin over the retail
 * total. The import refreshes also derive large_qty, and one first copies mapped Excel columns
 * into the line. PayMoneyAfterApprove writes a t_fm_recpay master and detail in one transaction,
 * negating amounts for RO sheets, then adds the payment to the source sheet's paid_amt.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Null fields count as zero. Example: price 10, real_qty 3, sale_price 15, send_qty 1 and
        /// tax 0.13 give sub_amt 30, sale_total 60, tax_amt 30*0.13/1.13 ≈ 3.45 and avg_rate
        /// (60-30)/60 = 0.5.
        /// </summary>
        protected override void RefreshScanDetailDTO(RODetailDTO d)
        {
            //计算明细结构
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));//零售金额
            // The tax rate is applied to a tax-inclusive amount, so sub_amt*tax/(1+tax) is the tax
            // already contained in sub_amt, not tax added on top.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);//税额
            decimal sub = d.sale_total.GetValueOrDefault(0);
            // When sale_total is 0 the divisor becomes 1, so avg_rate equals -sub_amt instead of
            // throwing DivideByZeroException.
            d.avg_rate = (sub - d.sub_amt.GetValueOrDefault(0)) / (sub == 0 ? 1 : sub);
        }

        /// <summary>
        /// Applies the same amount formulas as the scan refresh, then fills display names for the
        /// fabric and lining codes.
        /// </summary>
        protected override void RefreshItemDTO(ROItemDTO d)
        {   //计算明细结构
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));//零售金额
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);//税额

            decimal sale_total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault(0)) / (sale_total == 0 ? 1 : sale_total);
            // Each call runs a separate database query; if no code matches, FirstOrDefault leaves
            // the name null.
            d.fabric_name = base.Repository.t_bd_fabric_code.Where(a => a.fabric_id == d.fabric_no).Select(a => a.fabric_name).FirstOrDefault();
            d.lining_name = base.Repository.t_bd_lining_code.Where(a => a.lining_id == d.lining_no).Select(a => a.lining_name).FirstOrDefault();
        }

        /// <summary>
        /// Import refresh without column maps, so it works only on values already set on d. A null
        /// spec counts as 1, giving large_qty = real_qty, while a spec of 0 throws
        /// DivideByZeroException; real_qty 24 with spec 12 gives large_qty 2.
        /// </summary>
        protected override void RefreshImportDetailDTO(RODetailDTO d)
        {
            //大数量
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            //计算明细结构
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));//零售金额
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);//税额
            decimal sub = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sub - d.sub_amt.GetValueOrDefault(0)) / (sub == 0 ? 1 : sub);
        }

        /// <summary>
        /// 读取Excel文档中的各种数据格式，根据字段映射方式，对明细进行赋值
        /// 根据数据表格式转换时，需要处理类型转换的情况，由各个应用的Service进行覆盖
        /// </summary>
        /// <param name="d"></param>
        /// <param name="columnMaps"></param>
        /// <param name="importData"></param>
        protected override void RefreshImportDetailDTO(RODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Each map copies one source column into the field named by dest. If two maps share a
            // dest, the later one wins, and dests not listed below are ignored.
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "send_qty":
                        d.send_qty = importData[map.source].TryDec();
                        break;
                    case "real_qty":
                        d.real_qty = importData[map.source].TryDec();
                        break;
                    case "price":
                        d.price = importData[map.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[map.source].TryStr();
                        break;
                    case "produce_date":
                        d.produce_date = importData[map.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[map.source].TryDateTime();
                        break;
                    default:
                        break;
                }
            }

            //大数量
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            //计算明细结构
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // These lines run after the mapping, so imported quantities and price feed the totals.
            // sale_price, spec and tax still come from whatever d held before the import.
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));//零售金额
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);//税额
            {
                decimal sub = d.sale_total.GetValueOrDefault(0);
                d.avg_rate = (sub - d.sub_amt.GetValueOrDefault(0)) / (sub == 0 ? 1 : sub);
            }
        }


        /// <summary>
        /// If pay_type is "1", the whole sheet_amt is paid and pay_money is ignored; otherwise
        /// pay_money is paid. The early false returns leave err untouched and payMoney at 0.
        /// </summary>
        public bool PayMoneyAfterApprove(string sheet_no, string pay_type, string pay_way, decimal pay_money, string operId, ref string err, out decimal payMoney)
        {
            payMoney = 0;
            if ((pay_type != "1") && (pay_money <= 0))
            {
                return false;
            }
            // This query runs outside the try block. SingleOrDefault throws if two masters share
            // the sheet number, and that exception reaches the caller without touching err.
            t_pm_sheet_master pm = base.Repository.t_pm_sheet_master.SingleOrDefault(t => t.sheet_no == sheet_no);
            if (pm == null)
            {
                return false;
            }
            string val = this._sheetNoSrv.GetSheetNo("RP", pm.branch_no);
            t_fm_recpay_master model = new t_fm_recpay_master
            {
                sheet_no = val,
                trans_no = "RP",
                supcust_no = pm.supcust_no,
                settle_date = pm.pay_date,
                is_bysheet = "1",
                pay_way = pay_way,
                approve_flag = "0",
                oper_id = operId,
                oper_date = new DateTime?(System.DateTime.Now),
                flag_post = "0"
            };
            // The detail links the new record to the source sheet through voucher_no and records
            // it at full value (discount 1) in coin RMB.
            t_fm_recpay_detail model2 = new t_fm_recpay_detail
            {
                sheet_no = val,
                voucher_no = pm.sheet_no,
                discount = 1M,
                chr_selected = "1",
                coin_no = "RMB"
            };
            decimal? nullable = pm.sheet_amt;
            decimal? nullable2 = pay_money;
            // For RO sheets both candidate amounts are negated, and a null sheet_amt becomes 0.
            // Example: sheet_amt 500 and pay_money 200 become -500 and -200.
            if (pm.trans_no.ToUpper() == "RO")
            {
                nullable = (nullable.HasValue) ? new decimal?(nullable.GetValueOrDefault() * -1) : new decimal?(0m);
                decimal? nullable3 = nullable2;
                nullable2 = (nullable3.HasValue) ? new decimal?(nullable3.GetValueOrDefault() * -1) : default(decimal?);
            }
            if (pay_type == "1")
            {
                model.sheet_amt = nullable;
                model2.sheet_amt = nullable;
                model2.sheet_amt_native = nullable;
            }
            else
            {
                model.sheet_amt = nullable2;
                model2.sheet_amt = nullable2;
                model2.sheet_amt_native = nullable2;
            }
            // Both saves below share this transaction, so a failure in either one rolls back the
            // inserted records and the paid_amt change together.
            DbContextTransaction dbContextTransaction = base.Repository.Database.BeginTransaction();
            bool result;
            try
            {
                base.Repository.Add(model);
                base.Repository.Add(model2);
                // The first save inserts the records unapproved. The approval fields are set next
                // and written by the second save inside the same transaction.
                base.Repository.Save();
                model.approve_flag = "1";
                model.confirm_man = operId;
                model.work_date = new DateTime?(System.DateTime.Now);
                if (pm.trans_no.ToUpper() == "RO")
                {
                    // model.sheet_amt was negated for RO, so multiplying by -1 adds a positive
                    // amount to paid_amt. Example: paid_amt 100 and pay_money 200 store -200 on
                    // the record, raise paid_amt to 300 and return payMoney 200.
                    pm.paid_amt = (pm.paid_amt.HasValue ? pm.paid_amt : 0m) + ((model.sheet_amt != null) ? (model.sheet_amt.GetValueOrDefault() * -1) : 0m);
                    payMoney = model.sheet_amt.Value * -1m;
                }
                else
                {
                    pm.paid_amt = (pm.paid_amt.HasValue ? pm.paid_amt : 0m) + (model.sheet_amt.HasValue ? model.sheet_amt : 0m);
                    payMoney = model.sheet_amt.Value;
                }
                base.Repository.Save();
                dbContextTransaction.Commit();
                result = true;
            }
            catch (Exception ex)
            {
                // On any failure the exception message goes to err and the method returns false
                // instead of throwing.
                dbContextTransaction.Rollback();
                err = ex.Message;
                result = false;
            }
            finally
            {
                if (dbContextTransaction != null)
                {
                    dbContextTransaction.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// 获取明细
        /// </summary>
        public List<RODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // Validates that a sheet number is given, that pageIndex is null or at least 0, and
            // that pageSize is null or above 0; breaking a rule throws before any query runs.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (pageIndex != null && pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize != null && pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            List<RODetailDTO> result = new List<RODetailDTO>();
            IQueryable<t_pm_sheet_detail> data = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            List<RODetailDTO> detail = GetDetailDTO(data, branchNo);
            // The method returns an empty list, never null, when the sheet has no matching lines.
            if ((detail != null) && detail.Any())
            {
                result.AddRange(detail);
            }
            return result;
        }

        /// <summary>
        /// 获取明细
        /// </summary>
        public List<RODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (pageIndex != null && pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize != null && pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            List<RODetailDTO> result = new List<RODetailDTO>();
            // The sort key and direction are already applied in this query, before paging.
            IQueryable<t_pm_sheet_detail> data = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            List<RODetailDTO> detail = GetDetailDTO(data, branchNo);
            if ((detail != null) && detail.Any())
            {
                result.AddRange(detail);
            }
            // OrderByDetailDTOList returns a function of sort, which returns a function of asc. It
            // orders the loaded page again in memory by the same key and direction.
            result = OrderByDetailDTOList(result)(sort)(asc);
            return result;
        }
    }
}
