using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.ESales.ApiConnector.Protocols.Json.Order;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Gartenia.ESales.ApiConnector.Models.Order
{
    /// <summary>
    /// Represents the delivery date time
    /// </summary>
    public class DeliveryDateTime : IEquatable<DeliveryDateTime>, ICloneable<DeliveryDateTime>
    {
        
        /// <summary>
        /// Gets or sets the time frame starting to desire from (UTC).
        /// </summary>
        [JsonProperty("desired_datetime_from")]
        [JsonConverter(typeof(StringDateTimeConverter))]
        public DateTime? DesiredDateTimeFrom { get; set; }

        /// <summary>
        /// Gets or sets the time frame ending to desire to (UTC).
        /// </summary>
        [JsonProperty("desired_datetime_to")]
        [JsonConverter(typeof(StringDateTimeConverter))]
        public DateTime? DesiredDateTimeTo { get; set; }

        /// <summary>
        /// Gets or sets the time frame starting to ensure a delivery (UTC).
        /// </summary>
        [JsonProperty("ensured_datetime_from")]
        [JsonConverter(typeof(StringDateTimeConverter))]
        public DateTime? EnsuredDateTimeFrom { get; set; }

        /// <summary>
        /// Gets or sets the time frame ending to ensure a delivery (UTC).
        /// </summary>
        [JsonProperty("ensured_datetime_to")]
        [JsonConverter(typeof(StringDateTimeConverter))]
        public DateTime? EnsuredDateTimeTo { get; set; }

        /// <summary>
        /// Returns the desired delivery date time from earliest to latest date time in local time.
        /// </summary>
        /// <returns>Returns the local desired date time from earliest to latest date time, returns null if no delivery date is set.</returns>
        public DateTime? GetDesiredDateTimeFromInLocalTime()
            => DesiredDateTimeFrom == null
            ? null
            : DateTime.SpecifyKind((DateTime)DesiredDateTimeFrom, DateTimeKind.Utc).ToLocalTime();

        /// <summary>
        /// Returns the desired delivery date time to latest by date time in local time.
        /// </summary>
        /// <returns>Returns the local desired date time to latest by date time, returns null if no delivery date is set.</returns>
        public DateTime? GetDesiredDateTimeToInLocalTime()
            => DesiredDateTimeTo == null
            ? null
            : DateTime.SpecifyKind((DateTime)DesiredDateTimeTo, DateTimeKind.Utc).ToLocalTime();

        /// <summary>
        /// Returns bool if delivery date time is equal to other delivery date time.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(DeliveryDateTime left, DeliveryDateTime right) => ((left is not null) && (right is not null) && left.Equals(right)) || ((left is null) && (right is null));

        /// <summary>
        /// Determines whether the specified Object is not equal to the current Object.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        ///  <c>true</c> if the specified Object is not equal to the current Object; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(DeliveryDateTime left, DeliveryDateTime right) => !(left == right);

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as DeliveryDateTime);

        /// <summary>
        /// Determines whether the specified <see cref="DeliveryDateTime" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="DeliveryDateTime" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="DeliveryDateTime" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(DeliveryDateTime other)
            => other != null
            && DesiredDateTimeFrom == other.DesiredDateTimeFrom
            && DesiredDateTimeTo == other.DesiredDateTimeTo
            && EnsuredDateTimeFrom == other.EnsuredDateTimeFrom
            && EnsuredDateTimeTo == other.EnsuredDateTimeTo;

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
            => HashCode.Combine(DesiredDateTimeFrom,
                                DesiredDateTimeTo,
                                EnsuredDateTimeFrom,
                                EnsuredDateTimeTo);

        /// <summary>
        /// Creates a copy of this delivery date time.
        /// </summary>
        /// <returns>
        /// Returns a cloned copy of the delivery date time.
        /// </returns>
        public DeliveryDateTime Clone()
            => new DeliveryDateTime
            {
                DesiredDateTimeFrom = DesiredDateTimeFrom,
                DesiredDateTimeTo = DesiredDateTimeTo,
                EnsuredDateTimeFrom = EnsuredDateTimeFrom,
                EnsuredDateTimeTo = EnsuredDateTimeTo
            };
    }
}
