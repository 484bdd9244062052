/*
 * Carries one report row about a member card: identity, sex, birthday, mobile and living place,
 * four nullable sale dates, and a branch, operation date and salesperson. It derives from
 * BaseReportDTO, and because every date is nullable a row can leave any of them empty.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipAgeClsComseqAnalysisDetailDTO : BaseReportDTO
    {
        public string card_id { get; set; }

        public string vip_name { get; set; }

        public string vip_sex { get; set; }
        public DateTime? birthday { get; set; }
        public string mobile { get; set; }
        public string live_place { get; set; }

        public DateTime? saledate_one { get; set; }
        public DateTime? saledate_two { get; set; }

        public DateTime? saledate_three { get; set; }

        public DateTime? saledate_last { get; set; }

        public string branch_no  { get; set; } 
        public string branch_name  { get; set; } 
        public DateTime? oper_date  { get; set; } 
        public string sale_id { get; set; } 
        public string sale_name { get; set; } 

    }

}
