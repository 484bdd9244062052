/*
 * Extends the partial counter list DTO with a display label for its sale_status code.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common.Extensions;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RmCounterInfoDTO : BaseEntityDTO
    {

        public string sale_status_description
        {
            // Enum.Parse accepts either an ESaleStatus member name or its numeric text, and
            // GetEnumDescription then gives the label; a null or unknown sale_status makes the
            // getter throw.
            get { return ((ESaleStatus)Enum.Parse(typeof(ESaleStatus), sale_status)).GetEnumDescription(); }
            // The empty setter lets a serializer assign this property without any effect.
            set { }
        }
    }
}
