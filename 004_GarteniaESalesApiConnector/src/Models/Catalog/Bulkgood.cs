/*
 * Models a bulk-goods product with an optional category, written through a lower-case enum
 * converter. Equality and hashing defer to Product: equal amounts and unit string plus a matching
 * Id or ErpId, with Category not taken into account. The constructor and Clone both fix Type to
 * Bulkgood.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Catalog
{
    public class Bulkgood : Product, IEquatable<Bulkgood>
    {
        [JsonProperty(PropertyName = "bulkgood_category")]
        [JsonConverter(typeof(LowerCaseStringEnumConverter))]
        public BulkgoodCategory? Category { get; set; }
        
        public static bool operator ==(Bulkgood left, Bulkgood right)
        {
            if (left is not null && right is not null)
                return left.Equals(right);
            return left is null && right is null;
        }
        public static bool operator !=(Bulkgood left, Bulkgood right) => !(left == right);
        public override bool Equals(object obj) => Equals(obj as Bulkgood);
        /// <summary>
        /// base.Equals binds to Product.Equals(Product), so the category never affects the result.
        /// </summary>
        public bool Equals(Bulkgood other) => other is not null && base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        public Bulkgood() : base()
        {
            Type = ItemType.Bulkgood;
        }
        /// <summary>
        /// Overrides the abstract Product.Clone with a covariant Bulkgood return type; Type is set
        /// to Bulkgood whatever the current value is.
        /// </summary>
        public override Bulkgood Clone() => new Bulkgood
        {
            Type = ItemType.Bulkgood,
            Id = Id,
            ErpId = ErpId,
            AvalId = AvalId,
            Name = Name,
            Description = Description,
            UnitId = UnitId,
            UnitAvalId = UnitAvalId,
            UnitString = UnitString,
            Amount = Amount,
            ConfirmedAmount = ConfirmedAmount,
            Category = Category
        };
    }
}
