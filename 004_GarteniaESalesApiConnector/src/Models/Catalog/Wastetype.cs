/*
 * Models a waste-type product carrying an AVV string under the wastetype_avv key. Equality and
 * hashing defer to Product, so AVV is not compared. The constructor and Clone set Type to
 * Wastetype.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Catalog
{
    public class Wastetype : Product, IEquatable<Wastetype>
    {
        [JsonProperty(PropertyName = "wastetype_avv")]
        public string AVV { get; set; }

        public override bool Equals(object obj) => Equals(obj as Wastetype);
        public static bool operator ==(Wastetype left, Wastetype right)
        {
            if (left is not null && right is not null)
                return left.Equals(right);
            return left is null && right is null;
        }
        public static bool operator !=(Wastetype left, Wastetype right) => !(left == right);
        /// <summary>
        /// base.Equals binds to Product.Equals(Product): amounts and unit string, then Id or ErpId.
        /// </summary>
        public bool Equals(Wastetype other) => other is not null && base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        public Wastetype() : base()
        {
            Type = ItemType.Wastetype;
        }
        /// <summary>
        /// Overrides Product.Clone with a Wastetype return type and copies AVV along with the
        /// product fields.
        /// </summary>
        public override Wastetype Clone() => new Wastetype
        { 
            Type = ItemType.Wastetype,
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
            AVV = AVV 
        };
    }
}
