/*
 * Container resource whose identity is the triple of ContainerId, AddressId and ErpId, which the
 * equality operators, the typed Equals and GetHashCode all use. The constructor and Clone both fix
 * Type to Container.
 */
using System;

using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Models.Resource
{
    public class Container : Resource, IEquatable<Container>, ICloneable<Container>
    {
        [JsonProperty("external_container_number")]
        public string? ExternalContainerNumber { get; set; }

        [JsonProperty("address_id")]
        public int? AddressId { get; set; }

        [JsonProperty("container_id")]
        public int? ContainerId { get; set; }

        public static bool operator ==(Container? left, Container? right)
        {
            return ((left is not null && right is not null) && left.Equals(right)) || (left is null && right is null);
        }

        public static bool operator !=(Container? left, Container? right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            // A null or non-Container argument becomes null here, and the typed Equals then
            // returns false.
            return Equals(obj as Container);
        }

        public Container()
            : base()
        {
            Type = ResourceType.Container;
        }

        public override int GetHashCode()
        {
            // Hashes exactly the three fields that Equals compares, so equal containers always
            // yield equal hashes.
            HashCode hashCode = new HashCode();
            hashCode.Add(AddressId);
            hashCode.Add(ContainerId);
            hashCode.Add(ErpId);
            return hashCode.ToHashCode();
        }

        public virtual bool Equals(Container? other)
        {
            // Id and ExternalContainerNumber are not compared, so two containers with different
            // Ids but the same ContainerId, AddressId and ErpId are equal.
            return (other is not null
                && ContainerId == other.ContainerId
                && AddressId == other.AddressId
                && ErpId == other.ErpId);
        }

        public virtual Container Clone()
        {
            // Only Id, ErpId and the three container fields are copied, and Type is set directly;
            // any other inherited Resource property keeps its default.
            return new Container
            {
                Id = this.Id,
                ErpId = this.ErpId,
                Type = ResourceType.Container,
                ExternalContainerNumber = this.ExternalContainerNumber,
                AddressId = this.AddressId,
                ContainerId = this.ContainerId
            };
        }        
    }
}
