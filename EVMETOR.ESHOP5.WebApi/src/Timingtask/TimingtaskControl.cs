/*
 * Static wrappers that pass start, shutdown and single-start calls straight to TimingTaskCore;
 * Start uses its StartScheduleFromConfig entry point.
 */
using EVMETOR.ESHOP5.Application.Timingtask;

namespace EVMETOR.ESHOP5.WebApi.Timingtask
{
    public static class TimingtaskControl
    {
        public static void Start()
        {
            //开启定时任务
            TimingTaskCore.StartScheduleFromConfig();

        }
        public static void ShutDown()
        {
            TimingTaskCore.ShutDown();
        }

        public static void StartOne()
        {
            TimingTaskCore.StartOne();
        }
    }
}
