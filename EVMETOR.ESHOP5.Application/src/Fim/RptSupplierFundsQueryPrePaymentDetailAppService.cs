/*
 * Builds a supplier prepayment detail report and supplies the save hooks and transfer objects for
 * receipt and payment sheets. GetSqlString assembles a query over the flow, supplier and
 * charge-master tables, and GetParams supplies values for the named placeholders it emits. Each
 * placeholder and its parameter sit behind the same key-present-and-non-blank check, so they must
 * change together. GetSumSqlString and GetDefaultSort give the base report class the totals and
 * ordering over the same columns. RVAppService's overrides keep the master sheet_amt equal to the
 * sum of its detail amounts and copy the master pay_way onto every detail before a save.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Report service whose rows are RptSupplierFundsQueryPrePaymentDetailDTO; the base class calls
    /// the overrides below for SQL text, parameters, totals and sort.
    /// </summary>
    public class RptSupplierFundsQueryPrePaymentDetailAppService : BaseReportAppService<RptSupplierFundsQueryPrePaymentDetailDTO>
    {
        /// <summary>
        /// Returns the full SELECT with a WHERE clause put in the {0} slot after the FROM list.
        /// User-supplied filter values are bound as named parameters, while the branch id and
        /// branch-grant values are formatted straight into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // no_pay_amt is computed as should_amt minus already_amt, e.g. 500 owed and 200
            // settled gives 300; the sum columns below rely on this alias.
            string sqlText1 = @" 
              SELECT t_bd_supcust_info.supcust_no,   
                                 t_bd_supcust_info.sup_name,   
                                 t_fm_recpay_flow.should_amt, --应收 
                                 t_fm_recpay_flow.already_amt,  ---应收 
                               ( t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt) as no_pay_amt,---未收
                                 t_fm_recpay_flow.voucher_no,   
                                 t_fm_recpay_flow.acc_date,
                                 t_fm_recpay_flow.memo,
                                 t_fm_recpay_flow.oper_date,
                                 dbo.fn_get_oper_name( t_fm_charge_master.confirm_man) AS confirm_man
                            FROM t_fm_recpay_flow,   
                                 t_bd_supcust_info,
                                 t_fm_charge_master   {0}
                                ";


            // The three tables are listed without JOIN syntax, so the first two conditions here
            // act as the joins; dropping either yields a cross product.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(" AND t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no");
            stringBuilder.Append(" AND t_fm_recpay_flow.voucher_no = t_fm_charge_master.sheet_no");
            stringBuilder.Append(" AND t_fm_recpay_flow.trans_no in ('PB')");
            stringBuilder.Append(" AND t_bd_supcust_info.supcust_flag = 'S'");
            // Only a present, non-blank key adds a filter; GetParams repeats this exact check so
            // every placeholder gets a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                stringBuilder.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                stringBuilder.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                stringBuilder.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                stringBuilder.Append(" AND t_bd_supcust_info.supcust_clsno = @sup_area");
            }
           
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                // @memo is bound with a trailing %, making this a prefix match rather than a
                // substring search.
                stringBuilder.Append(" And t_fm_recpay_flow.memo like @memo");
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // @branch_no also gets a trailing %, so a value such as 01 matches every branch
                // number starting with 01.
                stringBuilder.Append(" And t_fm_recpay_flow.branch_no like @branch_no");
            }
            // Branch scoping below applies to any operator id other than 1001; whenever
            // GetGrantBranch returns empty, AND 1=2 is appended and the report returns no rows.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Only the first four characters of the flow's branch_no are compared, so
                        // sub-branch numbers roll up to their four-character parent.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            stringBuilder.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            stringBuilder.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        stringBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        stringBuilder.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", grantBranch);
                    }
                    else
                    {
                        stringBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //判断左边是否内部往来供应商
                        stringBuilder.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        stringBuilder.Append(" AND 1=2");
                    }
                }
            }
            if (conditions.ContainsKey("IsSupVisible"))
            {
                var IsSupVisible = conditions["IsSupVisible"].ToObject<Boolean>();
            }
            // A second restriction, on the supplier's branch_grant, is applied for the same
            // non-1001 operators in addition to the branch filter above.
            if (currentOperId != "1001")//非管理员
            {
                //加权限处理，直营订货单位和下级分部数据列出来
                var branchservice = new BranchService();
                var branch = branchservice.GetBranchInfo(currentBranchNo);
                // headerBranch is the logged-in branch itself when its trade_type is 1, otherwise
                // its branch_header; suppliers granted to that branch or to any branch under it
                // are then included.
                if (branch.trade_type == "1" || branch.branch_header != "0000")
                {
                    //为了和供应商权限匹配，分公司登录时开单的供应商应该允许分部看到这些单据
                    var headerBranch = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
                    stringBuilder.AppendFormat(@" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", headerBranch);
                }
                else
                {
                    //限总公司权限
                    stringBuilder.AppendFormat(" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                }
            }
            // stringBuilder is never empty at this point because of the fixed join conditions, and
            // WHERE 1=1 lets every fragment begin with AND.
            string queryCondition = stringBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", stringBuilder) : "";
            string sqlText = string.Format(sqlText1, queryCondition);
            return sqlText;
        }

        /// <summary>
        /// Aggregates by the select-list aliases, including the computed no_pay_amt, so renaming a
        /// column in GetSqlString requires the same change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,
                     SUM(no_pay_amt) AS no_pay_amt";
        }

        protected override string GetDefaultSort()
        {
            return @"supcust_no";
        }

        /// <summary>
        /// Builds one SqlParameter per placeholder GetSqlString emitted; a placeholder without a
        /// matching parameter would make the query fail.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the text does not convert to a date, the range starts at 1900-01-01 so the
                // lower bound does not exclude any row.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    begin = (DateTime)beginDate;
                }
                parameters.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // An unconvertible end date leaves the upper bound at 9999-01-01.
                var end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later is replaced by the passed-in time when one is
                    // given; any other day is pushed to 23:59:59 so the whole day is included,
                    // e.g. day D at midnight becomes D 23:59:59.
                    if (System.DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                // The trailing % here pairs with the LIKE in GetSqlString; without it only an
                // exact memo would match.
                parameters.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sup_area", conditions["sup_area"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return parameters;

        }
    }
}

/*****************************RptSupplierFundsQueryPrePaymentDetailDTO******************************/
namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One report row; property names match the column names the report SELECT returns.
    /// </summary>
    public class RptSupplierFundsQueryPrePaymentDetailDTO : BaseReportDTO
    {
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string voucher_no { get; set; }
        public decimal? no_pay_amt { get; set; }
        public decimal? already_amt { get; set; }
        public decimal? should_amt { get; set; }

        public string memo { get; set; }

        /// <summary>
        /// acc_date is serialized through EvmetorDateTimeConverter, while oper_date uses the
        /// default serializer.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? acc_date { get; set; }

        public string confirm_man { get; set; }
        public DateTime? oper_date { get; set; }
    }
}


