/*
 * One vendor setting of a ParameterType; saving inserts it when Id is 0 and refreshes Id and
 * Modified.
 */
using System;

namespace MelraDex.Core.Data.Entities.Parameters
{
    public class VendorParameter
    {
        public int Id { get; set; }
        public int VendorId { get; set; }
        public ParameterType ParameterType { get; set; }
        public string ParameterValue { get; set; }
        public bool Enabled { get; set; }
        public DateTime Modified { get; set; }
    }
}
