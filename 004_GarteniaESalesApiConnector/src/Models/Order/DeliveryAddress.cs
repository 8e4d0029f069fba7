/*
 * Order-side delivery address that adds name and telephone to the inherited address equality,
 * while a selective JSON converter limits what is written. The typed Equals backs both operators.
 * Equals(object) and GetHashCode stay with the base class, and Clone builds a copy property by
 * property.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;

namespace Gartenia.ESales.ApiConnector.Models.Order
{
    // Adresse wie beim customer/event, nur hier mit Namen, Vornamen, Telefon
    // alles andere auch enthalten aber nur submitted auf Id, Firstname, Lastname und Phone
    [JsonConverter(typeof(SelectedPropertyWriteConverter), "id", "firstname", "lastname", "telephone")]
    public class DeliveryAddress : Address.DeliveryAddress
    {
        public virtual bool Equals(DeliveryAddress? other)
        {
            // Runs the base comparison first and only then compares Firstname, Lastname and
            // Telephone, so these extra fields are read only when the base already reports a
            // match.
            return (base.Equals((Address.Address?)other) && Firstname == other!.Firstname && Lastname == other.Lastname && Telephone == other.Telephone);
        }

        public static bool operator ==(DeliveryAddress? left, DeliveryAddress? right)
        {
            // Two nulls are equal and one null is unequal; otherwise the typed Equals decides, so
            // operator == never calls Equals on a null left side.
            return ((left is not null && right is not null) && left.Equals(right)) || (left is null && right is null);
        }

        public static bool operator !=(DeliveryAddress? left, DeliveryAddress? right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The hash ignores Firstname, Lastname and Telephone, so addresses that differ only in
            // these fields share a hash, which collections handle as ordinary collisions.
            return base.GetHashCode();
        }

        public override DeliveryAddress Clone()
        {
            // Every property is listed by hand, so any property missing from this list comes back
            // with its default value in the clone.
            return new DeliveryAddress
            {
                Type = this.Type,
                Id = this.Id,
                ErpId = this.ErpId,
                ErpReference = this.ErpReference,
                Reference = this.Reference,
                Description = this.Description,
                Name = this.Name,
                StoringPositionType = this.StoringPositionType,
                CustomerId = this.CustomerId,
                Salutation = this.Salutation,
                Firstname = this.Firstname,
                Lastname = this.Lastname,
                Company = this.Company,
                Street = this.Street,
                StreetNumber = this.StreetNumber,
                ZipCode = this.ZipCode,
                City = this.City,
                District = this.District,
                Country = this.Country,
                Telephone = this.Telephone,
                Mobile = this.Mobile,
                Email = this.Email,
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                IsActive = this.IsActive,
                AccessHeightCm = this.AccessHeightCm,
                AccessWidthCm = this.AccessWidthCm
            };
        }
    }
}
