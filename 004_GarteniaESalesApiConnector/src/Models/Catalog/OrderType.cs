/*
 * Models an order type that carries a name, identifiers and an optional code, written through a
 * lower-case enum converter. Two order types are equal when their Code matches and either their Id
 * or their ErpId matches. Clone copies all five properties into a new instance.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Catalog
{
    public class OrderType : IEquatable<OrderType>, ICloneable<OrderType>
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }
        [JsonProperty(PropertyName = "aval_id")]
        public string AvalId { get; set; }
        [JsonProperty(PropertyName = "erp_id")]
        public string ErpId { get; set; }
        [JsonProperty(PropertyName = "code")]
        [JsonConverter(typeof(LowerCaseStringEnumConverter))]
        public OrderTypeCode? Code { get; set; }

        public static bool operator ==(OrderType left, OrderType right)
        {
            if (left is not null && right is not null)
                return left.Equals(right);
            return left is null && right is null;
        }
        public static bool operator !=(OrderType left, OrderType right) => !(left == right);
        public override bool Equals(object obj) => Equals(obj as OrderType);
        public virtual bool Equals(OrderType other)
        {
            // Code is nullable, so two order types that both lack a code pass this check, and the
            // decision then falls to Id or ErpId.
            if (other is not null && Code == other.Code)
            {
                return Id == other.Id || ErpId == other.ErpId;
            }
            return false;
        }
        // Only Code is hashed: equal order types may differ in Id or ErpId, and Name and AvalId are
        // not compared.
        public override int GetHashCode() => HashCode.Combine(Code);
        /// <summary>
        /// Every property is a string, a nullable int or a nullable enum, so this copy shares no
        /// changeable state with the original.
        /// </summary>
        public virtual OrderType Clone() => new OrderType
        {
            Id = Id,
            ErpId = ErpId,
            AvalId = AvalId,
            Code = Code,
            Name = Name
        };
    }
}
