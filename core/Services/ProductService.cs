using System;
using System.Collections.Generic;
using System.Linq;
using MelraDex.Core.Data.Entities.Parameters;
using MelraDex.Core.Data.Entities.Products;
using MelraDex.Core.Data.Transform;

namespace MelraDex.Core.Services
{
    public class ProductService : ServiceBase
    {
        public Vendor GetVendor(int id)
        {
            return Fill(new List<Vendor>(), "SELECT * FROM vendors WHERE id = @p0", RowReader.ToVendor, id).FirstOrDefault();
        }

        /// <summary>
        /// The vendors of the ids in a string such as "3,5,7", by id; an empty string gives none.
        /// </summary>
        public Dictionary<int, Vendor> GetVendors(string commaSeparatedIds)
        {
            var ids = commaSeparatedIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            return Fill(new List<Vendor>(), "SELECT * FROM vendors WHERE id = ANY(@p0)", RowReader.ToVendor, ids).ToDictionary(x => x.Id);
        }

        /// <summary>
        /// The site's vendors whose name contains the given text (all of them for an empty one), by name.
        /// </summary>
        public List<Vendor> GetVendorsBySiteId(int siteId, string name)
        {
            return Fill(new List<Vendor>(), "SELECT * FROM vendors WHERE site_id = @p0 AND strpos(name, @p1) > 0 ORDER BY name",
                        RowReader.ToVendor, siteId, name);
        }

        public VendorParameter GetVendorParameter(int vendorId, ParameterType parameterType)
        {
            return Fill(new List<VendorParameter>(), "SELECT * FROM vendor_parameters WHERE vendor_id = @p0 AND parameter_type = @p1 ORDER BY id LIMIT 1",
                        RowReader.ToVendorParameter, vendorId, parameterType).FirstOrDefault();
        }

        /// <summary>
        /// Inserts a parameter whose Id is 0 and updates any other; either way Modified becomes now.
        /// </summary>
        public void SaveVendorParameter(VendorParameter parameter)
        {
            var sql = parameter.Id == 0
                ? "INSERT INTO vendor_parameters (vendor_id, parameter_type, parameter_value, enabled) VALUES (@p0, @p1, @p2, @p3) RETURNING *"
                : "UPDATE vendor_parameters SET (vendor_id, parameter_type, parameter_value, enabled, modified) = (@p0, @p1, @p2, @p3, LOCALTIMESTAMP) WHERE id = @p4 RETURNING *";
            var saved = Fill(new List<VendorParameter>(), sql, RowReader.ToVendorParameter,
                             parameter.VendorId, parameter.ParameterType, parameter.ParameterValue, parameter.Enabled, parameter.Id).Single();
            parameter.Id = saved.Id;
            parameter.Modified = saved.Modified;
        }
    }
}
