using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Order
{
    /// <summary>
    /// A status without timestamp.
    /// </summary>
    public class Status : IEquatable<Status>, ICloneable<Status>
    {
        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        [JsonProperty("code")]
        [JsonConverter(typeof(LowerCaseStringEnumConverter))]
        public StatusCode? Code { get; set; }

        /// <summary>
        /// Gets or sets the state code.
        /// </summary>
        [JsonProperty("state")]
        [JsonConverter(typeof(UpperCaseStringEnumConverter))]
        public StatusState State { get; set; }

        /// <summary>
        /// Gets or sets the status name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the status comment.
        /// </summary>
        [JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Returns bool if Status is equal to other Status.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(Status left, Status right) => ((left is not null) && (right is not null) && left.Equals(right)) || ((left is null) && (right is null));

        /// <summary>
        /// Determines whether the specified Object is not equal to the current Object.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        ///  <c>true</c> if the specified Object is not equal to the current Object; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(Status left, Status right) => !(left == right);

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as Status);

        /// <summary>
        /// Determines whether the specified <see cref="Status" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="Status" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Status" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Status other) 
            => other != null 
            && Code == other.Code;

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
            => HashCode.Combine(Code);

        /// <summary>
        /// Creates a copy of this status.
        /// </summary>
        /// <returns>
        /// Returns a cloned copy of the status.
        /// </returns>
        public Status Clone()
            => new Status
            {
                Code = Code,
                Name = Name,
                State = State,
                Comment = Comment
            };
    }
}
