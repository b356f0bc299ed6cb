/*
 * Data contracts for licenses, the companies that hold them, the quantities they grant and their
 * distribution to tenants. All of them are serialized under one shared contract namespace. Each
 * member's wire name is fixed by its DataMember attribute, so a property can be renamed without
 * changing the serialized form. LicenseDetailInfo.Consolidate is the only logic here: it adds the
 * quantities of several details into a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Licencia registrada en el servicio de licencias.
    /// </summary>
    [DataContract(Namespace = LicenseNamespace.Value)]
    public class LicenseInfo
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Nullable here, unlike the non-nullable ParentId of LicenseDistributionInfo, so a
        /// serialized license can carry no parent or no tenant.
        /// </summary>
        [DataMember(Name = "parentId")]
        public int? ParentId { get; set; }

        [DataMember(Name = "tenantId")]
        public int? TenantId { get; set; }

        [DataMember(Name = "company")]
        public CompanyInfo Company { get; set; }

        [DataMember(Name = "product")]
        public ApplicationCode Product { get; set; }

        [DataMember(Name = "version")]
        public LicenseVersionCode Version { get; set; }

        [DataMember(Name = "startDate")]
        public DateTime StartDate { get; set; }

        [DataMember(Name = "endDate")]
        public DateTime? EndDate { get; set; }

        [DataMember(Name = "detail")]
        public LicenseDetailInfo Detail { get; set; }
    }

    /// <summary>
    /// Empresa a la que se otorga una licencia.
    /// </summary>
    [DataContract(Namespace = LicenseNamespace.Value)]
    public class CompanyInfo
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Cantidades que otorga una licencia.
    /// </summary>
    [DataContract(Namespace = LicenseNamespace.Value)]
    public class LicenseDetailInfo
    {
        [DataMember(Name = "concurrencyNumber")]
        public int ConcurrencyNumber { get; set; }

        [DataMember(Name = "namedNumber")]
        public int NamedNumber { get; set; }

        [DataMember(Name = "additionalFeatures")]
        public Dictionary<string, int> AdditionalFeatures { get; set; }

        /// <summary>
        /// Suma las cantidades de varias licencias.
        /// </summary>
        /// <param name="details">Detalles a consolidar</param>
        public static LicenseDetailInfo Consolidate(List<LicenseDetailInfo> details)
        {
            // The result starts with an empty dictionary, so callers get a non-null
            // AdditionalFeatures even when the input is null or empty.
            var result = new LicenseDetailInfo { AdditionalFeatures = new Dictionary<string, int>() };
            // A null list is treated as empty, and null entries are skipped; a null
            // AdditionalFeatures on an entry adds nothing.
            foreach (var detail in (details ?? new List<LicenseDetailInfo>()).Where(x => x != null))
            {
                result.ConcurrencyNumber += detail.ConcurrencyNumber;
                result.NamedNumber += detail.NamedNumber;
                foreach (var feature in detail.AdditionalFeatures ?? new Dictionary<string, int>())
                {
                    // When the key is missing, TryGetValue leaves value at 0, so the first
                    // occurrence just stores its amount. For example, {"A":2} then {"A":3,"B":1}
                    // gives {"A":5,"B":1}. Keys use the default comparer, so "a" and "A" are
                    // summed separately.
                    result.AdditionalFeatures.TryGetValue(feature.Key, out var value);
                    result.AdditionalFeatures[feature.Key] = value + feature.Value;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Distribución de una licencia hacia un cliente (sublicencia).
    /// </summary>
    [DataContract(Namespace = LicenseNamespace.Value)]
    public class LicenseDistributionInfo
    {
        [DataMember(Name = "parentId")]
        public int ParentId { get; set; }

        [DataMember(Name = "tenantId")]
        public int TenantId { get; set; }

        [DataMember(Name = "concurrencyNumber")]
        public int ConcurrencyNumber { get; set; }

        [DataMember(Name = "namedNumber")]
        public int NamedNumber { get; set; }

        [DataMember(Name = "additionalFeatures")]
        public Dictionary<string, int> AdditionalFeatures { get; set; }
    }

    /// <summary>
    /// Espacio de nombres de los contratos del servicio de licencias.
    /// </summary>
    public static class LicenseNamespace
    {
        /// <summary>
        /// Every contract above takes this constant as its namespace, so changing it changes the
        /// serialized contract of all of them.
        /// </summary>
        public const string Value = "http://schemas.renlaza.com/license";
    }
}
