/*
 * Builds the text a PDA sends to a Bluetooth printer for a stock-count sheet. BluetoothPrint loads
 * the sheet's master and detail rows and passes them to CreateBluetoothPrintContent. That method
 * appends byte chunks from BluetoothPrintHelper to one list: a title, a header between dash lines,
 * a name line and a quantity line per detail row, then a total, a memo and signature space.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点应用
    /// </summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {

        #region PDA蓝牙打印

        public virtual string BluetoothPrint(string sheetNo)
        {

            var master = GetMaster(sheetNo);
            var details = GetDetailDTOBySheetNo(sheetNo);
            // A sheet with no detail rows yields null rather than a slip that has only a header.
            if (details.Count <= 0)
            {
                return null;
            }
            return CreateBluetoothPrintContent(master, details);
        }
        /// <summary>
        /// 生成打印内容
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public string CreateBluetoothPrintContent(CRMasterDTO master, List<CRDetailDTO> details)
        {
            List<byte> lst = new List<byte>();
            //打印标题
            BluetoothPrintHelper helper = new BluetoothPrintHelper();
            lst.AddRange(helper.GetText("存货盘点单" + "\n"));
            //表头
            StringBuilder sbHeader = new StringBuilder();
            sbHeader.Append(helper.DashLine);
            sbHeader.Append("No:" + master.sheet_no + "\n");
            sbHeader.Append("调出:" + master.branch_name + "\n");
            sbHeader.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            sbHeader.Append("审核人:" + master.confirm_manName + "\n");
            sbHeader.Append("制单人:" + master.oper_name + "\n");
            sbHeader.Append(helper.DashLine);
            lst.AddRange(helper.GetText(sbHeader.ToString()));
            //表身
            Decimal count = 0;
            lst.AddRange(helper.GetTwoColumn("款号/品名", "数量" + "\n"));
            foreach (var item in details)
            {
                lst.AddRange(helper.GetText(item.item_no + "/" + item.item_name + "\n"));
                lst.AddRange(helper.GetTwoColumn("", Convert.ToDecimal(item.real_qty).ToString("0.00") + "\n"));
                // Each quantity is rounded to two decimals before it is summed, so the total
                // agrees with the printed rows. For example, 1.234 and 2.346 print as 1.23 and
                // 2.35 and add up to 3.58.
                count += Math.Round(Convert.ToDecimal(item.real_qty), 2);
            }
            //表尾
            lst.AddRange(helper.GetText(helper.DashLine));
            // The total is printed without a fixed format, unlike the per-row quantities that use
            // 0.00.
            lst.AddRange(helper.GetTwoColumn("合计:", count.ToString() + "\n"));
            lst.AddRange(helper.GetText("备注:" + master.memo + "\n"));
            lst.AddRange(helper.GetText("取货人签名:" + "\n\n\n\n"));
            lst.AddRange(helper.GetText("收货人签名:" + "\n\n\n\n"));

            // The collected bytes are turned back into a single string by UTF-8 decoding.
            return Encoding.UTF8.GetString(lst.ToArray());
        }
        #endregion
    }
}
