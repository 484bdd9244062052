/*
 * Defines the detail-row DTO for the LY sheets, and a grid column rule that trims the detail grid
 * to six columns when bill summary mode is on.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class LYDetailDTO : BaseSheetDetailDTO
    {
        public string item_subno { get; set; }
        public string item_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string item_no { get; set; }
        public Nullable<decimal> sale_qty { get; set; }
        public Nullable<decimal> sale_amount { get; set; }
        public Nullable<decimal> ac_amount { get; set; }
        public Nullable<decimal> sup_ly_rate { get; set; }
        public Nullable<decimal> sup_ly_amount { get; set; }
        public Nullable<decimal> tax { get; set; }
        public Nullable<decimal> num1 { get; set; }
        /// <summary>
        /// Non-nullable, unlike num1, so it reads 0 when never set.
        /// </summary>
        public decimal num2 { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        /// <summary>
        /// LYAppService.CreateDetail stores this value in the entity's other2 column.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? tax_amount { get; set; }
    }

    internal sealed class LYGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// Leaves cols unchanged unless LYSetting reports bill summary mode. It then removes every
        /// column whose field is not one of the six names, matched case-sensitively. For example,
        /// fields item_no, tax and sale_qty leave only item_no and sale_qty.
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            ILYSetting ilySetting =new LYSetting();
            if (!ilySetting.BillSummaryMode())
            {
                return;
            }
            List<string> columns = new List<string> { "item_no", "item_subno", "item_name", "branch_name", "sale_qty", "sale_amount" };
            // Copied into a separate list first, so removing items does not alter cols while it is
            // being enumerated.
            var excols = cols.Where(i => !columns.Contains(i.field)).ToList();
            foreach (var c in excols)
            {
                cols.Remove(c);
            }
        }
    }
}
