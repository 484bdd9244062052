/*
 * Detail-row DTO for the NG sheets; NGAppService sums sub_amt with null counted as 0.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class NGDetailDTO : BaseSheetDetailDTO
    {
        public string charge_no { get; set; }
        public string charge_name { get; set; }
        public Nullable<decimal> sub_amt { get; set; }
        public string remark { get; set; }
    }
}
