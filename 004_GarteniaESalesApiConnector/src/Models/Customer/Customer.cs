using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Customer
{
    /// <summary>
    /// Represents a customer.
    /// </summary>
    public class Customer : IEquatable<Customer>, ICloneable<Customer>
    {
        /// <summary>
        /// Gets or sets the unique identifier (primary key in the e-sales database).
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        [JsonProperty("group")]
        [JsonConverter(typeof(LowerCaseStringEnumConverter))]
        public CustomerGroup Group { get; set; }

        /// <summary>
        /// Gets or sets the customer identifier from the ERP system.
        /// </summary>
        [JsonProperty("customer_id")]
        public string CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the ERP identifier (used with customer; not identical with id and customer id).
        /// </summary>
        [JsonProperty("erp_id")]
        public string ErpId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the customer is active.
        /// </summary>
        [JsonProperty("active")]
        [JsonConverter(typeof(IntBoolConverter))]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the customer data is read-only.
        /// </summary>
        [JsonProperty("read_only")]
        [JsonConverter(typeof(IntBoolConverter))]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        [JsonProperty("address")]
        public Models.Address.Address Address { get; set; }

        /// <summary>
        /// Returns bool if Customer is equal to other Customer.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(Customer left, Customer right) => ((left is not null) && (right is not null) && left.Equals(right)) || ((left is null) && (right is null));

        /// <summary>
        /// Determines whether the specified Object is not equal to the current Object.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        ///  <c>true</c> if the specified Object is not equal to the current Object; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(Customer left, Customer right) => !(left == right);

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as Customer);

        /// <summary>
        /// Determines whether the specified <see cref="Customer" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="Customer" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Customer" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Customer other)
            => other != null
            && Group == other.Group
            && (Id == other.Id
            || ErpId == other.ErpId);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
            => HashCode.Combine(Group);

        /// <summary>
        /// Creates a copy of the customer.
        /// </summary>
        /// <returns>
        /// Returns a cloned copy of the customer.
        /// </returns>
        public Customer Clone()
            => new Customer
            {
                Id = Id,
                ErpId = ErpId,
                CustomerId = CustomerId,
                Group = Group,
                Address = Address?.Clone(),
                IsActive = IsActive,
                IsReadOnly = IsReadOnly
            };
    }
}
