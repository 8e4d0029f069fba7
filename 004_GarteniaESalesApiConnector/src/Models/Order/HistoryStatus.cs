using Gartenia.ESales.ApiConnector.Models.Notification;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gartenia.ESales.ApiConnector.Models.Order
{
    /// <summary>
    /// A status with timestamp.
    /// </summary>
    public class HistoryStatus : Status, IEquatable<HistoryStatus>, ICloneable<HistoryStatus>
    {
        /// <summary>
        /// Gets or sets the UTC timestamp.
        /// </summary>
        [JsonProperty("status_datetime")]
        [JsonConverter(typeof(StringDateTimeConverter))]
        public DateTime StatusDateTime { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Gets or sets the notification user groups.
        /// </summary>
        [JsonProperty("notify_user_groups")]
        public List<NotificationUserGroup> NotificationUserGroups { get; set; } = new List<NotificationUserGroup>();

        /// <summary>
        /// Returns bool if HistoryStatus is equal to other HistoryStatus.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(HistoryStatus left, HistoryStatus right) => ((left is not null) && (right is not null) && left.Equals(right)) || ((left is null) && (right is null));

        /// <summary>
        /// Determines whether the specified Object is not equal to the current Object.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        ///  <c>true</c> if the specified Object is not equal to the current Object; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(HistoryStatus left, HistoryStatus right) => !(left == right);

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as HistoryStatus);

        /// <summary>
        /// Determines whether the specified <see cref="HistoryStatus" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="HistoryStatus" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="HistoryStatus" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(HistoryStatus other) => base.Equals(other);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
            => base.GetHashCode();

        /// <summary>
        /// Creates a copy of this history status.
        /// </summary>
        /// <returns>
        /// Returns a cloned copy of the history status.
        /// </returns>
        public new HistoryStatus Clone()
            => new HistoryStatus
            {
                Code = Code,
                Name = Name,
                State = State,
                Comment = Comment,
                StatusDateTime = StatusDateTime,
                NotificationUserGroups = NotificationUserGroups?.ToList()
            };
    }
}
