/*
 * Holds one address record exchanged as JSON, with each property mapped to a snake_case key and
 * Type written through a lower-case enum converter. Type can be set only from inside the class
 * hierarchy: the constructor sets Basedata and a subclass replaces it. Two addresses are equal
 * when their Type matches and either their Id or their ErpId matches. The hash uses only Type, so
 * equal addresses always share a hash. Clone builds a new Address by copying every property
 * across.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Address
{
    public class Address : IEquatable<Address>, ICloneable<Address>
    {
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }
        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(LowerCaseStringEnumConverter))]
        public AddressType Type { get; protected set; }
        [JsonProperty(PropertyName = "customer_id")]
        public int? CustomerId { get; set; }
        [JsonProperty(PropertyName = "erp_id")]
        public string ErpId { get; set; }
        [JsonProperty(PropertyName = "erp_reference")]
        public string ErpReference { get; set; }
        [JsonProperty(PropertyName = "company")]
        public string Company { get; set; }
        [JsonProperty(PropertyName = "salutation")]
        public string Salutation { get; set; }
        [JsonProperty(PropertyName = "firstname")]
        public string Firstname { get; set; }
        [JsonProperty(PropertyName = "lastname")]
        public string Lastname { get; set; }
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }
        [JsonProperty(PropertyName = "district")]
        public string District { get; set; }
        [JsonProperty(PropertyName = "zipcode")]
        public string ZipCode { get; set; }
        [JsonProperty(PropertyName = "street")]
        public string Street { get; set; }
        [JsonProperty(PropertyName = "streetnumber")]
        public string StreetNumber { get; set; }
        [JsonProperty(PropertyName = "telephone")]
        public string Telephone { get; set; }
        [JsonProperty(PropertyName = "mobile")]
        public string Mobile { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
        [JsonProperty(PropertyName = "longitude")]
        public double? Longitude { get; set; }
        [JsonProperty(PropertyName = "latitude")]
        public double? Latitude { get; set; }
        [JsonProperty(PropertyName = "status")]
        [JsonConverter(typeof(IntBoolConverter))]
        public bool IsActive { get; set; }
        public Address()
        {
            // Basedata is the default kind; DeliveryAddress runs this constructor first and then
            // overwrites it with Delivery.
            Type = AddressType.Basedata;
        }

        /// <summary>
        /// Both null gives true, exactly one null gives false, and otherwise the instance Equals
        /// decides.
        /// </summary>
        public static bool operator ==(Address left, Address right)
        {
            if (left is not null && right is not null)
                return left.Equals(right);
            return left is null && right is null;
        }
        public static bool operator !=(Address left, Address right) => !(left == right);
        /// <summary>
        /// A non-Address argument becomes null through the as cast and so compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as Address);
        public virtual bool Equals(Address other)
        {
            if(other is not null && Type == other.Type)
            {
                // Nullable values compare lifted, so two null Ids count as a match: with Type
                // Delivery on both, Id null and null, and ErpId "A" and "B", the result is true.
                return Id == other.Id || ErpId == other.ErpId;
            }
            return false;
        }
        // Only Type is hashed: equal addresses may differ in Id or in ErpId.
        public override int GetHashCode() => HashCode.Combine(Type);

        /// <summary>
        /// This method is not virtual, so a call through an Address reference builds a plain
        /// Address even when the instance is a subclass.
        /// </summary>
        public Address Clone()
        {
            return new Address
            {
                Type = Type,
                Id = Id,
                ErpId = ErpId,
                ErpReference = ErpReference,
                CustomerId = CustomerId,
                Salutation = Salutation,
                Firstname = Firstname,
                Lastname = Lastname,
                Company = Company,
                Street = Street,
                StreetNumber = StreetNumber,
                ZipCode = ZipCode,
                City = City,
                District = District,
                Country = Country,
                Telephone = Telephone,
                Mobile = Mobile,
                Email = Email,
                Latitude = Latitude,
                Longitude = Longitude,
                IsActive = IsActive,
            };
        }
    }
}
