using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Gartenia.ESales.ApiConnector.Models.DisposalVerification
{
    /// <summary>
    /// Represents a weighing receipt.
    /// </summary>
    public class WeighingReceipt : IEquatable<WeighingReceipt>, ICloneable<WeighingReceipt>
    {
        /// <summary>
        /// Gets or sets the unique identifier (primary key in the e-sales database).
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or sets the weighing receipt identifier from the ERP system.
        /// </summary>
        [JsonProperty("erp_id")]
        public string ErpId { get; set; }

        /// <summary>
        /// Gets or sets the second weighing receipt identifier from the ERP system.
        /// </summary>
        [JsonProperty("second_erp_id")]
        public string SecondErpId { get; set; }

        /// <summary>
        /// Gets or sets the customer identifier.
        /// </summary>
        [JsonProperty("customer_id")]
        public int? CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the related order identifier.
        /// </summary>
        [JsonProperty("order_id")]
        public int? OrderId { get; set; }

        /// <summary>
        /// Gets or sets the related address identifier.
        /// </summary>
        [JsonProperty("address_id")]
        public int? AddressId { get; set; }
        
        /// <summary>
        /// Gets or sets the related product identifier.
        /// </summary>
        [JsonProperty("product_id")]
        public int? ProductId { get; set; }
        
        /// <summary>
        /// Gets or sets the weighed unit identifier (e.g. kg).
        /// </summary>
        [JsonProperty("weighed_unit_id")]
        public int? WeighedUnitId { get; set; }
        
        /// <summary>
        /// Gets or sets the weighed amount.
        /// </summary>
        [JsonProperty("weighed_amount")]
        public float? WeighedAmount { get; set; }

        /// <summary>
        /// Gets or sets the datetime, the product was weighed at (UTC) if available.
        /// </summary>
        [JsonProperty("weighed_at")]
        [JsonConverter(typeof(StringDateTimeConverter))]
        public DateTime? WeighedAt { get; set; }

        /// <summary>
        /// Gets or sets the organization where the products were weighed.
        /// </summary>
        [JsonProperty("disposal_facility")]
        public string DisposalFacility { get; set; }

        /// <summary>
        /// Gets or sets the treatment code of the weighed products.
        /// </summary>
        [JsonProperty("disposal_processing_code")]
        public string DisposalProcessingCode { get; set; }

        /// <summary>
        /// Returns bool if weighing receipt is equal to other weighing receipt.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(WeighingReceipt left, WeighingReceipt right) => ((left is not null) && (right is not null) && left.Equals(right)) || ((left is null) && (right is null));

        /// <summary>
        /// Determines whether the specified Object is not equal to the current Object.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        ///  <c>true</c> if the specified Object is not equal to the current Object; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(WeighingReceipt left, WeighingReceipt right) => !(left == right);

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as WeighingReceipt);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
            => 0; // Equal instances may share any one of the three ids, so no id can be hashed.

        /// <summary>
        /// Determines whether the specified <see cref="WeighingReceipt" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="WeighingReceipt" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="WeighingReceipt" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool Equals(WeighingReceipt other)
            => other != null
            && (Id == other.Id
            || ErpId == other.ErpId
            || SecondErpId == other.SecondErpId);

        /// <summary>
        /// Creates a copy of this weighing receipt.
        /// </summary>
        /// <returns>
        /// Returns a cloned copy of the weighing receipts.
        /// </returns>
        public virtual WeighingReceipt Clone()
            => new WeighingReceipt
            {
                Id = Id,
                ErpId = ErpId,
                SecondErpId = SecondErpId,
                CustomerId = CustomerId,
                OrderId = OrderId,
                AddressId = AddressId,
                ProductId = ProductId,
                WeighedAmount = WeighedAmount,
                WeighedUnitId = WeighedUnitId,
                WeighedAt = WeighedAt,
                DisposalFacility = DisposalFacility,
                DisposalProcessingCode = DisposalProcessingCode
            };
    }
}
