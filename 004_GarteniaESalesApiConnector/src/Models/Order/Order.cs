using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.ESales.ApiConnector.Protocols.Json.Order;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gartenia.ESales.ApiConnector.Models.Order
{
    /// <summary>
    /// Represents an e-sales order
    /// </summary>
    public class Order : IEquatable<Order>, ICloneable<Order>
    {
        /// <summary>
        /// Gets or sets the unique identifier (primary key in the e-sales database).
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; set; }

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
        /// Gets or sets the type of the service.
        /// </summary>
        [JsonProperty("service_type")]
        [JsonConverter(typeof(LowerCaseStringEnumConverter))]
        public OrderServiceType? ServiceType { get; set; }

        /// <summary>
        /// Gets or sets the source of this order.
        /// </summary>
        [JsonProperty("source")]
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the customer note.
        /// </summary>
        [JsonProperty("customer_note")]
        public string CustomerNote { get; set; }

        /// <summary>
        /// Gets or sets commissioning data by customer to be printed on the order receipt.
        /// This information has no meaning or consequences for processing.
        /// </summary>
        [JsonProperty("commissioned_by")]
        public string CommissionedBy { get; set; }

        /// <summary>
        /// Reference takes no part in Equals or GetHashCode, so two orders that differ only in
        /// their reference still compare equal.
        /// </summary>
        [JsonProperty("reference")]
        public string Reference { get; set; }

        /// <summary>
        /// Gets or sets the creation UTC datetime of this order (when created on client).
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Gets or sets the update (last changed) UTC datetime of this order.
        /// </summary>
        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Gets or sets the delivery address mapped for the ERP system.
        /// </summary>
        [JsonProperty("delivery_address")]
        public DeliveryAddress DeliveryAddress { get; set; }

        /// <summary>
        /// Gets or sets the type of the order.
        /// </summary>
        [JsonProperty("order_type")]
        public OrderType OrderType { get; set; }

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        [JsonProperty("container")]
        public Container Container { get; set; }

        /// <summary>
        /// Gets or sets the product including the invoice amount and units.
        /// </summary>
        [JsonProperty("product")]
        [JsonConverter(typeof(DifferentReadWriteBehaviorConverter), typeof(ProductReadConverter), new object[] { }, typeof(SelectedPropertyWriteConverter), new string[] { "id", "unit_id", "amount", "confirmed_amount" })]
        public Product Product { get; set; }

        /// <summary>
        /// Gets or sets the delivery date time including desired and ensured (time frame) dates.
        /// </summary>
        [JsonProperty("delivery_datetime")]
        public DeliveryDateTime DeliveryDateTime { get; set; }

        /// <summary>
        /// Gets or sets the status history.
        /// </summary>
        [JsonProperty("status_history")]
        public List<HistoryStatus> StatusHistory { get; set; }

        /// <summary>
        /// Unsets the desired delivery date (from and to).
        /// </summary>
        public void UnsetDesiredDeliveryDateTime()
        {
            // Without a delivery date time there is nothing to unset; the method then does nothing
            // rather than creating an empty DeliveryDateTime.
            if (DeliveryDateTime != null)
            {
                // Only the desired window is cleared; the ensured from and to values stay as they
                // were. DeliveryDateTime equality compares all four values, so after this call the
                // order no longer equals an untouched copy unless both desired values were already
                // null.
                DeliveryDateTime.DesiredDateTimeFrom = null;
                DeliveryDateTime.DesiredDateTimeTo = null;
            }
        }

        /// <summary>
        /// Returns the creation UTC datetime of this order (when created on client).
        /// </summary>
        /// <returns>The created at timestamp in local time, or <c>null</c> if not set.</returns>
        public DateTime? GetCreatedAtInLocalTime()
            => CreatedAt == null
            ? null
            : DateTime.SpecifyKind((DateTime)CreatedAt, DateTimeKind.Utc).ToLocalTime();

        /// <summary>
        /// Gets the latest status from the status history.
        /// </summary>
        /// <returns>Returns the last <see cref="HistoryStatus"/>, or <c>null</c> if no status is available.</returns>
        public HistoryStatus GetLatestHistoryStatus()
            => StatusHistory?.MaxBy(s => s.StatusDateTime);

        /// <summary>
        /// Gets the oldest status from the status history.
        /// </summary>
        /// <returns>Returns the first <see cref="HistoryStatus"/>, or <c>null</c> if no status is available.</returns>
        public HistoryStatus GetOldestHistoryStatus()
            => StatusHistory?.MinBy(s => s.StatusDateTime);

        /// <summary>
        /// Returns bool if basic data of order has changed.
        /// </summary>
        /// <param name="other">The other order to check against.</param>
        /// <returns>Returns <c>true</c> if id, erp id and second erp id are all different; otherwise returns <c>false</c>.</returns>
        public bool BaseDataHasChanged(Order other)
            => !BaseDataIsEqual(other);

        /// <summary>
        /// Returns bool if order positions (data) has changed.
        /// </summary>
        /// <param name="other">The other order to check against.</param>
        /// <returns>Returns <c>true</c> if delivery address, order type, container, product or delivery date time is different; <c>false</c> otherwise.</returns>
        public bool OrderPositionsHaveChanged(Order other)
            => !OrderPositionsAreEqual(other);

        /// <summary>
        /// Returns bool if Order is equal to other Order.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(Order left, Order right) => ((left is not null) && (right is not null) && left.Equals(right)) || ((left is null) && (right is null));

        /// <summary>
        /// Determines whether the specified Object is not equal to the current Object.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        ///  <c>true</c> if the specified Object is not equal to the current Object; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(Order left, Order right) => !(left == right);

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as Order);

        /// <summary>
        /// Determines whether the specified <see cref="Order" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="Order" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Order" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Order other)
            => other != null
            && BaseDataIsEqual(other)
            && OrderPositionsAreEqual(other);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
            => HashCode.Combine(DeliveryAddress,
                                OrderType,
                                Container,
                                Product,
                                DeliveryDateTime);

        /// <summary>
        /// Creates a copy of the order.
        /// </summary>
        /// <returns>
        /// Returns a cloned copy of the order.
        /// </returns>
        public Order Clone()
        {
            // Nested objects are copied through their own Clone, so changing the copy's address,
            // type, container, product or delivery window leaves this order untouched. A null
            // member stays null through the conditional call.
            var order = new Order
            {
                Id = Id,
                ErpId = ErpId,
                SecondErpId = SecondErpId,
                UserId = UserId,
                CustomerId = CustomerId,
                ServiceType = ServiceType,
                Source = Source,
                CustomerNote = CustomerNote,
                CommissionedBy = CommissionedBy,
                Reference = Reference,
                CreatedAt = CreatedAt,
                UpdatedAt = UpdatedAt,
                DeliveryAddress = DeliveryAddress?.Clone(),
                OrderType = OrderType?.Clone(),
                Container = Container?.Clone(),
                Product = Product?.Clone(),
                DeliveryDateTime = DeliveryDateTime?.Clone(),
                StatusHistory = new List<HistoryStatus>()
            };

            // A null StatusHistory becomes an empty list in the copy, so the copy's StatusHistory
            // is never null. Entries keep their order, and each goes through HistoryStatus.Clone.
            foreach (var historyStatus in StatusHistory ?? new List<HistoryStatus>())
                order.StatusHistory.Add(historyStatus.Clone());

            return order;
        }

        /// <summary>
        /// Determines whether the basic order data is equal to the order data of the specified order.
        /// </summary>
        /// <param name="other">The other <see cref="Order" />.</param>
        /// <returns>
        ///   <c>true</c> if the order id, erp id or second erp id is the same; otherwise, <c>false</c>.
        /// </returns>
        protected bool BaseDataIsEqual(Order other)
            => Id == other.Id
            || ErpId == other.ErpId
            || SecondErpId == other.SecondErpId;

        /// <summary>
        /// Determines whether the order positions (data) is equal to the order data of the specified order.
        /// </summary>
        /// <param name="other">The other <see cref="Order" />.</param>
        /// <returns>
        ///   <c>true</c> if all order positions (delivery address, order type, container, product, delivery datetime) are equal; otherwise, <c>false</c>.
        /// </returns>
        protected bool OrderPositionsAreEqual(Order other)
            => DeliveryAddressIsEqualTo(other.DeliveryAddress)
            && OrderTypeIsEqualTo(other.OrderType)
            && ContainerIsEqualTo(other.Container)
            && ProductIsEqualTo(other.Product)
            && DeliveryDateTimeIsEqualTo(other.DeliveryDateTime);

        /// <summary>
        /// Each of these helpers treats two null members as equal. When this order's member is
        /// null, the other side's Equals decides with null as its argument. When the member is set,
        /// its own Equals decides. Neither path dereferences a null member.
        /// </summary>
        private bool DeliveryAddressIsEqualTo(DeliveryAddress other)
        {
            // Both null: the conditional call yields null and the coalescing turns it into true.
            // Other set: the result is other.Equals(null).
            if (DeliveryAddress == null)
                return other?.Equals(DeliveryAddress) ?? true;

            // The argument may be null here, so the member type's Equals has to accept null.
            return DeliveryAddress.Equals(other);
        }

        /// <summary>
        /// Same null handling as for the delivery address. When exactly one side is null, the
        /// result rests on OrderType.Equals.
        /// </summary>
        private bool OrderTypeIsEqualTo(OrderType other)
        {
            if (OrderType == null)
                return other?.Equals(OrderType) ?? true;

            return OrderType.Equals(other);
        }

        /// <summary>
        /// Same null handling; a one-sided null is decided by Container.Equals.
        /// </summary>
        private bool ContainerIsEqualTo(Container other)
        {
            if (Container == null)
                return other?.Equals(Container) ?? true;

            return Container.Equals(other);
        }

        /// <summary>
        /// Same null handling; a one-sided null is decided by Product.Equals.
        /// </summary>
        private bool ProductIsEqualTo(Product other)
        {
            if (Product == null)
                return other?.Equals(Product) ?? true;

            return Product.Equals(other);
        }

        /// <summary>
        /// With DeliveryDateTime.Equals, a null on exactly one side never counts as equal. Null
        /// against a set window gives window.Equals(null), which is false because that Equals
        /// requires a non-null argument. Null against null gives true.
        /// </summary>
        private bool DeliveryDateTimeIsEqualTo(DeliveryDateTime other)
        {
            if (DeliveryDateTime == null)
                return other?.Equals(DeliveryDateTime) ?? true;

            // All four UTC values must match, and a null value only matches another null.
            return DeliveryDateTime.Equals(other);
        }
    }
}
