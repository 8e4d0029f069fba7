using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Catalog
{
    /// <summary>
    /// Abstract Item for goods that carry a unit and requested and confirmed amounts. Its own
    /// equality requires equal Amount, ConfirmedAmount and UnitString, and then a matching Id or
    /// ErpId. Type is not part of that check. The hash uses the same three value fields, which
    /// equal products always share. Each concrete subclass must supply Clone, returning its own
    /// type.
    /// </summary>
    public abstract class Product : Item, IEquatable<Product>, ICloneable<Product>
    {
        [JsonProperty(PropertyName = "unit")]
        public string UnitString { get; set; }
        [JsonProperty(PropertyName = "unit_id")]
        public int? UnitId { get; set; }
        [JsonProperty(PropertyName = "unit_aval_id")]
        public string UnitAvalId { get; set; }
        [JsonProperty(PropertyName = "amount")]
        public float? Amount { get; set; }
        [JsonProperty(PropertyName = "confirmed_amount")]
        public float? ConfirmedAmount { get; set; }

        public static bool operator ==(Product left, Product right)
        {
            if (left is not null && right is not null)
                return left.Equals(right);
            return left is null && right is null;
        }
        public static bool operator !=(Product left, Product right) => !(left == right);
        public override bool Equals(object obj) => Equals(obj as Product);
        public bool Equals(Product other)
        {
            // The float comparisons are exact: an Amount of 2.5 equals 2.5, a null equals only a
            // null, and 2.5 never equals null.
            if(other is not null
                && Amount == other.Amount
                && ConfirmedAmount == other.ConfirmedAmount
                && UnitString == other.UnitString)
            {
                return Id == other.Id || ErpId == other.ErpId;
            }
            return false;
        }
        // Id and ErpId are left out: equal products may differ in one of them.
        public override int GetHashCode() => HashCode.Combine(Amount, ConfirmedAmount, UnitString);

        /// <summary>
        /// Protected because only subclasses construct products; they also set Type there.
        /// </summary>
        protected Product() : base() { }
        /// <summary>
        /// Subclasses override this with covariant return types, as Bulkgood and Wastetype do.
        /// </summary>
        public abstract Product Clone();
    }
}
