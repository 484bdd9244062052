/*
 * Holds a picture record with a name, a position, an integer sort order, a file path and the
 * operator and optional time of the last change. It has no behavior.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Common
{
    public class PhonePicture
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Position { get; set; }
        public int Sort { get; set; }
        public string PituresPath { get; set; }
        public DateTime? OperDate { get; set; }
        public string OperId { get; set; }
    }
}
