/*
 * Phone report controllers that mostly just tie a DTO type to a new application service in the
 * base constructor and inherit their querying. The branch sale report replaces Query: it turns the
 * JSON body into a name-to-token dictionary and calls its service with the operator, branch and
 * area context. It then maps the second returned table to list rows and the first row of the first
 * table to a totals object. The member info report instead writes the operator's flags into the
 * request and then hands it to the inherited query.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;


namespace EVMETOR.ESHOP5.WebApi.Phone
{
    #region 掌上报表列表层
    public class MRptBranchSaleReportController : BasePhoneReportController<MRptBranchSaleReportDTO>
    {
        /// <summary>
        /// Hides the base Srv with the concrete service type so Query can reach the five-argument
        /// Query overload. The cast depends on BaseAS holding the service created in the
        /// constructor below.
        /// </summary>
        protected new MRptBranchSaleReportAppService Srv { get { return (MRptBranchSaleReportAppService)BaseAS; } }


        public MRptBranchSaleReportController()
            : base(new MRptBranchSaleReportAppService())
        { 
        }


        /// <summary>
        /// Success is set to true only after both tables have been mapped. When the service returns
        /// fewer than two tables, nothing here sets success or message, so the response keeps
        /// whatever its own construction gave.
        /// </summary>
        public override QueryListResponseDTO<MRptBranchSaleReportDTO> Query(JObject data)
        {
            var rp = new QueryListResponseDTO<MRptBranchSaleReportDTO>();
            try
            {
                // CreateDic would accept null and return an empty dictionary, but a null body is
                // rejected here first with the argument-null message.
                if (data == null)
                {
                    rp.success = false;
                    rp.message = string.Format(Message.ArgNull, "data");
                    return rp;
                }

                var args = CreateDic(data);
                // The logged-in operator, branch and area-login flags go along with the request
                // arguments, so the service can scope the rows to what this login may see.
                var ds = Srv.Query(args, CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);

                // Table 0 is expected to hold the totals and table 1 the per-branch rows.
                if (ds.Tables.Count >= 2)
                {
                    var list=ds.Tables[1];
                    foreach (DataRow dr in list.Rows)
                    {
                        MRptBranchSaleReportDTO item = new MRptBranchSaleReportDTO();

                        // Each numeric column goes through ToString before Convert.ToDecimal; as
                        // in the totals row, a DBNull value is mapped to "0" first, so a null
                        // reads as 0 instead of throwing.
                        item.branch_no = dr["branch_no"].ToString();
                        // Text columns skip the DBNull check, because DBNull.ToString() gives an
                        // empty string.
                        item.branch_name = dr["branch_name"].ToString();
                        // Traced: DBNull gives "0" and then 0m; a stored 1234.50 gives "1234.50"
                        // and then 1234.50m. Convert.ToDecimal(string) parses with the current
                        // culture, so the decimal separator must match it.
                        item.so_qty = Convert.ToDecimal(dr["so_qty"] == DBNull.Value ? "0" : dr["so_qty"].ToString());
                        item.so_amt = Convert.ToDecimal(dr["so_amt"] == DBNull.Value ? "0" : dr["so_amt"].ToString());
                        item.cost_amt = Convert.ToDecimal(dr["cost_amt"] == DBNull.Value ? "0" : dr["cost_amt"].ToString());
                        item.netprofit_amt = Convert.ToDecimal(dr["netprofit_amt"] == DBNull.Value ? "0" : dr["netprofit_amt"].ToString());
                        item.profit_amt = Convert.ToDecimal(dr["profit_amt"] == DBNull.Value ? "0" : dr["profit_amt"].ToString());
                        item.pi_amt = Convert.ToDecimal(dr["pi_amt"] == DBNull.Value ? "0" : dr["pi_amt"].ToString());
                        item.cost_amt = Convert.ToDecimal(dr["cost_amt"] == DBNull.Value ? "0" : dr["cost_amt"].ToString());
                        item.profit_rate = Convert.ToDecimal(dr["profit_rate"] == DBNull.Value ? "0" : dr["profit_rate"].ToString());
                        item.branch_cost = Convert.ToDecimal(dr["branch_cost"] == DBNull.Value ? "0" : dr["branch_cost"].ToString());
                        item.kb_sale_amt = Convert.ToDecimal(dr["kb_sale_amt"] == DBNull.Value ? "0" : dr["kb_sale_amt"].ToString());
                        item.rj_amt = Convert.ToDecimal(dr["rj_amt"] == DBNull.Value ? "0" : dr["rj_amt"].ToString());
                        item.sela_rat = Convert.ToDecimal(dr["sela_rat"] == DBNull.Value ? "0" : dr["sela_rat"].ToString());
                        item.branch_amt = Convert.ToDecimal(dr["branch_amt"] == DBNull.Value ? "0" : dr["branch_amt"].ToString());

                        rp.data.Add(item);
                    }

                    // Only the first row of table 0 is read. If that table is empty, Rows[0]
                    // throws IndexOutOfRangeException, which the catch below turns into a failed
                    // response.
                    var result = ds.Tables[0];
                    // Only eight amount fields are filled on the totals. so_qty, cost_amt,
                    // profit_rate and sela_rat keep their default values.
                    var totals = new MRptBranchSaleReportDTO();
                    totals.netprofit_amt = Convert.ToDecimal(result.Rows[0]["netprofit_amt"] == DBNull.Value ? "0" : result.Rows[0]["netprofit_amt"].ToString());
                    totals.so_amt = Convert.ToDecimal(result.Rows[0]["so_amt"] == DBNull.Value ? "0" : result.Rows[0]["so_amt"].ToString());
                    totals.pi_amt = Convert.ToDecimal(result.Rows[0]["pi_amt"] == DBNull.Value ? "0" : result.Rows[0]["pi_amt"].ToString());
                    totals.kb_sale_amt = Convert.ToDecimal(result.Rows[0]["kb_sale_amt"] == DBNull.Value ? "0" : result.Rows[0]["kb_sale_amt"].ToString());
                    totals.branch_cost = Convert.ToDecimal(result.Rows[0]["branch_cost"] == DBNull.Value ? "0" : result.Rows[0]["branch_cost"].ToString());
                    totals.rj_amt = Convert.ToDecimal(result.Rows[0]["rj_amt"] == DBNull.Value ? "0" : result.Rows[0]["rj_amt"].ToString());
                    totals.branch_amt = Convert.ToDecimal(result.Rows[0]["branch_amt"] == DBNull.Value ? "0" : result.Rows[0]["branch_amt"].ToString());
                    totals.profit_amt = Convert.ToDecimal(result.Rows[0]["profit_amt"] == DBNull.Value ? "0" : result.Rows[0]["profit_amt"].ToString());
                    rp.sum = totals;
                    rp.success = true;

                }
            }
            catch (Exception exe)
            {
                rp.success = false;
                // The exception text is used as the format string, with "data" as its one
                // argument.
                rp.message = string.Format(exe.Message, "data");
            }

            return rp;
        }

        /// <summary>
        /// Copies each top-level property into the dictionary under its name. The values are the
        /// same JToken objects, so nested objects and arrays are passed on unflattened. Null input
        /// gives an empty dictionary.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            var dic = new Dictionary<string, JToken>();
            if (data == null)
            {
                return dic;
            }
            foreach (var p in data.Properties())
            {
                dic.Add(p.Name, p.Value);
            }
            
            return dic;
        }
    }


    /// <summary>
    /// Like the other start-sell reports below, this one inherits the base query unchanged.
    /// </summary>
    public class MRptChartItemStartSellController : BasePhoneReportController<MRptChartItemStartSellDTO>
    {
        public MRptChartItemStartSellController()
            : base(new MRptChartItemStartSellAppService())
        { 
        }
    }


    public class MRptChartBrandStartSellController : BasePhoneReportController<MRptChartBrandStartSellDTO>
    {
        public MRptChartBrandStartSellController()
            : base(new MRptChartBrandStartSellAppService())
        { 
        }
    }


    public class MRptChartSellManStartSellController : BasePhoneReportController<MRptChartSellManStartSellDTO>
    {
        public MRptChartSellManStartSellController()
            : base(new MRptChartSellManStartSellAppService())
        { 
        }
    }


    public class MRptChartBranchStartSellController : BasePhoneReportController<MRptChartBranchStartSellDTO>
    {
        public MRptChartBranchStartSellController()
            : base(new MRptChartBranchStartSellAppService())
        {
        }
    }


    /// <summary>
    /// Member info report whose only change to the inherited query is to inject the operator's
    /// permissions into the request.
    /// </summary>
    public class MRptVipInfoQueryController : BasePhoneReportController<MRptVipInfoQueryDTO>
    {
        public MRptVipInfoQueryController()
            : base(new MRptVipInfoQueryAppService())
        { 
        
        }

        /// <summary>
        /// The member-only and salesman flags are the logged-in operator's, as in the other phone
        /// member reports; a salesman's own id then stands in for any sale_id sent.
        /// </summary>
        public override QueryListResponseDTO<MRptVipInfoQueryDTO> Query(JObject data)
        {
            // A null body goes straight to the base query unchanged, so the base has to deal with
            // it.
            if (data != null)
            {
                // These assignments overwrite any IsVipOnly or sale_flag the client sent, so the
                // caller cannot widen what the operator may see.
                data["IsVipOnly"] = IsVipOnly;
                data["sale_flag"] = Sale_flag;
                // For a non-salesman any sale_id from the client is left as it is. For example, a
                // manager can filter by salesman, while a salesman is always limited to their own
                // id.
                if (Sale_flag)
                {
                    data["sale_id"] = Sale_id;
                }
            }
            return base.Query(data);
        }
    }

    /// <summary>
    /// Member points history report, served entirely by the inherited query.
    /// </summary>
    public class MRptVipIntegralRecordController : BasePhoneReportController<MRptVipIntegralRecordDTO>
    {
        public MRptVipIntegralRecordController()
            : base(new MRptVipIntegralRecordAppService())
        {

        }
    }


    /// <summary>
    /// Member stored-value and consumption report, also unchanged from the base.
    /// </summary>
    public class MRptVipSaveComsumController : BasePhoneReportController<MRptVipSaveComsumDTO>
    {
        public MRptVipSaveComsumController()
            : base(new MRptVipSaveComsumAppService())
        {

        }
    }


    /// <summary>
    /// Gift certificate report. Like the others in this region, it only binds its DTO type to a new
    /// service instance.
    /// </summary>
    public class MRptGiftCertificateController : BasePhoneReportController<MRptGiftCertificateDTO>
    {
        public MRptGiftCertificateController()
            : base(new MRptGiftCertificateAppService())
        { 
        
        }
    }

    #endregion


}
