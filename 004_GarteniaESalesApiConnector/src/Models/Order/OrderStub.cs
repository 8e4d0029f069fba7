using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Gartenia.ESales.ApiConnector.Models.Order
{
    /// <summary>
    /// Represents the order without positions (order base) as stub (list).
    /// </summary>
    public class OrderStub : IEquatable<OrderStub>, ICloneable<OrderStub>
    {
        /// <summary>
        /// Gets or sets the unique identifier (primary key in the e-sales database).
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the user who placed this order.
        /// </summary>
        [JsonProperty("user_id")]
        public int? UserId { get; set; }

        /// <summary>
        /// Gets or sets the customer identifier (e-sales mapped from ERP).
        /// </summary>
        [JsonProperty("customer_id")]
        public int? CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the order identifier from the ERP system.
        /// </summary>
        [JsonProperty("erp_id")]
        public string ErpId { get; set; }

        /// <summary>
        /// Gets or sets the second order identifier from the ERP system.
        /// </summary>
        [JsonProperty("second_erp_id")]
        public string SecondErpId { get; set; }

        /// <summary>
        /// Reference takes no part in Equals or GetHashCode; Equals looks only at Id, ErpId and
        /// SecondErpId. Two stubs with different references but a shared identifier therefore
        /// compare equal, and a set keyed on stubs keeps only one of them. Clone does copy
        /// Reference, so a cloned stub carries the same value as its source. Unlike CreatedAt and
        /// UpdatedAt, this property has no converter attached, so the string is read and written
        /// under its JSON name without any conversion.
        /// </summary>
        [JsonProperty("reference")]
        public string Reference { get; set; }

        /// <summary>
        /// Gets the type of the service.
        /// </summary>
        [JsonProperty("service_type")]
        [JsonConverter(typeof(LowerCaseStringEnumConverter))]
        public OrderServiceType ServiceType { get; set; }

        /// <summary>
        /// Gets or sets the customer note.
        /// </summary>
        [JsonProperty("customer_note")]
        public string CustomerNote { get; set; }

        /// <summary>
        /// Gets or sets the status of the order.
        /// </summary>
        [JsonProperty("status")]
        public StatusCode? Status { get; set; }

        /// <summary>
        /// Gets or sets the creation UTC datetime of this order (when created on client).
        /// </summary>
        [JsonProperty("created_at")]
        [JsonConverter(typeof(StringDateTimeConverter))]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Gets or sets the update (last changed) UTC datetime of this order.
        /// </summary>
        [JsonProperty("updated_at")]
        [JsonConverter(typeof(StringDateTimeConverter))]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Returns bool if OrderStub is equal to other OrderStub.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(OrderStub left, OrderStub right) => ((left is not null) && (right is not null) && left.Equals(right)) || ((left is null) && (right is null));

        /// <summary>
        /// Determines whether the specified Object is not equal to the current Object.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        ///  <c>true</c> if the specified Object is not equal to the current Object; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(OrderStub left, OrderStub right) => !(left == right);

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as OrderStub);

        /// <summary>
        /// Determines whether the specified <see cref="OrderStub" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="OrderStub" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="OrderStub" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(OrderStub other)
            => other != null
            && (Id == other.Id
            || ErpId == other.ErpId
            || SecondErpId == other.SecondErpId);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
            => 0; // Equal instances may share any one of the three ids, so no id can be hashed.

        /// <summary>
        /// Creates a copy of this order stub.
        /// </summary>
        /// <returns>
        /// Returns a cloned copy of the order stub.
        /// </returns>
        public OrderStub Clone()
            => new OrderStub
            {
                Id = Id,
                ErpId = ErpId,
                SecondErpId = SecondErpId,
                UserId = UserId,
                CustomerId = CustomerId,
                ServiceType = ServiceType,
                CustomerNote = CustomerNote,
                Reference = Reference,
                Status = Status,
                CreatedAt = CreatedAt,
                UpdatedAt = UpdatedAt
            };
    }
}
