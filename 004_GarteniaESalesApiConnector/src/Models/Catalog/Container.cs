/*
 * Models a container item with access dimensions in centimetres, a tonnage and a note. Unlike
 * Item, equality here ignores Type and instead requires an equal Note along with a matching Id or
 * ErpId. The hash uses only Note, which equal containers always share. The constructor and Clone
 * set Type to Container.
 */
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Catalog
{
    public class Container : Item, IEquatable<Container>, ICloneable<Container>
    {
        [JsonProperty(PropertyName = "container_access_width")]
        public float? AccessWidthInCm { get; set; }
        [JsonProperty(PropertyName = "container_access_length")]
        public float? AccessLengthInCm { get; set; }
        [JsonProperty(PropertyName = "container_access_height")]
        public float? AccessHeightInCm { get; set; }
        [JsonProperty(PropertyName = "container_tonnage")]
        public float? Tonnage { get; set; }
        [JsonProperty(PropertyName = "container_note")]
        public string Note { get; set; }

        public static bool operator ==(Container left, Container right)
        {
            if (left is not null && right is not null)
                return left.Equals(right);
            return left is null && right is null;
        }
        public static bool operator !=(Container left, Container right) => !(left == right);
        public override bool Equals(object obj) => Equals(obj as Container);
        /// <summary>
        /// This overload is separate from Item.Equals(Item), which is not virtual, so comparing two
        /// containers through Item references uses Item's rule of Type plus Id or ErpId.
        /// </summary>
        public virtual bool Equals(Container other)
        {
            // A Note that is null on both sides counts as equal, and so does an Id that is null on
            // both sides, so two containers with no note and no Id always compare equal.
            if(other is not null && Note == other.Note)
            {
                return Id == other.Id || ErpId == other.ErpId;
            }
            return false;
        }
        // Only Note is hashed: equal containers may differ in Id or in ErpId.
        public override int GetHashCode() => HashCode.Combine(Note);

        public Container() : base()
        {
            Type = ItemType.Container;
        }
        /// <summary>
        /// Type is fixed to Container rather than copied from the current value.
        /// </summary>
        public virtual Container Clone() => new Container
        {
            Type = ItemType.Container,
            Id = Id,
            ErpId = ErpId,
            AvalId= AvalId,
            Name = Name,
            Note = Note,
            AccessWidthInCm = AccessWidthInCm,
            AccessLengthInCm = AccessLengthInCm,
            AccessHeightInCm = AccessHeightInCm,
            Tonnage = Tonnage
        };
    }
}
