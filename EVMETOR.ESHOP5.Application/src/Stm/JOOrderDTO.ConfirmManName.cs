/*
 * Extends the partial JOOrderDTO with one settable string property, confirm_manName.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOOrderDTO
    {
        public string confirm_manName { get; set; } //验货员名字
    }
}
