using EVMETOR.ESHOP5.Application.Timingtask;
using Xunit;

namespace EVMETOR.Tests.Timingtask
{
    /// <summary>
    /// The scheduled jobs, run as Quartz runs them, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class TimingtaskJobTests
    {
        private readonly SqlStandIn _sql;

        public TimingtaskJobTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>
        /// The stored-value rebate runs the rebate procedure for stored value (A) and then for vouchers (L).
        /// </summary>
        [Fact]
        public void VipRebateJob_RunsStoredValueThenVoucherRebate()
        {
            string log = _sql.LogOf(() => new VipRebateJob().Execute(null).Wait());

            int a = log.IndexOf("pr_vip_save_rebate_cert '0', '', '1001', '0000', 'A'");
            int l = log.IndexOf("pr_vip_save_rebate_cert '0', '', '1001', '0000', 'L'");
            Assert.True(a >= 0 && l > a, log);
        }

        /// <summary>
        /// Without a lottery running today, the lottery job looks for one and stops there.
        /// </summary>
        [Fact]
        public void LotteryDrawJob_NoCurrentDraw_DoesNothing()
        {
            bool done = true;

            string log = _sql.LogOf(() => done = new LotteryDrawJob().ProcLotteryDrawData());

            Assert.False(done);
            Assert.Contains("t_wx_lottery_draw_info", log);
            Assert.DoesNotContain("t_wx_lottery_draw_info_temp", log);
        }
    }
}
