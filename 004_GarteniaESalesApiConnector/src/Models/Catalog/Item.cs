/*
 * Abstract base for catalog entries, with JSON-mapped identity fields: Id, ErpId and AvalId.
 * Source is given "erp" by the constructor and has a private setter. Two items are equal when
 * their Type matches and either their Id or their ErpId matches, and the hash uses only Type so
 * that equal items share one. Subclasses set Type in their constructors and add overloads of
 * Equals for their own type.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Catalog
{
    public abstract class Item : IEquatable<Item>
    {
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }
        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(LowerCaseStringEnumConverter))]
        public ItemType? Type { get; set; }
        [JsonProperty(PropertyName = "source")]
        public string Source { get; private set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "erp_id")]
        public string ErpId { get; set; }
        [JsonProperty(PropertyName = "aval_id")]
        public string AvalId { get; set; }
        
        public static bool operator ==(Item left, Item right)
        {
            if (left is not null && right is not null)
                return left.Equals(right);
            return left is null && right is null;
        }
        public static bool operator !=(Item left, Item right) => !(left == right);
        public override bool Equals(object obj) => Equals(obj as Item);
        /// <summary>
        /// Not virtual, so this rule applies whenever both operands are typed as Item, even if
        /// subclasses define their own comparison.
        /// </summary>
        public bool Equals(Item other)
        {
            // Type Container on both with Id 5 and 7 but ErpId "X" on both gives true; two null
            // Ids also count as a match because nullable comparison is lifted.
            return other is not null
                && Type == other.Type 
                && (Id == other.Id || ErpId == other.ErpId);
        }
        // Only Type is hashed: equal items may differ in Id or in ErpId.
        public override int GetHashCode() => HashCode.Combine(Type);

        /// <summary>
        /// Every new item starts with Source "erp", and no other code in this class assigns it.
        /// </summary>
        public Item()
        {
            Source = "erp";
        }
    }
}
