using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 方法出错时向前台显示的消息
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ThrowAttribute : Attribute
    {
        public string ExceptionMessage { get; set; }
    }
}
