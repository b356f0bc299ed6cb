/*
 * Holds the serializable license models and converts them to and from the license service's types.
 * LicenseModel.Convert maps a LicenseInfo, turning its dates into Unix offsets and its detail into
 * a LicenseDistributionModel. LicenseDistributionModel converts both ways: from LicenseDetailInfo,
 * where each additional-feature key becomes a feature, and back to LicenseDistributionInfo, where
 * features are regrouped by code. A null input to either static Convert gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Renlaza.Common.Entities;
using Renlaza.Common.Extensions;

namespace Renlaza.MultiTenant.Licenses.Models
{
    /// <summary>
    /// Licencia
    /// </summary>
    [DataContract]
    public class LicenseModel
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "parentId")]
        public int? ParentId { get; set; }

        [DataMember(Name = "tenantId")]
        public int? TenantId { get; set; }

        [DataMember(Name = "company")]
        public string Company { get; set; }

        [DataMember(Name = "product")]
        public ApplicationCode Product { get; set; }

        [DataMember(Name = "version")]
        public LicenseVersionCode Version { get; set; }

        /// <summary>
        /// StartDate and EndDate hold the values produced by ToUnixOffset, not DateTime values.
        /// EndDate stays nullable.
        /// </summary>
        [DataMember(Name = "startDate")]
        public long StartDate { get; set; }

        [DataMember(Name = "endDate")]
        public long? EndDate { get; set; }

        [DataMember(Name = "distribution")]
        public LicenseDistributionModel Distribution { get; set; }

        /// <summary>
        /// Convierte la licencia del servicio de licencias
        /// </summary>
        /// <param name="license">Licencia</param>
        public static LicenseModel Convert(LicenseInfo license)
        {
            // A null license gives null. Company?.Name avoids a failure when the license has no
            // company.
            return license == null ? null : new LicenseModel
            {
                Company = license.Company?.Name,
                Distribution = LicenseDistributionModel.Convert(license.Detail),
                EndDate = license.EndDate.ToUnixOffset(),
                Id = license.Id,
                ParentId = license.ParentId,
                Product = license.Product,
                StartDate = license.StartDate.ToUnixOffset(),
                TenantId = license.TenantId,
                Version = license.Version
            };
        }
    }

    /// <summary>
    /// Cantidades de una licencia o de su distribución a un cliente
    /// </summary>
    [DataContract]
    public class LicenseDistributionModel
    {
        [DataMember(Name = "parentId")]
        public int ParentId { get; set; }

        [DataMember(Name = "tenantId")]
        public int TenantId { get; set; }

        [DataMember(Name = "concurrency")]
        public int Concurrency { get; set; }

        [DataMember(Name = "named")]
        public int Named { get; set; }

        /// <summary>
        /// The initializer means a freshly built model has an empty feature list rather than null.
        /// Deserialization or assignment can still leave it null, which the instance Convert
        /// handles.
        /// </summary>
        [DataMember(Name = "features")]
        public List<LicenseFeatureModel> Features { get; set; } = new List<LicenseFeatureModel>();

        /// <summary>
        /// Convierte el detalle de una licencia
        /// </summary>
        /// <param name="detail">Detalle</param>
        public static LicenseDistributionModel Convert(LicenseDetailInfo detail)
        {
            // Only the two counts and the features are filled from the detail. A null
            // AdditionalFeatures is treated as an empty dictionary, so the list is never null.
            return detail == null ? null : new LicenseDistributionModel
            {
                Concurrency = detail.ConcurrencyNumber,
                Named = detail.NamedNumber,
                Features = (detail.AdditionalFeatures ?? new Dictionary<string, int>())
                    .Select(x => new LicenseFeatureModel { Code = x.Key.Parse(0), Name = x.Key, Value = x.Value })
                    .ToList()
            };
        }

        /// <summary>
        /// Convierte a la distribución que recibe el servicio de licencias
        /// </summary>
        public LicenseDistributionInfo Convert()
        {
            // A null Features list is treated as empty, so the dictionary below is then empty.
            var features = Features ?? new List<LicenseFeatureModel>();
            return new LicenseDistributionInfo
            {
                AdditionalFeatures = features.Where(x => x.Code != 0).GroupBy(x => x.Code.ToString()).ToDictionary(x => x.Key, x => x.Sum(f => f.Value)),
                ConcurrencyNumber = Concurrency,
                NamedNumber = Named,
                ParentId = ParentId,
                TenantId = TenantId
            };
        }
    }

    /// <summary>
    /// Característica de una licencia y su cantidad
    /// </summary>
    [DataContract]
    public class LicenseFeatureModel
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "value")]
        public int Value { get; set; }
    }
}
