/*
 * Holds one report row keyed by source branch, destination branch and item class, each with its
 * code and name. The mo_, mi_ and tax measures use the names that GetSumSqlString aliases.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeClassDTO : BaseReportDTO
    {
        public string branch_no { set; get; }
        public string branch_name { set; get; }
        public string d_branch_no { set; get; }
        public string d_branch_name { set; get; }
        public string item_clsno { set; get; }
        public string item_clsname { set; get; }

        /// <summary>
        /// The measures are decimal? so that a NULL from the query is kept as null instead of being
        /// read as zero.
        /// </summary>
        public decimal? mo_qty { set; get; }
        public decimal? mo_amt { set; get; }
        public decimal? notax_mo_amt { set; get; }

        public decimal? mi_qty { set; get; }
        public decimal? mi_amt { set; get; }
        public decimal? notax_mi_amt { set; get; }

        public decimal? tax_amt { set; get; }

    }
}
