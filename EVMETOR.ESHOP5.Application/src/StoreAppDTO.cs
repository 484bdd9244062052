/*
 * Carries one store's record: identity, names, address, phone, area, sort order and operator
 * fields. The nullable decimals let an unset value differ from zero. branch_id and oper_date are
 * not nullable, so unassigned they read as 0 and DateTime.MinValue.
 */
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Transactions;
using EVMETOR.ISHOP4.BLL;
using System.Web;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ISHOP4.DAL;
using Newtonsoft.Json;
  
using Evmetor.Payments;

namespace EVMETOR.ESHOP5.Application
{
    #region DTO
    public class StoreAppDTO
    {
        public decimal branch_id { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string simp_name { get; set; }

        public string branch_addr { get; set; }

        public string branch_tel { get; set; }

        public string area_no { get; set; }

        public decimal? branch_whouse { get; set; }

        public decimal? sort_no { get; set; }

        public string oper_id { get; set; }

        public DateTime oper_date { get; set; }

        public string memo { get; set; }

        public string sano { get; set; }

        public decimal? fund_qty { get; set; }
    }
    #endregion
}
