/*
 * Data shapes for the counter item setting page. RmCounterItemSetDTO is one report row, and
 * SaveCounterItemSetModel carries a target counter id with a list of string entries.
 * BranchItemArray pairs a branch number with an item number.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Property names match the column names of the report SELECT, including counter_name from its
    /// CASE expression, so each result column has a property of the same name.
    /// </summary>
    public class RmCounterItemSetDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string counter_id { get; set; }
        public string counter_name { get; set; }    

    }

    /// <summary>
    /// 表格数据保存的接受模型类
    /// </summary>
    public class SaveCounterItemSetModel
    {
        /// <summary>
        /// The counter id to apply; the entries of branch_item_list are plain strings, not
        /// BranchItemArray objects.
        /// </summary>
        public string new_counter_id { get; set; }
        public List<string> branch_item_list { get; set; }
    }

    /// <summary>
    /// 保存柜台子表
    /// </summary>
    public class BranchItemArray
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
    }
}
