/*
 * Holds one report row as plain settable properties with no logic of its own: a group key and
 * name, then two parallel runs of nullable decimals numbered 1 to 31, each run followed by its own
 * total. Whatever fills the row and whatever reads it must agree on what each numbered slot means,
 * since nothing here checks or derives any value.
 */
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rpt
{
/// <summary>
/// Inherits its shared report members from BaseReportDTO; only the members below are added here.
/// </summary>
public class RptSalesDayAnalysisClassDTO: BaseReportDTO
{
/// <summary>
/// Both group fields are unchecked strings, so either may be null or empty.
/// </summary>
public System.String group_no { get; set; }
public System.String group_name { get; set; }
/// <summary>
/// Nullable, so a slot with no value stays null rather than zero; code that adds slots must handle
/// this, because in C# null plus any decimal gives null.
/// </summary>
public System.Decimal? amt_1 { get; set; }
public System.Decimal? amt_2 { get; set; }
public System.Decimal? amt_3 { get; set; }
public System.Decimal? amt_4 { get; set; }
public System.Decimal? amt_5 { get; set; }
public System.Decimal? amt_6 { get; set; }
public System.Decimal? amt_7 { get; set; }
public System.Decimal? amt_8 { get; set; }
public System.Decimal? amt_9 { get; set; }
public System.Decimal? amt_10 { get; set; }
public System.Decimal? amt_11 { get; set; }
public System.Decimal? amt_12 { get; set; }
public System.Decimal? amt_13 { get; set; }
public System.Decimal? amt_14 { get; set; }
public System.Decimal? amt_15 { get; set; }
public System.Decimal? amt_16 { get; set; }
public System.Decimal? amt_17 { get; set; }
public System.Decimal? amt_18 { get; set; }
public System.Decimal? amt_19 { get; set; }
public System.Decimal? amt_20 { get; set; }
public System.Decimal? amt_21 { get; set; }
public System.Decimal? amt_22 { get; set; }
public System.Decimal? amt_23 { get; set; }
public System.Decimal? amt_24 { get; set; }
public System.Decimal? amt_25 { get; set; }
public System.Decimal? amt_26 { get; set; }
public System.Decimal? amt_27 { get; set; }
public System.Decimal? amt_28 { get; set; }
public System.Decimal? amt_29 { get; set; }
public System.Decimal? amt_30 { get; set; }
public System.Decimal? amt_31 { get; set; }
/// <summary>
/// Set directly rather than computed, so this class does not keep it equal to the sum of amt_1 to
/// amt_31.
/// </summary>
public System.Decimal? month_sum_amt { get; set; }
/// <summary>
/// Shares the numbering 1 to 31 with the amt_ properties; any pairing of prof_n with amt_n rests
/// only on the code that fills them.
/// </summary>
public System.Decimal? prof_1 { get; set; }
public System.Decimal? prof_2 { get; set; }
public System.Decimal? prof_3 { get; set; }
public System.Decimal? prof_4 { get; set; }
public System.Decimal? prof_5 { get; set; }
public System.Decimal? prof_6 { get; set; }
public System.Decimal? prof_7 { get; set; }
public System.Decimal? prof_8 { get; set; }
public System.Decimal? prof_9 { get; set; }
public System.Decimal? prof_10 { get; set; }
public System.Decimal? prof_11 { get; set; }
public System.Decimal? prof_12 { get; set; }
public System.Decimal? prof_13 { get; set; }
public System.Decimal? prof_14 { get; set; }
public System.Decimal? prof_15 { get; set; }
public System.Decimal? prof_16 { get; set; }
public System.Decimal? prof_17 { get; set; }
public System.Decimal? prof_18 { get; set; }
public System.Decimal? prof_19 { get; set; }
public System.Decimal? prof_20 { get; set; }
public System.Decimal? prof_21 { get; set; }
public System.Decimal? prof_22 { get; set; }
public System.Decimal? prof_23 { get; set; }
public System.Decimal? prof_24 { get; set; }
public System.Decimal? prof_25 { get; set; }
public System.Decimal? prof_26 { get; set; }
public System.Decimal? prof_27 { get; set; }
public System.Decimal? prof_28 { get; set; }
public System.Decimal? prof_29 { get; set; }
public System.Decimal? prof_30 { get; set; }
public System.Decimal? prof_31 { get; set; }
/// <summary>
/// Like month_sum_amt, this is assigned directly and not derived from prof_1 to prof_31 here.
/// </summary>
public System.Decimal? month_sum_prof { get; set; }
}
}
