/*
 * Carries one database entry across serialization: a numeric id, a provider code, a release date
 * and a version string, each given a camel-case wire name by its data member.
 */
using Renlaza.Common.Data;
using System;
using System.Runtime.Serialization;

namespace Renlaza.Configuration.Entities
{
    [DataContract]
    public class DatabaseResponseDto
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "provider")]
        public DatabaseProviderCode Provider { get; set; }

        [DataMember(Name = "releaseDate")]
        public DateTime ReleaseDate { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
