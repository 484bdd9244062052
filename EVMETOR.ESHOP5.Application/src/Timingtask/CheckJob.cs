using System;
using System.Threading.Tasks;
using System.Configuration;
using System.Collections.Generic;
using Quartz;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    public partial class CheckJob
    {
        /// <summary>
        /// 许可检查：锁号、数据库名与日期用公钥加密后报给许可服务（主机为设置 LicenseServerHost）；
        /// 许可服务不应答或拒绝时只记日志
        /// </summary>
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                string raw = string.Format("{0}|{1}|{2:yyyy-MM-dd}", GlobalContext.Gvar.LockKey, LicenseHelperV2Common.DB_NAME, DateTime.Now);
                string cipher = RSAEncrypt(raw, PublicKey());
                LicenseHelperV2Common.Post(string.Format("http://{0}:15150/check", LicenseHelperV2Common.DB_HOST), Newtonsoft.Json.JsonConvert.SerializeObject(new { data = cipher }));
            }
            catch (Exception ex)
            {
                Logger.Debug("许可检查失败：" + ex.Message);
            }
            return Task.CompletedTask;
        }
    }

    public partial class TimingTaskCore
    {
        /// <summary>
        /// 按配置开启定时任务：appSettings 的 "Timingtask:任务类名" 为该任务的 cron 表达式，未配置的任务不开启
        /// </summary>
        public static void StartScheduleFromConfig()
        {
            var jobs = new Dictionary<string, Type>
            {
                { "VipRebateJob", typeof(VipRebateJob) },
                { "VipMarketingGroupJob", typeof(VipMarketingGroupJob) },
                { "VipRepurchaseMarketingJob", typeof(VipRepurchaseMarketingJob) },
                { "LotteryDrawJob", typeof(LotteryDrawJob) },
            };
            scheduler = sf.GetScheduler().Result;
            foreach (var job in jobs)
            {
                string cron = ConfigurationManager.AppSettings["Timingtask:" + job.Key];
                if (string.IsNullOrWhiteSpace(cron))
                {
                    continue;
                }
                IJobDetail detail = JobBuilder.Create(job.Value).WithIdentity(job.Key).Build();
                ITrigger trigger = TriggerBuilder.Create().WithIdentity(job.Key + "Trigger").WithCronSchedule(cron.Trim()).Build();
                scheduler.ScheduleJob(detail, trigger).Wait();
            }
            scheduler.Start().Wait();
        }
    }
}
