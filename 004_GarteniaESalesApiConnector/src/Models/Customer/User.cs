using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Customer
{
    /// <summary>
    /// Represents a user.
    /// </summary>
    public class User : IEquatable<User>, ICloneable<User>
    {
        /// <summary>
        /// Gets or sets the unique identifier (primary key in the e-sales database).
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is active.
        /// </summary>
        [JsonProperty("active")]
        [JsonConverter(typeof(IntBoolConverter))]
        public bool IsActive { get; set; }

        /// <summary>
        /// Returns bool if User is equal to other User.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(User left, User right) => ((left is not null) && (right is not null) && left.Equals(right)) || ((left is null) && (right is null));

        /// <summary>
        /// Determines whether the specified Object is not equal to the current Object.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        ///  <c>true</c> if the specified Object is not equal to the current Object; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(User left, User right) => !(left == right);

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as User);

        /// <summary>
        /// Determines whether the specified <see cref="User" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="User" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="User" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(User other)
            => other != null
            && Id == other.Id
            && Username == other.Username;

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
            => HashCode.Combine(Id,
                                Username);

        /// <summary>
        /// Creates a copy of the user.
        /// </summary>
        /// <returns>
        /// Returns a cloned copy of the user.
        /// </returns>
        public User Clone()
            => new User
            {
                Id = Id,
                Email = Email,
                Name = Name,
                Username = Username,
                IsActive = IsActive
            };
    }
}
