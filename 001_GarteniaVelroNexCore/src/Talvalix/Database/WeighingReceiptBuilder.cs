using System.Data;
using Gartenia.ESales.ApiConnector.Models.DisposalVerification;
using Gartenia.VelroNex.Core.Talvalix.Api;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

/// <summary>
///     Builder for weighing receipt results from database queries.
/// </summary>
public class WeighingReceiptBuilder : ResultBuilder<WeighingReceipt>,
    IResultBuilder<WeighingReceipt>
{
    /// <summary>
    ///     List of selected fields to be retrieved from database.
    /// </summary>
    private readonly List<string> fields = [
        "ExtId.ExtId",
        "Wgs.WgsNr",
        "CustomerIds.ExtId",
        "OrderIds.ExtId",
        "AddressIds.ExtId",
        "ProductIds.ExtId",
        "Wgs.Wnetto",
        "Wgs.Datum",
        "Wgs.Zeit",
        "UnitIds.ExtId",
        "Anlage.Bez",
        "AnlgSorte.Verfahren",
        "Wgs.WgsId", // This is only used to sharpen ErpId field content and should be placed as last queried field.
    ];

    /// <summary>
    ///     Initializes a new instance of the <see cref="WeighingReceiptBuilder"/> class.
    /// </summary>
    public WeighingReceiptBuilder()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="WeighingReceiptBuilder"/> class.
    /// </summary>
    /// <param name="fields">Selected fields to be retrieved from database.</param>
    public WeighingReceiptBuilder(List<string> fields) => this.fields = fields;

    /// <inheritdoc />
    public override List<string> Fields() => this.fields;

    /// <summary>
    ///     Builds the weighing receipt from the database <paramref name="reader"/>.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>Weighing Receipt.</returns>
    public WeighingReceipt Build(IDataReader reader)
        => new() {
            Id = this.GetStringAsInt(reader, "ExtId.ExtId"),
            ErpId = this.GetString(reader, "Wgs.WgsNr"),
            SecondErpId = this.GetIntAsString(reader, "Wgs.WgsId"),
            CustomerId = this.GetStringAsInt(reader, "CustomerIds.ExtId"),
            OrderId = this.GetStringAsInt(reader, "OrderIds.ExtId"),
            AddressId = this.GetStringAsInt(reader, "AddressIds.ExtId"),
            ProductId = this.GetStringAsInt(reader, "ProductIds.ExtId"),
            WeighedAmount = this.GetFloat(reader, "Wgs.Wnetto"),
            WeighedUnitId = this.GetStringAsInt(reader, "UnitIds.ExtId"),
            WeighedAt = this.BuildWeighedAtDateTime(reader),
            DisposalFacility = this.GetString(reader, "Anlage.Bez"),
            DisposalProcessingCode = this.GetString(reader, "AnlgSorte.Verfahren"),
        };

    /// <summary>
    ///     Builds the weighed at datetime from the database <paramref name="reader"/>.
    ///     Datetime field will be returned without the UTC offset.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>Weighed at datetime.</returns>
    private DateTime? BuildWeighedAtDateTime(IDataReader reader) =>
        this.GetDate(reader, "Wgs.Datum") is var date and not null
        && this.GetTime(reader, "Wgs.Zeit") is var time and not null
            ? new DateTime(date.Value.Year, date.Value.Month, date.Value.Day, time.Value.Hour, time.Value.Minute, time.Value.Second)
            : null;
}
