using System;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.ESales.ApiConnector.Protocols.Json.Order;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Models.Order;

/// <summary>
/// A sales item, e.g. "Entsorgung" or "Lieferung", which can be
/// contained in an order.
/// </summary>
public partial class SalesItem
{
    [JsonProperty("id")]
    public int? Id { get; set; }

    [JsonProperty("order_id")]
    public string? OrderId { get; set; }

    /// <summary>
    /// Type is written as its lower-case name, e.g. Disposal becomes "disposal".
    /// </summary>
    [JsonProperty("type")]
    [JsonConverter(typeof(LowerCaseStringEnumConverter))]
    public SalesItemType Type { get; set; }

    [JsonProperty("name")]
    public String? Name { get; set; }

    [JsonProperty("delivery_address")]
    public DeliveryAddress? DeliveryAddress { get; set; }

    [JsonProperty("order_type")]
    public OrderType? OrderType { get; set; }

    [JsonProperty("container")]
    public Container? Container { get; set; }

    /// <summary>
    /// Reading uses ProductReadConverter; writing sends only id, unit_id, amount and
    /// confirmed_amount, so other product fields set on the client are never serialized back to the
    /// service.
    /// </summary>
    [JsonProperty("product")]
    [JsonConverter(typeof(DifferentReadWriteBehaviorConverter),
            typeof(ProductReadConverter), new object[] { },
            typeof(SelectedPropertyWriteConverter),
                new string[] { "id", "unit_id", "amount", "confirmed_amount" })]
    public Product? Product { get; set; }

    [JsonProperty("delivery_datetime")]
    public DeliveryDateTime? DeliveryDateTime { get; set; }
}

/// <summary>
/// Describes the type of SalesItem.
/// </summary>
public enum SalesItemType
{
    [StringValue("disposal")] Disposal,
    [StringValue("delivery")] Delivery,
}

/// <summary>
/// This partial class part of SalesItem contains the machinery for copying
/// objects, and for testing whether one sales item is a modified copy of
/// another one.
/// </summary>
public partial class SalesItem : IEquatable<SalesItem>, ICloneable<SalesItem> 
{
    /// <summary>
    /// Checks whether the DeliveryAddress, the OrderType, the Container,
    /// the Product and the DeliveryDateTime differ in any way. They should
    /// be the same if the two sales items should be considered copies of
    /// one another.
    /// 
    /// This method is intended to test whether the item needs to be updated
    /// on the server.
    /// </summary>
    public bool PositionsHaveChanged(SalesItem other)
        => !this.PositionsAreEqual(other);


    #region operators
    
    public static bool operator == (SalesItem left, SalesItem right)
    {
        // Both operands must be non-null before calling Equals; two nulls are equal, and exactly
        // one null is unequal.
        if (left is not null && right is not null)
            return left.Equals(right);

        return left is null && right is null;
    }

    public static bool operator != (SalesItem left, SalesItem right)
        => !(left == right);

    #endregion

    #region equals and hashCode

    /// <summary>
    /// Any object that is not a SalesItem becomes null here, and Equals(null) returns false.
    /// </summary>
    public override bool Equals(object? obj)
         => this.Equals(obj as SalesItem);


    public bool Equals(SalesItem? other)
    {
        if (other is not null)
        {
            // Identity fields are checked first, so two items with identical positions but
            // different Id, OrderId or Type are never equal; Name is never compared.
            if (this.Id == other.Id && this.OrderId == other.OrderId &&
                this.Type == other.Type)
                return this.PositionsAreEqual(other);
        }

        return false;
    }


    public override int GetHashCode()
    {
        // Name is left out of the hash as well, keeping GetHashCode consistent with Equals: items
        // equal by Equals always produce the same hash.
        int positionsHash = HashCode.Combine(DeliveryAddress, OrderType,
            Container, Product, DeliveryDateTime);

        return HashCode.Combine(Id, OrderId, Type, positionsHash);
    }


    /// <summary>
    /// Checks whether the DeliveryAddress, the OrderType, the Container,
    /// the Product and the DeliveryDateTime are all the same. They should
    /// be the same if the two sales items should be considered copies of
    /// one another.
    /// 
    /// This method is inteded for internal comparisons in Equals. If you
    /// want only to test wheter the item needs to be updated on the server,
    /// then use PositionsHaveChanged instead.
    /// </summary>
    protected bool PositionsAreEqual(SalesItem other)
        => this.DeliveryAddress == other.DeliveryAddress &&
            this.OrderType == other.OrderType &&
            this.Container == other.Container &&
            this.Product == other.Product &&
            this.DeliveryDateTime == other.DeliveryDateTime;
    #endregion

    #region clone
    
    /// <summary>
    /// Provides a shallow copy of this sales item. Whether OrderTypes,
    /// Containers, Products are copied instead of referenced, depends on
    /// their implementation of ICloneable.
    /// </summary>
    public SalesItem Clone() => new SalesItem {
            Id = this.Id,
            OrderId = this.OrderId,
            Name = this.Name,
            Type = this.Type,
            DeliveryAddress = this.DeliveryAddress?.Clone(),
            OrderType = this.OrderType?.Clone(),
            Container = this.Container?.Clone(),
            Product = this.Product?.Clone(),
            DeliveryDateTime = this.DeliveryDateTime?.Clone(),
        };
    #endregion
}
