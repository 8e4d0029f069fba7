/*
 * Models a unit of measure with an Id, an AvalId, a description and a short label. Two units are
 * equal only when both Id and Short match, and the hash combines exactly those two fields. AvalId
 * and Description play no part in comparison.
 */
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Catalog
{
    public class Unit : IEquatable<Unit>
    {
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }
        [JsonProperty(PropertyName = "aval_id")]
        public string AvalId { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "short")]
        public string Short { get; set; }

        public static bool operator ==(Unit left, Unit right)
        {
            if (left is not null && right is not null)
                return left.Equals(right);
            return left is null && right is null;
        }
        public static bool operator !=(Unit left, Unit right) => !(left == right);
        public override bool Equals(object obj) => Equals(obj as Unit);
        /// <summary>
        /// Both fields must match: Id null on both sides with Short "kg" on both sides is equal,
        /// while Id 1 against Id 2 is not, even when Short matches.
        /// </summary>
        public bool Equals(Unit other) => other is not null && Id == other.Id && Short == other.Short;
        public override int GetHashCode() => HashCode.Combine(Id, Short);
    }
}
