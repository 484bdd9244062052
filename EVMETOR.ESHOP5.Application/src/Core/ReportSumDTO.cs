using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 报表合计：总行数、合计行、合计生成的时间（分页查询以此时间为准）
    /// </summary>
    public class ReportSumDTO<T> where T : new()
    {
        public ReportSumDTO()
        {
            row = new T();
        }

        public int total { get; set; }

        public T row { get; set; }

        public DateTime? time { get; set; }
    }

    /// <summary>
    /// 手机报表合计
    /// </summary>
    public class PhoneReportSumDTO<T> : ReportSumDTO<T> where T : new()
    {
    }

    /// <summary>
    /// 列不固定的报表合计（行为动态对象）
    /// </summary>
    public class ReportDynamicSumDTO<T>
    {
        public int total { get; set; }

        public T row { get; set; }

        public DateTime? time { get; set; }
    }

    /// <summary>
    /// 合计方式。除 Sum 外均表示按表达式计算（如比率），其余名称为调用方使用的同义名。
    /// </summary>
    public enum SumType
    {
        Sum = 0,
        Expression = 1,
        Average = Expression,
        Avg = Expression,
        ByTheMethod = Expression,
        Custom = Expression,
        Iif = Expression,
        Other = Expression,
        Statistical = Expression,
        SumFromVirtualField = Expression,
        Value = Expression,
        补零 = Expression
    }

    /// <summary>
    /// 分组合计列的 SQL 聚合表达式，如 SUM(sale_qty)
    /// </summary>
    public class SumExpression
    {
        public SumExpression(string expression)
            : this(SumType.Sum, expression)
        {
        }

        public SumExpression(SumType type, string expression)
        {
            this.Type = type;
            this.Expression = expression;
        }

        public SumType Type { get; private set; }

        public string Expression { get; private set; }
    }
}
