/*
 * Serves the sheet with trans_no "CP": it loads a sup_no's open flow lines as candidate detail
 * rows and builds master and detail entities for the base sheet service's new, update and approve
 * steps. It also writes a DataTable to an Excel file under the web site. Detail rows can be
 * regrouped by the first four characters of branch_no, with one subtotal row (level_id 1) per
 * group, and the footer total skips those rows so they are not counted twice. On both save paths
 * the master's pay_way is copied into each detail's coin_no, and the master sheet_amt is
 * recomputed from the details.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Plugs the CP DTOs and the gx master and recpay detail entities into BaseSheetAppService; the
    /// base class runs save and approve and calls the overrides below.
    /// </summary>
    public class CPAppService : BaseSheetAppService<
        CPMasterDTO, CPDetailDTO, CPOrderDTO, t_fm_recpay_gx_master, t_fm_recpay_detail>
    {
        /// <summary>
        /// Issues new sheet numbers per prefix and branch; only CreateNewMaster uses it.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        public CPAppService()
            : base(new CPValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        protected override CPMasterDTO GetMasterDTO(t_fm_recpay_gx_master master)
        {
            return new CPMasterDTO();
        }

        /// <summary>
        /// 选中往来单位后带出其在日期范围内未结清的往来流水作为核销明细（按参数可分门店小计）；
        /// 该单位有未审核的核销单时只返回提示
        /// </summary>
        public List<CPDetailDTO> GetCPDTOBySelectedSupcustNo(string supcustNo, string branchNo, DateTime? beginDate, DateTime? endDate, ref string msg)
        {
            // Looks up a not-approved CP sheet for this sup_no; only the first sheet number found
            // is used, and finding one blocks loading lines.
            string unapproved = Repository.t_fm_recpay_gx_master
                .Where(m => m.sup_no == supcustNo && m.trans_no == "CP" && m.approve_flag == "0").Select(m => m.sheet_no).FirstOrDefault();
            // msg is assigned before the check, so the caller gets OpenFlowLine's text on both
            // paths.
            msg = OpenFlowLine.UnapprovedSheetMessage(supcustNo, unapproved);
            if (unapproved != null)
            {
                // An empty list stops a second open sheet from being built for the same sup_no
                // while one awaits approval.
                return new List<CPDetailDTO>();
            }
            // Widens the end date to the last second of that day so lines stamped later on the end
            // day are included, e.g. day D at 09:30 becomes D 23:59:59; a null endDate stays null.
            DateTime? end = endDate.HasValue ? endDate.Value.Date.AddDays(1).AddSeconds(-1) : endDate;
            // Lines pass through GroupByList, so they come back flat or grouped with subtotals
            // depending on the cp_detail_group setting.
            return GroupByList(OpenFlowLine.Lines<CPDetailDTO>(Repository, supcustNo, branchNo, beginDate, end));
        }

        /// <summary>
        /// Master columns touched by approval; they match the three fields CreateApproveMaster
        /// fills besides the keys.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_gx_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_fm_recpay_gx_master, object>>>()
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date,
            };
        }

        /// <summary>
        /// Always returns exactly one total row: the sums of the five amounts when there are
        /// details, otherwise a row with only the label and zero amounts.
        /// </summary>
        public override List<CPDetailDTO> GetFooterDTO(List<CPDetailDTO> details)
        {

            List<CPDetailDTO> footer = new List<CPDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal should_amt = 0;
                decimal already_amt = 0;
                decimal not_amt = 0;
                decimal sheet_amt = 0;
                decimal other_amt = 0;
                foreach (CPDetailDTO item in details)
                {
                    // Subtotal rows from GroupByList already hold their group's sums, so adding
                    // them would double the totals; rows of 10 and 20 plus their subtotal of 30
                    // give 30, not 60.
                    if (item.level_id == 1)
                    {
                        continue;
                    }
                    should_amt += item.should_amt;
                    already_amt += item.already_amt;
                    not_amt += item.not_amt;
                    sheet_amt += item.sheet_amt;
                    other_amt += item.other_amt;
                }

                footer.Add(new CPDetailDTO
                {
                    voucher_no = "合计",
                    should_amt = should_amt,
                    already_amt = already_amt,
                    not_amt = not_amt,
                    sheet_amt = sheet_amt,
                    other_amt = other_amt,

                });
            }
            if (footer.Count == 0)
            {
                footer.Add(new CPDetailDTO
                {
                    voucher_no = "合计"
                });
            }

            return footer;
        }

        protected override void BeforeNewSave(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            // A null sheet_amt counts as 0 here, so the total is never null.
            decimal? sheetAmt = 0;
            foreach (t_fm_recpay_detail item in details)
            {
                item.coin_no = master.pay_way; //币种在赋给明细
                sheetAmt = sheetAmt + (item.sheet_amt == null ? 0 : item.sheet_amt);
            }
            // Replaces the 0 set in CreateNewMaster with the sum over all details.
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// Returns null for a null dto; otherwise builds an unapproved master with a fresh sheet
        /// number and zeroed amount fields.
        /// </summary>
        protected override t_fm_recpay_gx_master CreateNewMaster(CPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_fm_recpay_gx_master mst = new t_fm_recpay_gx_master();
            mst.memo = dto.memo;
            mst.sup_no = dto.sup_no;
            mst.approve_flag = ApproveFlag.NotApproved;
            mst.oper_date = DateTime.Now;
            mst.oper_id = operId;
            mst.com_flag = "0";
            mst.time_stamp = dto.time_stamp;
            // Each call takes a new number from the sheet number service for prefix CP and the
            // given branch.
            mst.sheet_no = _sheetNoSrv.GetSheetNo("CP", branchNo);
            mst.trans_no = "CP";
            mst.branch_flag = branchNo;
            mst.other2 = branchNo;
            mst.pay_way = dto.pay_way;

            mst.com_flag = "0";
            mst.num1 = 0;
            mst.num2 = 0;
            mst.notax_amt = 0;
            mst.tax_amt = 0;
            mst.withtax_amt = 0;
            mst.get_amt = 0;
            mst.get_amt_sub1 = 0;
            mst.get_amt_sub2 = 0;
            mst.get_amt_sub3 = 0;
            mst.sub_amt = 0;
            mst.sheet_amt = 0;
            mst.create_date = DateTime.Now;
            // create_operid comes from the DTO while oper_id comes from the operId argument, so
            // the two can differ.
            mst.create_operid = dto.oper_id;
            mst.branch_no = dto.branch_no;
            mst.start_date = dto.start_date;
            mst.end_date = dto.end_date;

            return mst;
        }

        /// <summary>
        /// Copies the values produced during the save (generated sheet number, summed sheet_amt,
        /// time_stamp) back to the caller's DTO.
        /// </summary>
        protected override void DealNewReturnMasterDTO(CPMasterDTO mstDTO,
            t_fm_recpay_gx_master master,
            string operId, string operName,
            string branchNo, string branchName)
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
        /// Unlike the new-save path, pay_way and sup_no are not copied back here.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(CPMasterDTO mstDTO,
            t_fm_recpay_gx_master master,
            string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Builds only the fields the update writes; saving an edit sets approve_flag back to
        /// not-approved.
        /// </summary>
        protected override t_fm_recpay_gx_master CreateUpdateMaster(CPMasterDTO dto, string operId, string branchNo)
        {
            t_fm_recpay_gx_master mst = new t_fm_recpay_gx_master();
            mst.sheet_no = dto.sheet_no;
            mst.branch_flag = branchNo;
            mst.memo = dto.memo;
            mst.sup_no = dto.sup_no;
            mst.pay_way = dto.pay_way;
            mst.oper_date = dto.oper_date;
            mst.oper_id = dto.oper_id;
            mst.time_stamp = dto.time_stamp;
            mst.approve_flag = ApproveFlag.NotApproved;
            return mst;
        }

        /// <summary>
        /// coin_no is left unset here and is filled from the master's pay_way in BeforeNewSave or
        /// BeforeUpdateSave; sheet_amt_native takes the same value as sheet_amt, and memo is stored
        /// in other1.
        /// </summary>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, CPDetailDTO dto)
        {
            t_fm_recpay_detail procPromotionDetail = new t_fm_recpay_detail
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
                num2 = dto.num2,
            };
            return procPromotionDetail;
        }

        /// <summary>
        /// Only these detail columns are written for updated rows; coin_no is listed so the
        /// currency set in BeforeUpdateSave reaches the stored rows.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_detail, object>>>
            {
                e => e.sheet_amt,
                e => e.sheet_amt_native,
                e => e.other1,
                e => e.other_amt,
                e => e.coin_no,
            };
        }

        protected override void BeforeUpdateSave(t_fm_recpay_gx_master master,
            List<t_fm_recpay_detail> details,
            List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails,
            string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            // Unlike BeforeNewSave, a null sheet_amt is not treated as 0: lifted decimal? addition
            // makes the whole total null.
            decimal? sheetAmt = 0;
            foreach (t_fm_recpay_detail item in details)
            {
                item.coin_no = master.pay_way; //币种在赋给明细
                sheetAmt = sheetAmt + item.sheet_amt;
            }
            // Sets coin_no on the updated rows as well, so the coin_no column in
            // GetDetailUpdateProperties carries the current pay_way.
            updatedDetails.ForEach(d => d.coin_no = master.pay_way);
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// Returns null for a null dto; otherwise sets the approver, the approval time and the
        /// approved flag on a master keyed by sheet_no.
        /// </summary>
        protected override t_fm_recpay_gx_master CreateApproveMaster(CPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_fm_recpay_gx_master master = new t_fm_recpay_gx_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.pay_way = dto.pay_way;
            master.sup_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = System.DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        protected override void DealApproveReturnMasterDTO(CPMasterDTO mstDTO,
            t_fm_recpay_gx_master master,
            string operId, string operName,
            string branchNo, string branchName)
        {
            // isApproved and the approver's name let the caller show the sheet as approved without
            // reloading it.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// When the system setting cp_detail_group is anything other than "1", the list is returned
        /// unchanged. Otherwise rows are grouped by the first four characters of branch_no. Each
        /// group is sorted by review_date and followed by one subtotal row with level_id 1.
        /// </summary>
        protected override List<CPDetailDTO> GroupByList(List<CPDetailDTO> lst)
        {
            string detailGroup = this.SysSettingSrv.GetSystemValByVarId("cp_detail_group", null);
            if (detailGroup != "1")
            {
                return lst;
            }

            // Precondition: each branch_no has at least four characters, since Substring(0, 4)
            // throws on shorter or null values. Sorting by branch_no first makes the groups come
            // out in prefix order; branches 00010002 and 00010001 both land in group 0001.
            var groupByGroup = lst.OrderBy(d => d.branch_no).GroupBy(d => d.branch_no.Substring(0, 4)).Select(g => g);
            // Rows without a review_date sort before dated rows, and dated rows sort in ascending
            // order; two undated rows count as equal.
            var orderByF = new Comparison<CPDetailDTO>((CPDetailDTO a, CPDetailDTO b) =>
            {
                if (!a.review_date.HasValue)
                {
                    return b.review_date.HasValue ? -1 : 0;
                }
                if (!b.review_date.HasValue)
                {
                    return 1;
                }
                if (a.review_date.Value > b.review_date.Value)
                {
                    return 1;
                }
                else if (a.review_date.Value < b.review_date.Value)
                {
                    return -1;
                }
                return 0;
            });
            List<CPDetailDTO> newDetials = new List<CPDetailDTO>();
            foreach (var item in groupByGroup)
            {
                CPDetailDTO dto = new CPDetailDTO();
                dto.level_id = 1;
                dto.group_no = item.Key;
                dto.sheet_name = "门店小计";
                var nichilList = item.ToList<CPDetailDTO>();
                // List.Sort is not stable, so rows with equal review_date may change their
                // relative order.
                nichilList.Sort(orderByF);
                //新增小计行
                foreach (CPDetailDTO d in item)
                {
                    // Stamps every row with its group key so the rows and their subtotal share
                    // group_no.
                    d.group_no = item.Key;
                    dto.should_amt += d.should_amt;
                    dto.already_amt += d.already_amt;
                    dto.not_amt += d.not_amt;
                    dto.sheet_amt += d.sheet_amt;
                    dto.other_amt += d.other_amt;
                }
                // The subtotal row goes after the group's sorted rows.
                nichilList.Add(dto);
                newDetials.AddRange(nichilList);
            }

            return newDetials;
        }


        #region 导出

        /// <summary>
        /// Folder under the site root that holds generated exports; GetServerExportPath and
        /// GetClientExportFilePath spell out the same name as a literal.
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";

        /// <summary>
        /// Maps the export folder to a disk path and creates it on first use; it relies on
        /// HttpContext.Current, so it works only inside an ASP.NET request.
        /// </summary>
        public virtual string GenerateExportDir()
        {
            string exportDir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            if (!Directory.Exists(exportDir))
            {
                var dir = Directory.CreateDirectory(exportDir);
                var ds = new System.Security.AccessControl.DirectorySecurity();
                // ContainerInherit with InheritOnly makes the Modify rule for IIS_IUSRS apply to
                // child folders rather than to the folder itself.
                ds.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                dir.SetAccessControl(ds);
            }
            return exportDir;
        }

        public string CreateExcel(DataTable dt, Dictionary<string, JToken> conditions)
        {
            // The .xls format holds at most 65536 rows per sheet, so from 65535 data rows on the
            // file is written as .xlsx; 70000 rows give a .xlsx and 500 rows give a .xls.
            bool isOver65535 = dt.Rows.Count >= 65535;
            // Without a queryGridName condition, the file is named after the default sheet-list
            // title.
            string queryGridName = (conditions.ContainsKey("queryGridName") ? conditions["queryGridName"].ToObject<string>() : "单据列表");
            string fileName = CreateFileName(queryGridName, isOver65535);
            string path = GetServerExportPath();
            string fullName = Path.Combine(path, fileName);
            if (isOver65535)
            {
                ExcelHelper.GenerateExcelXLSX(dt, fullName);
            }
            else
            {
                ExcelHelper.GenerateExcel(dt, fullName);
            }
            // Returns a site-relative path rather than the disk path, so the client can fetch the
            // file over HTTP.
            string filePath = GetClientExportFilePath(fileName);
            return filePath;
        }

        /// <summary>
        /// Maps a grid flag to the title used for its export; it is virtual so a derived service
        /// can add grids.
        /// </summary>
        protected virtual Dictionary<string, string> QueryGridNameDict()
        {
            return new Dictionary<string, string>
            {
                {"CPQueryGrid","供应商结算单"},
            };
        }

        public string GetQueryGridName(string gridFlag)
        {
            var dict = QueryGridNameDict();
            if (dict.ContainsKey(gridFlag))
            {
                return dict[gridFlag];
            }
            // An unknown flag yields an empty string rather than an exception.
            return string.Empty;
        }

        #region private
        /// <summary>
        /// Takes the same create-on-first-use and permission steps as GenerateExportDir;
        /// CreateExcel uses this one.
        /// </summary>
        private string GetServerExportPath()
        {
            string path = HttpContext.Current.Server.MapPath("~/" + "ExportFiles");
            if (!Directory.Exists(path))
            {
                var dir = Directory.CreateDirectory(path);
                var ds = new System.Security.AccessControl.DirectorySecurity();
                ds.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                dir.SetAccessControl(ds);
            }
            return path;
        }

        private string GetClientExportFilePath(string fileName)
        {
            return ("ExportFiles/" + fileName);
        }

        /// <summary>
        /// Builds name_timestamp.ext; "a/b" becomes a_b_yyyy-MM-dd_HHmmss.xls with the current time
        /// filled in, and a null name leaves only the leading underscore and the timestamp.
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string hz = "xls";
            if (is2007)
            {
                hz = "xlsx";
            }
            if (reportName != null)
            {
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    // Replaces every character the OS forbids in file names with an underscore, so
                    // a grid title cannot break the path.
                    reportName = reportName.Replace(c, '_');
                }
            }
            fileName += String.Format("{0}_{1}." + hz, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));

            return fileName;
        }

        #endregion

        #endregion

    }

    /// <summary>
    /// Detail row shown in the grid; the same type carries both the flow lines and the subtotal
    /// rows that GroupByList adds.
    /// </summary>
    public class CPDetailDTO : BaseSheetDetailDTO
    {
        public string voucher_no { get; set; }
        public string sheet_name { get; set; }

        /// <summary>
        /// Filled from sheet_amt in CreateDetail.
        /// </summary>
        public decimal? sheet_amt_native { get; set; }

        public string chr_selected { get; set; }

        public decimal other_amt { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }

        public decimal num1 { get; set; }
        public decimal num2 { get; set; }
        public string branch_no { get; set; }

        public string branch_name { get; set; }
        //合用 应核销金额
        public decimal should_amt { get; set; }

        public decimal already_amt { get; set; }
        public decimal not_amt { get; set; }
        public decimal discount { get; set; }

        public decimal sheet_amt { get; set; }
        public decimal tax_amt { get; set; }
        public DateTime? acc_date { get; set; }
        public string memo { get; set; }
        public string ck_chr_selected { get; set; }

        public decimal ck_sheet_amt { get; set; }
        public string coin_no { get; set; }
        public DateTime? review_date { get; set; }
        /// <summary>
        /// 1 为门店小计行
        /// </summary>
        public int level_id { get; set; }
        /// <summary>
        /// First four characters of branch_no, set by GroupByList on the data rows and on their
        /// subtotal.
        /// </summary>
        public string group_no { get; set; }
    }

    /// <summary>
    /// Master DTO for the CP sheet; start_date and end_date are copied to the master only when it
    /// is first created.
    /// </summary>
    public class CPMasterDTO : BaseSheetMasterDTO
    {
        public string pay_way { get; set; }

        public string pay_name { get; set; }
        public string sup_no { get; set; }

        public string sup_name { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string confirm_man { get; set; }

        public string confirm_manName { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// Set to true by DealApproveReturnMasterDTO after approval.
        /// </summary>
        public bool isApproved { get; set; }

        public string approve_flag { get; set; }
        public string sup_acct_back { get; set; }

        public string sup_acct_no { get; set; }

        public string sup_addr { get; set; }

        public string sup_tax_no { get; set; }

        public string sup_acct_name { get; set; }

        public string sup_fax { get; set; }

        public string sup_tel { get; set; }

        public string audit_status { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? start_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? end_date { get; set; }
    }

    /// <summary>
    /// Row type for the sheet list, given to the base class as its third generic argument.
    /// </summary>
    public class CPOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public string sup_name { get; set; }
    }
}