/*****************************RVAppService******************************/

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RVAppService : BaseSheetAppService<RVMasterDTO, RVDetailDTO, RVOrderDTO, t_fm_recpay_master, t_fm_recpay_detail>
    {

        /// <summary>
        /// Returns exactly one total row, labelled by the voucher_no string, holding sums of
        /// not_amt, sheet_amt, other_amt and sheet_amt_native.
        /// </summary>
        public override List<RVDetailDTO> GetFooterDTO(List<RVDetailDTO> details)
        {
            var results = new List<RVDetailDTO>();
            if (details != null && details.Count > 0)
            {
                var sumNotAmt = new decimal(0);
                var sumSheetAmt = new decimal(0);
                var sumOtherAmt = new decimal(0);
                var sumSheetAmtNative = new decimal(0);
                foreach (var d in details)
                {
                    sumNotAmt += d.not_amt;
                    sumSheetAmt += d.sheet_amt;
                    sumOtherAmt += d.other_amt;
                    // A null sheet_amt_native counts as zero, e.g. values 10, null and 5 total 15.
                    sumSheetAmtNative += d.sheet_amt_native ?? new decimal(0);
                }

                var dto = new RVDetailDTO();
                dto.voucher_no = "合计";
                dto.not_amt = sumNotAmt;
                dto.sheet_amt = sumSheetAmt;
                dto.other_amt = sumOtherAmt;
                dto.sheet_amt_native = sumSheetAmtNative;
                results.Add(dto);
            }
            // A null or empty details list still yields a single label-only row with every amount
            // left at its default.
            if (results.Count == 0)
            {
                var dto = new RVDetailDTO();
                dto.voucher_no = "合计";
                results.Add(dto);
            }
            return results;
        }

        /// <summary>
        /// Selectors the base class receives for master approval: approve_flag, confirm_man and
        /// work_date.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_recpay_master, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_fm_recpay_master, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        /// <summary>
        /// Runs after the base hook: it stamps each detail's coin_no with the master pay_way and
        /// stores the total of detail sheet_amt on the master.
        /// </summary>
        protected override void BeforeNewSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? sum = new decimal(0);
            foreach (var detail in details)
            {
                detail.coin_no = master.pay_way;
                // Null detail amounts count as zero, e.g. 100, null and 50 give a master sheet_amt
                // of 150.
                sum += (detail.sheet_amt ?? new decimal(0));
            }
            master.sheet_amt = sum;
        }

        /// <summary>
        /// Copies values fixed at save time, such as sheet_no, time_stamp, print_num and the
        /// computed sheet_amt, back into the DTO returned to the caller; VipId receives the master
        /// supcust_no.
        /// </summary>
        protected override void DealNewReturnMasterDTO(RVMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.VipId = master.supcust_no;
        }

        /// <summary>
        /// Detail columns written on update; coin_no is included so the pay_way stamped in
        /// BeforeUpdateSave is stored.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_fm_recpay_detail, object>>>
            {
                e => e.sheet_amt,
                e => e.sheet_amt_native,
                e => e.other_amt,
                e => e.other1,
                e => e.coin_no
            };
        }

        /// <summary>
        /// Same stamping and totalling as BeforeNewSave, applied after the base update hook, with
        /// updatedDetails also stamped with the master pay_way.
        /// </summary>
        protected override void BeforeUpdateSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal? sum = new decimal(0);
            foreach (var detail in details)
            {
                detail.coin_no = master.pay_way;
                 // This sum does not turn null into zero as BeforeNewSave does; under C# lifted
                 // arithmetic, one null sheet_amt makes the master total null.
                 sum += detail.sheet_amt;
            }
            updatedDetails.ForEach(d => d.coin_no = master.pay_way);
            master.sheet_amt = sum;
        }

    }

    /// <summary>
    /// Master-side transfer object for a receipt or payment sheet; DealNewReturnMasterDTO fills
    /// VipId with the sheet's supcust_no.
    /// </summary>
    public class RVMasterDTO : BaseSheetMasterDTO
    {
        public bool isApproved
        {
            get;
            set;
        }

        public string approve_flag
        {
            get;
            set;
        }

        public int? inout_flag
        {
            get;
            set;
        }

        public string VipId
        {
            get;
            set;
        }

        public string VipName
        {
            get;
            set;
        }

        public string branch_no
        {
            get;
            set;
        }

        public string branch_name
        {
            get;
            set;
        }

        public string confirm_man
        {
            get;
            set;
        }

        public string confirm_manName
        {
            get;
            set;
        }

        /// <summary>
        /// work_date is one of the approval columns listed in GetMasterApproveProperties and is
        /// serialized through EvmetorDateTimeConverter.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date
        {
            get;
            set;
        }
        public string pay_way
        {
            get;
            set;
        }
        public string pay_name
        {
            get;
            set;
        }

        public string audit_status
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One row of a sheet list; sheet_amt and oper_date go through the custom decimal and date
    /// converters.
    /// </summary>
    public class RVOrderDTO
    {
        public string sheet_no
        {
            get;
            set;
        }

        public bool approved
        {
            get;
            set;
        }

        public string branch_name
        {
            get;
            set;
        }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt
        {
            get;
            set;
        }

        public string oper_name
        {
            get;
            set;
        }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get;
            set;
        }

        public string confirm_manName
        {
            get;
            set;
        }

        public string memo
        {
            get;
            set;
        }

        public string VipName
        {
            get;
            set;
        }
    }
}

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Detail line of a receipt or payment sheet; GetFooterDTO totals not_amt, sheet_amt, other_amt
    /// and sheet_amt_native across these lines.
    /// </summary>
    public class RVDetailDTO : BaseSheetDetailDTO
    {
        public string ck_chr_selected
        {
            get;
            set;
        }

        public decimal ck_sheet_amt
        {
            get;
            set;
        }

        public string voucher_no
        {
            get;
            set;
        }

        public string chr_selected
        {
            get;
            set;
        }

        public decimal other_amt
        {
            get;
            set;
        }

        public string other2
        {
            get;
            set;
        }

        public string other3
        {
            get;
            set;
        }

        public decimal num1
        {
            get;
            set;
        }

        public decimal num2
        {
            get;
            set;
        }

        public string branch_no //增加供应商门店
        {
            get;
            set;
        }

        public decimal should_amt
        {
            get;
            set;
        }

        public decimal already_amt
        {
            get;
            set;
        }

        public decimal not_amt
        {
            get;
            set;
        }

        public decimal discount
        {
            get;
            set;
        }

        public decimal sheet_amt
        {
            get;
            set;
        }

        /// <summary>
        /// The only nullable amount in this class; GetFooterDTO treats null as zero when summing
        /// it.
        /// </summary>
        public decimal? sheet_amt_native
        {
            get;
            set;
        }

        public DateTime? acc_date
        {
            get;
            set;
        }

        public decimal tax_amt
        {
            get;
            set;
        }

        public string memo
        {
            get;
            set;
        }

        /// <summary>
        /// review_date is the only date here without a converter attribute, so it uses the
        /// serializer's default date format.
        /// </summary>
        public DateTime? review_date
        {
            get; set;
        }
    }
}
