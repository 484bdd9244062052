/*
 * Carries the sheet_no and branch_list columns returned by the price-flow master query.
 */
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Phone.Base
{
    public class MPXMasterDTO : BasePhoneReportDTO
    {
        public string sheet_no { get; set; }
        public string branch_list { get; set; }
    }
}
