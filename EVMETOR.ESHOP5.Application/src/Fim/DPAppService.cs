/*
 * Handles supplier reconciliation sheets of type "DP" by overriding the hooks of
 * BaseSheetAppService. For new, update and approve it builds master and detail entities from the
 * DTOs and copies the saved values back to the DTO sent to the client. Both save hooks recompute
 * the master's sheet_amt from the detail lines and copy the master's pay_way onto every line's
 * coin_no. Open flow lines for a supplier come from OpenFlowLine, and none are returned while an
 * unapproved DP sheet for that supplier exists. The service can also write a DataTable to an xls
 * or xlsx file under ExportFiles and return its site-relative path, and it looks up a grid's
 * display name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.IO;
using System.Security.AccessControl;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class DPAppService :
        BaseSheetAppService<DPMasterDTO, DPDetailDTO, DPOrderDTO, t_fm_recpay_gx_master, t_fm_recpay_detail>
    {
        /// <summary>
        /// Issues sheet numbers; CreateNewMaster asks it for a new "DP" number for the branch on
        /// each new sheet.
        /// </summary>
        private ISheetNoService _sheetNoSrv = new SheetNoService();

        public DPAppService()
           : base(new DPValidator())
        {
        }

        protected decimal getSumAmt(string sheet_no)
        {
            decimal sumamt = 0;
            string getDetail = " select isnull(sum(isnull(b.should_amt,0)),0) as amt from t_fm_recpay_detail a " +
                           @" left join t_fm_recpay_flow b on a.voucher_no=b.voucher_no
                            where a.sheet_no in (@p0)";
            var detail = Repository.Database.SqlQuery<decimal>(getDetail, sheet_no ?? string.Empty);
            List<decimal> detailitem = detail.ToList();
            if (detailitem != null && detailitem.Count == 1)
            {
                sumamt = detailitem[0];
            }
            return sumamt;
        }

        /// <summary>
        /// 选中供应商后带出其未结清的往来流水作为对账明细；该供应商有未审核的对账单时只返回提示
        /// </summary>
        public List<DPDetailDTO> GetDPDTOBySelectedSupcustNo(string supcustNo, string branchNo, string branchHeader,
            string currentBranchNo, string tradeType, ref string msg)
        {
            // Finds the first DP sheet for this supplier whose approve_flag is still "0"; that
            // sheet number, or null, decides the result.
            string unapproved = Repository.t_fm_recpay_gx_master
                .Where(m => m.sup_no == supcustNo && m.trans_no == "DP" && m.approve_flag == "0").Select(m => m.sheet_no).FirstOrDefault();
            // msg is set before the check, so the caller receives it whether or not any lines are
            // returned.
            msg = OpenFlowLine.UnapprovedSheetMessage(supcustNo, unapproved);
            if (unapproved != null)
            {
                return new List<DPDetailDTO>();
            }
            // The open flow lines are loaded only when no unapproved sheet exists; the two null
            // arguments are passed as they stand.
            return OpenFlowLine.Lines<DPDetailDTO>(Repository, supcustNo, branchNo, null, null);
        }

        protected override DPMasterDTO GetMasterDTO(t_fm_recpay_gx_master master)
        {
            return new DPMasterDTO();
        }

        /// <summary>
        /// Lists the three fields that CreateApproveMaster fills besides the keys: approve_flag,
        /// confirm_man and work_date.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_gx_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_fm_recpay_gx_master, object>>>
            {
                t => t.approve_flag,
                t => t.confirm_man,
                t => t.work_date
            };
        }

        // 获取合计行的DTO列表（用于在明细表格最后一行显示汇总数据）
        public override List<DPDetailDTO> GetFooterDTO(List<DPDetailDTO> details)
        {
            List<DPDetailDTO> footerDTOs = new List<DPDetailDTO>();

            // Sums five amounts over all lines into one footer row that carries its label in
            // voucher_no. For example, not_amt values of 30 and -10 give a footer not_amt of 20.
            if (details != null && details.Count > 0)
            {
                decimal shouldAmt = 0;
                decimal alreadyAmt = 0;
                decimal notAmt = 0; //余额=应收款-已收款-其它冲销           
                decimal sheetAmt = 0;
                decimal otherAmt = 0;

                foreach (DPDetailDTO detail in details)
                {
                    shouldAmt += detail.should_amt;
                    alreadyAmt += detail.already_amt;
                    notAmt += detail.not_amt;
                    // sheet_amt is added like the other amounts; with lines of 100 then 40 it shows 140.
                    sheetAmt += detail.sheet_amt;
                    otherAmt += detail.other_amt;
                }

                // 只需要显示一行合计行
                DPDetailDTO footer = new DPDetailDTO();
                footer.voucher_no = "合计";
                footer.should_amt = shouldAmt;
                footer.already_amt = alreadyAmt;
                footer.not_amt = notAmt;
                footer.sheet_amt = sheetAmt;
                footer.other_amt = otherAmt;
                footerDTOs.Add(footer);
            }

            // With null or empty details the list is still empty at this point, so a footer
            // holding only the label is added, and its decimal amounts stay 0. The result
            // therefore always holds exactly one row.
            if (footerDTOs.Count == 0)
            {
                DPDetailDTO footer = new DPDetailDTO();
                footer.voucher_no = "合计";
                footerDTOs.Add(footer);
            }
            return footerDTOs;
        }

        protected override void BeforeNewSave(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            //主表在提交事务前处理
            base.BeforeNewSave(master, details, operId, branchNo);

            // Runs after the base hook. Each line takes the master's pay_way as its coin_no, and
            // the master's sheet_amt becomes the sum of the line amounts, with a null amount
            // counted as 0: lines of 50, null and 20 give 70. This replaces the 0 set in
            // CreateNewMaster.
            decimal? sheetAmt = 0;

            foreach (t_fm_recpay_detail detail in details)
            {
                detail.coin_no = master.pay_way;
                sheetAmt = sheetAmt + (detail.sheet_amt ?? 0);
            }
            master.sheet_amt = sheetAmt;
        }

        protected override t_fm_recpay_gx_master CreateNewMaster(DPMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master rather than an exception.
            if (dto == null)
            {
                return null;
            }

            t_fm_recpay_gx_master master = new t_fm_recpay_gx_master();
            master.memo = dto.memo;
            master.sup_no = dto.sup_no;
            // Every new sheet starts unapproved; CreateApproveMaster later sets Approved.
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.com_flag = "0";       //是否配货单
            master.time_stamp = dto.time_stamp;
            master.sheet_no = _sheetNoSrv.GetSheetNo("DP", branchNo);  //单据编号
            // GetDPDTOBySelectedSupcustNo filters on this value when it looks for unapproved
            // sheets.
            master.trans_no = "DP";        //业务编码
            master.branch_flag = branchNo;   //单据机构
            // branch_flag and other2 take the caller's branchNo, while branch_no below comes from
            // the DTO, so the two can differ.
            master.other2 = branchNo;
            master.pay_way = dto.pay_way;
            master.com_flag = "0";
            // The counters and amounts start at zero; BeforeNewSave then recomputes sheet_amt from
            // the lines.
            master.num1 = 0;
            master.num2 = 0;
            master.notax_amt = 0;
            master.tax_amt = 0;
            master.withtax_amt = 0;
            master.get_amt = 0;
            master.get_amt_sub1 = 0;
            master.get_amt_sub2 = 0;
            master.get_amt_sub3 = 0;
            master.sub_amt = 0;
            master.sheet_amt = 0;
            master.create_date = DateTime.Now;
            // create_operid comes from the DTO's oper_id, whereas oper_id above is the operId
            // argument.
            master.create_operid = dto.oper_id;
            master.branch_no = dto.branch_no;
            return master;
        }

        /// <summary>
        /// Copies the saved sheet number, time stamp, print count and computed sheet_amt back to
        /// the DTO returned to the client, together with pay_way and sup_no.
        /// </summary>
        protected override void DealNewReturnMasterDTO(DPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.sup_no = master.sup_no;
        }

        /// <summary>
        /// Works like DealNewReturnMasterDTO, except that pay_way and sup_no are not copied back.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(DPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override t_fm_recpay_gx_master CreateUpdateMaster(DPMasterDTO dto, string operId, string branchNo)
        {
            // Builds a fresh entity that holds only the editable header fields. No amounts are set
            // here; BeforeUpdateSave fills sheet_amt later. approve_flag is reset to NotApproved
            // on every update.
            t_fm_recpay_gx_master master = new t_fm_recpay_gx_master();
            master.sheet_no = dto.sheet_no;   //单据编号
            master.branch_flag = branchNo;  //单据机构
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;      //摘要
            master.sup_no = dto.sup_no;    //供应商编码
            master.pay_way = dto.pay_way;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            return master;
        }

        protected override t_fm_recpay_detail CreateDetail(string sheetNo, DPDetailDTO dto)
        {
            // coin_no is not set here; the save hooks copy it from the master's pay_way. The DTO's
            // sheet_amt goes into both sheet_amt and sheet_amt_native, and memo is stored in
            // other1.
            t_fm_recpay_detail detail = new t_fm_recpay_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                sheet_amt = dto.sheet_amt,
                sheet_amt_native = dto.sheet_amt,
                other1 = dto.memo,
                other2 = dto.other2,
                other3 = dto.other3,
                chr_selected = dto.chr_selected,
                other_amt = dto.other_amt,
                num1 = dto.num1,
                num2 = dto.num2
            };
            return detail;
        }

        /// <summary>
        /// These are the detail columns listed for updates; coin_no is among them, matching the
        /// value BeforeUpdateSave writes.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_detail, object>>>
            {
                d => d.sheet_amt,
                d => d.sheet_amt_native,
                d => d.other_amt,
                d => d.other1,
                d => d.num1,
                d => d.coin_no,
            };
        }

        protected override void BeforeUpdateSave(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            //主表在提交事务前处理
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // Totals sheet_amt over all current lines and copies pay_way onto each of them and
            // onto updatedDetails, so the header and its lines carry the same payment way.
            decimal? sheetAmt = 0;

            foreach (t_fm_recpay_detail detail in details)
            {
                detail.coin_no = master.pay_way;
                sheetAmt = sheetAmt + detail.sheet_amt;
            }
            updatedDetails.ForEach(d => d.coin_no = master.pay_way);
            master.sheet_amt = sheetAmt;
        }

        protected override t_fm_recpay_gx_master CreateApproveMaster(DPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            // Approval records the operator as confirm_man, the current time as work_date and
            // approve_flag as Approved.
            t_fm_recpay_gx_master m = new t_fm_recpay_gx_master();
            m.sheet_no = dto.sheet_no;
            m.branch_flag = dto.branch_flag;
            m.pay_way = dto.pay_way;
            m.sup_no = dto.sup_no;
            m.branch_no = dto.branch_no;
            m.time_stamp = dto.time_stamp;
            m.confirm_man = operId;
            m.work_date = DateTime.Now;
            m.approve_flag = ApproveFlag.Approved;
            return m;
        }

        protected override void DealApproveReturnMasterDTO(DPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Returns the approval details to the client and sets isApproved to true.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Name of the folder under the application root that GenerateExportDir uses;
        /// GetServerExportPath maps the same folder from a literal.
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";
        //生成单据导出目录
        public virtual string GenerateExportDir()
        {
            // Reads HttpContext.Current, so an active ASP.NET request is required. The folder is
            // created on first use and given a Modify rule for the IIS_IUSRS group that flows to
            // subfolders; a folder that already exists is left as it is.
            string path = HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            if (!Directory.Exists(path))
            {
                DirectoryInfo dir = Directory.CreateDirectory(path);
                DirectorySecurity dirInfo = new DirectorySecurity();
                dirInfo.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dir.SetAccessControl(dirInfo);
            }
            return path;
        }

        public string CreateExcel(DataTable dt, Dictionary<string, JToken> conditions)
        {
            // The row count picks the format: 65534 rows produce an .xls file, while 65535 or more
            // produce an .xlsx file.
            bool is2007 = dt.Rows.Count >= 65535;
            // The file name's base is the queryGridName condition when one is present; otherwise a
            // default list name is used.
            string gridName = conditions.ContainsKey("queryGridName") ? conditions["queryGridName"].ToObject<string>() : "单据列表";
            string fileName = CreateFileName(gridName, is2007);
            string serverExportPath = GetServerExportPath();
            string exportFile = Path.Combine(serverExportPath, fileName);

            if (is2007)
            {
                //生成xlsx，2007Excel，支持65535行以上导出
                ExcelHelper.GenerateExcelXLSX(dt, exportFile);
            }
            else
            {
                //生成xls，2003Excel，65535行及以下导出
                ExcelHelper.GenerateExcel(dt, exportFile);
            }

            // Returns the path relative to the site root, not the physical path the file was
            // written to.
            string clientExportFile = GetClientExportFilePath(fileName);
            return clientExportFile;
        }

        /// <summary>
        /// Maps grid flags to display names; the method is virtual, so a derived service can supply
        /// its own map.
        /// </summary>
        protected virtual Dictionary<string, string> QueryGridNameDict()
        {
            return new Dictionary<string, string>
            {
                { "DPQueryGrid", "供应商对账单" }
            };
        }

        public string GetQueryGridName(string gridFlag)
        {
            Dictionary<string, string> queryGridNameDict = QueryGridNameDict();
            // An unknown flag gives an empty string, and a null flag throws from ContainsKey.
            if (queryGridNameDict.ContainsKey(gridFlag))
            {
                return queryGridNameDict[gridFlag];
            }
            return string.Empty;
        }

        private string GetServerExportPath()
        {
            // Uses the same folder and the same access-rule handling as GenerateExportDir.
            string path = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                DirectoryInfo dir = Directory.CreateDirectory(path);
                DirectorySecurity dirInfo = new DirectorySecurity();
                dirInfo.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dir.SetAccessControl(dirInfo);
            }
            return path;
        }

        private string GetClientExportFilePath(string fileName)
        {
            string path = $"ExportFiles/{fileName}";
            return path;
        }

        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            reportName = ToFileNamePart(reportName);
            string extension = "xls";
            if (is2007)
            {
                extension = "xlsx";
            }
            // The name is the cleaned report name, an underscore, the local time as
            // yyyy-MM-dd_HHmmss, then the extension; a grid name of "A/B" becomes "A_B_" plus the
            // timestamp and ".xls".
            fileName += string.Format("{0}_{1}." + extension, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return fileName;
        }

        private static string ToFileNamePart(string name)
        {
            // A null or empty name gives an empty string, so the file name then begins with the
            // underscore.
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            // Each character the platform forbids in file names is replaced by '_', so the length
            // stays the same.
            char[] invalidChars = Path.GetInvalidFileNameChars();
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalidChars, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }
    }
}
