/*
 * Extends the address record with delivery details: a name, a reference, a storing position and
 * access dimensions in centimetres, all under delivery_ JSON keys. The constructor marks the
 * instance as a Delivery address. Equality and hashing come unchanged from Address, so the
 * delivery fields play no part in comparing two instances. Clone copies the base fields and the
 * delivery fields into a new DeliveryAddress.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Models.Address
{
    public class DeliveryAddress : Address, ICloneable<DeliveryAddress>
    {
        [JsonProperty(PropertyName = "delivery_name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "delivery_reference")]
        public string Reference { get; set; }
        [JsonProperty(PropertyName = "delivery_storing_position")]
        [JsonConverter(typeof(LowerCaseStringEnumConverter))]
        public DeliveryAddressType StoringPositionType { get; set; }
        [JsonProperty(PropertyName = "delivery_access_width")]
        public double? AccessWidthCm { get; set; }
        [JsonProperty(PropertyName = "delivery_access_height")]
        public double? AccessHeightCm { get; set; }
        [JsonProperty(PropertyName = "delivery_access_length")]
        public double? AccessLengthCm { get; set; }
        [JsonProperty(PropertyName = "delivery_description")]
        public string Description { get; set; }
        /// <summary>
        /// The base constructor runs first and sets Basedata, which is then replaced here.
        /// </summary>
        public DeliveryAddress() : base()
        {
            Type = AddressType.Delivery;
        }

        /// <summary>
        /// This declares a new Clone that hides Address.Clone instead of overriding it: the static
        /// type of the reference picks the method, and only this one keeps the delivery fields.
        /// </summary>
        public virtual DeliveryAddress Clone()
        {
            return new DeliveryAddress
            {
                Type = Type,
                Id = Id,
                ErpId = ErpId,
                ErpReference = ErpReference,
                Reference = Reference,
                Description = Description,
                Name = Name,
                StoringPositionType = StoringPositionType,
                CustomerId= CustomerId,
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
                AccessHeightCm = AccessHeightCm,
                AccessWidthCm = AccessWidthCm,
                AccessLengthCm = AccessLengthCm
            };
        }
    }
}
