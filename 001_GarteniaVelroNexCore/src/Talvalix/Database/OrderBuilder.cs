using System.Data;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database.Model;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Models.Order;
using Container = Gartenia.ESales.ApiConnector.Models.Order.Container;
using OrderType = Gartenia.ESales.ApiConnector.Models.Order.OrderType;
using Bulkgood = Gartenia.ESales.ApiConnector.Models.Order.Bulkgood;
using Wastetype = Gartenia.ESales.ApiConnector.Models.Order.Wastetype;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

/// <summary>
/// Builds a portal order from one reader row joined over order, address, container, product and
/// status columns.
/// </summary>
public class OrderBuilder : ResultBuilder<Order>, IResultBuilder<Order>
{
    private readonly List<string> fields = new()
    {
        "OrderIds.ExtId", //0
        "ConVg.LfsNr",
        "ConVg.AddDatum",
        "CustomerIds.ExtId",
        "ConVg.InfoText",
        "ConVg.FremdKz",
        "ConVgExt.ExtLfsNr", // ext. orderid
        "AddressIds.ExtId",
        "ConVg.LOrtId",
        "Adresse.AdrId",
        "AdrTelefon.Ansprech", //10
        "Adresse.Name1",
        "Adresse.Name2",
        "Adresse.Name3",
        "Adresse.LndKz",
        "Adresse.Plz", //15
        "Adresse.Ort",
        "Adresse.Ortsteil",
        "Adresse.Strasse",
        "Adresse.HausNr",
        "AdrTelefon.Telefon", //20
        "AdrTelefon.Email",
        "ConVg.APvorOrt",
        "ConVg.APTelefon",
        "OrderTypeIds.ExtId",
        "ConVg.AArtKz", //25
        "ContainerIds.ExtId",
        "ConVg.ConTyp",
        "ConTyp.Bez",
        "PutContainerNumber",
        "PickupContainerNumber", //30
        "ProductIds.ExtId",
        "ConVg.SrtNr",
        "UnitIds.ExtId",
        "ConVg.SrtEinh",
        "ConVg.SrtMe", // confirmed amount //35
        "ConVg.PlanMe", // amount
        "Sorte.Bez",
        "ConVg.LiefDatumSoll",
        "ConVg.SollLiefZeitV",
        "ConVg.SollLiefZeitB", //40
        "ConVg.LiefDatum",
        "ConVg.LiefZeitV",
        "ConVg.LiefZeitB",
        "ConVg.CVgStatus",
        "Sorte.AbfallJN", //45
        "Sorte.EakNr",
        "ConVg.BestDurch",
        "ConVg.CVgId"
    };

    public override List<string> Fields() => fields;

    public Order Build(IDataReader reader)
    {
        // Sacklieferung in Talvalix
        DeliveryAddress? deliveryAddress = null;
        Product? product = null; // Waste or bulkgood
        OrderType? orderType = null;
        Container? container = null;
        OrderServiceType? serviceType = null;
        DeliveryDateTime? deliveryDateTime = null;
        List<HistoryStatus>? historyStatusData = null;

        // Without an order id the row yields only ids, notes and references; address, product,
        // type, container, times and status history all stay null.
        if (GetInt(reader, "ConVg.CVgId") != null) // new ID from query (ORDER BY Convg.CVGID ASC)
        {
            deliveryAddress = BuildDeliveryAddress(reader);
            product = BuildProduct(reader);
            orderType = BuildOrderType(reader);
            container = BuildContainer(reader);
            // Must run after BuildProduct and BuildOrderType, since it depends on both results and
            // may throw.
            serviceType = DetermineServiceTypeBasedOnProductAndOrderType(reader, product, orderType);
            deliveryDateTime = BuildDeliveryDateTime(reader);
            historyStatusData = BuildHistoryStatusData(reader);
        }

        return new Order
        {
            Id = GetStringAsInt(reader, "OrderIds.ExtId") ??
                 GetStringAsInt(reader, "ConVgExt.ExtLfsNr"),
            ErpId = GetString(reader, "ConVg.LfsNr"),
            // ein InnenDMS Tablename (Conweb) kann auch auf einen InnenDMS Tablename (ConVg) verweisen -> Auftrag mit ID kann unter 2 verschiedenen Einträgen erreicht werden
            // im DMS Interface kommt auch diese zweite ID vor, wenn wir einen Auftrag oder Belegdaten zugreifen möchten
            SecondErpId = GetIntAsString(reader, "ConVg.CVgId"),
            CustomerId = GetStringAsInt(reader, "CustomerIds.ExtId"),
            ServiceType = serviceType,
            CustomerNote = GetString(reader, "ConVg.InfoText"),
            CommissionedBy = GetString(reader, "ConVg.BestDurch"),
            Reference = GetString(reader, "ConVg.FremdKz"),
            // DeliveryAddress -> related to delivery address of order
            DeliveryAddress = deliveryAddress,
            OrderType = orderType,
            Container = container,
            Product = product,
            DeliveryDateTime = deliveryDateTime,
            StatusHistory = historyStatusData
        };
    }

    /// <summary>
    /// Bestimmt die gewünschte (Range) (LiefDatumSoll) und die zugesicherte (Range) (LiefDatum) Zeit für die Belieferung.
    /// </summary>
    /// <remarks>
    /// - LiefDatumSoll and SollLiefZeit__ sind Felder die den Wunschtermin der Lieferung durch den Kunden speichern.
    /// - LiefDatum and LiefZeit__ sind Felder die die zugesicherte Lieferzeit durch Talvalix speichern. (Bei nicht vollständiger Belegung wird von Talvalix wie folgt reagiert: von=00:00:00 und bis=23:59:59)
    /// </remarks>
    private DeliveryDateTime BuildDeliveryDateTime(IDataReader reader) =>
        new()
        {
            DesiredDateTimeFrom = GetDesiredDateTimeFromInUtc(reader),
            DesiredDateTimeTo = GetDesiredDateTimeToInUtc(reader),
            EnsuredDateTimeFrom = GetEnsuredDateTimeFromInUtc(reader),
            EnsuredDateTimeTo = GetEnsuredDateTimeToInUtc(reader)
        };

    /// <summary>
    /// Liefert UTC-Time für Gewünschte Lieferzeit (von)
    /// </summary>
    private DateTime? GetDesiredDateTimeFromInUtc(IDataReader reader)
    {
        var desiredDate = GetDate(reader, "ConVg.LiefDatumSoll");
        var desiredTime = GetTime(reader, "ConVg.SollLiefZeitV");
        // A missing time defaults to the start of the day; a missing date leaves the result null.
        DateTime? desiredDateTimeLocal = desiredDate?.ToDateTime(desiredTime ??
                                                                 TimeOnly.Parse(
                                                                     "00:00:00"));

        // The ERP time is taken as server-local time; TimeZoneInfo.Local decides the UTC offset,
        // e.g. 08:00 local in UTC+1 becomes 07:00 UTC.
        return desiredDateTimeLocal == null
            ? null
            : TimeZoneInfo.ConvertTimeToUtc(desiredDateTimeLocal ?? DateTime.UtcNow, TimeZoneInfo.Local);
    }

    /// <summary>
    /// Liefert UTC-Time für Gewünschte Lieferzeit (bis)
    /// </summary>
    private DateTime? GetDesiredDateTimeToInUtc(IDataReader reader)
    {
        var desiredDate = GetDate(reader, "ConVg.LiefDatumSoll");
        var desiredTime = GetTime(reader, "ConVg.SollLiefZeitB");
        // A missing time defaults to 23:59:59, so the desired window covers the whole day.
        DateTime? desiredDateTimeLocal = desiredDate?.ToDateTime(desiredTime ??
                                                                 TimeOnly.Parse(
                                                                     "23:59:59"));

        return desiredDateTimeLocal == null
            ? null
            : TimeZoneInfo.ConvertTimeToUtc(desiredDateTimeLocal ?? DateTime.UtcNow, TimeZoneInfo.Local);
    }

    private DateTime? GetEnsuredDateTimeFromInUtc(IDataReader reader)
    {
        var liefDatum = GetDate(reader, "ConVg.LiefDatum");
        var ensuredDelivery = GetTime(reader, "ConVg.LiefZeitV");
        // Same start-of-day default as the desired time, applied to the confirmed date.
        DateTime? ensuredDateTimeLocal = liefDatum?.ToDateTime(ensuredDelivery ??
                                                               TimeOnly.Parse("00:00:00"));

        return ensuredDateTimeLocal == null
            ? null
            : TimeZoneInfo.ConvertTimeToUtc(ensuredDateTimeLocal ?? DateTime.UtcNow, TimeZoneInfo.Local);
    }

    private DateTime? GetEnsuredDateTimeToInUtc(IDataReader reader)
    {
        var deliveryDate = GetDate(reader, "ConVg.LiefDatum");
        var deliveryTo = GetTime(reader, "ConVg.LiefZeitB");
        // Same end-of-day default as the desired time, applied to the confirmed date.
        DateTime? deliveryDateTimeLocal = deliveryDate?.ToDateTime(deliveryTo ??
                                                                   TimeOnly.Parse("23:59:59"));

        return deliveryDateTimeLocal == null
            ? null
            : TimeZoneInfo.ConvertTimeToUtc(deliveryDateTimeLocal ?? DateTime.UtcNow, TimeZoneInfo.Local);
    }

    /// <summary>
    /// Liefert null wenn Satzart nicht mit Container korreliert, siehe Bedarfsliste
    /// </summary>
    private Container? BuildContainer(IDataReader reader)
    {
        // if container type null -> no container included
        if (string.IsNullOrEmpty(GetString(reader, "ConVg.ConTyp")))
        {
            return null;
        }

        // Container number can either be in put field or pickup field -> ConWeb keeps both values
        // can be transmitted Null if no container number exists
        var containerNumber = GetString(reader, "PutContainerNumber");
        // The put number wins; the pickup number is used only when the put number is null.
        var containerPickupNumber = GetString(reader, "PickupContainerNumber");

        return new Container
        {
            Id = GetStringAsInt(reader, "ContainerIds.ExtId"),
            ErpId = GetString(reader, "ConVg.ConTyp"),
            Note = containerNumber ?? containerPickupNumber
        };
    }

    private Product? BuildProduct(IDataReader reader)
    {
        // Does not exist if container type exists but corresponding SrtNr is not set -> DocType could also be '601'
        if (string.IsNullOrEmpty(GetString(reader, "ConVg.SrtNr")))
        {
            return null;
        }

        // Only "J" produces a waste type; null or any other value yields a bulk good with the same
        // fields.
        return GetString(reader, "Sorte.AbfallJN") == "J"
            ? new Wastetype
            {
                Id = GetStringAsInt(reader, "ProductIds.ExtId"),
                ErpId = GetString(reader, "ConVg.SrtNr"), // e.g.: 30201(RestAbf-grüne)
                ConfirmedAmount = GetFloat(reader, "ConVg.SrtMe"),
                Amount = GetFloat(reader, "ConVg.PlanMe"),
                UnitString = GetString(reader, "ConVg.SrtEinh"), // EN (Englisch)
                UnitId = GetStringAsInt(reader, "UnitIds.ExtId")
            }
            : new Bulkgood
            {
                Id = GetStringAsInt(reader, "ProductIds.ExtId"),
                ErpId = GetString(reader, "ConVg.SrtNr"), // e.g.: 30201(RestAbf-grüne)
                ConfirmedAmount = GetFloat(reader, "ConVg.SrtMe"),
                Amount = GetFloat(reader, "ConVg.PlanMe"),
                UnitString = GetString(reader, "ConVg.SrtEinh"), // EN (Englisch)
                UnitId = GetStringAsInt(reader, "UnitIds.ExtId")
            };
    }

    /// <summary>
    /// Builds only ids and the on-site contact; the other address fields stay unset here.
    /// </summary>
    private DeliveryAddress BuildDeliveryAddress(IDataReader reader)
    {
        var address = new DeliveryAddress
        {
            Id = GetStringAsInt(reader, "AddressIds.ExtId"),
            ErpId = GetIntAsString(reader, "ConVg.LOrtId")
        };

        // Sacklieferung in Talvalix
        if (!string.IsNullOrEmpty(GetString(reader, "ConVg.APvorOrt")))
        {
            // An on-site contact replaces the name, with the first name cleared so no stale value
            // remains.
            address.Firstname = "";
            address.Lastname = GetString(reader, "ConVg.APvorOrt");
        }

        // Telefonnummer von abweichendem Ansprechpartner vor Ort
        if (!string.IsNullOrEmpty(GetString(reader, "ConVg.APTelefon")))
        {
            // The on-site phone overrides the location phone only when it is non-empty.
            address.Telephone = GetString(reader, "ConVg.APTelefon");
        }

        return address;
    }

    private OrderType BuildOrderType(IDataReader reader) =>
        new OrderType
        {
            Id = GetStringAsInt(reader, "OrderTypeIds.ExtId"),
            Code = MapOrderType(reader)
        };

    private List<HistoryStatus> BuildHistoryStatusData(IDataReader reader)
    {
        // Always two entries: order placed, then the mapped current status, which may be null and
        // has no timestamp.
        return new List<HistoryStatus>
        {
            new HistoryStatus
            {
                Code = StatusCode.OrderPlaced,
                StatusDateTime = GetDateTime(reader, "ConVg.AddDatum") ??
                                 DateTime.UtcNow // = OrderCreationTime (AddDatum)
            },
            new HistoryStatus
            {
                Code =
                    MapStatusCode(reader) // erledigt (quasi möglich von [CVgStatus == 6], [CVgStatus == E1 bzw LfsNr != null]
            }
        };
    }

    private StatusCode? MapStatusCode(IDataReader reader) =>
        TalvalixStatus.ToESalesStatusCode(GetString(reader, "ConVg.CVgStatus") ?? "");

    private OrderTypeCode MapOrderType(IDataReader reader) =>
        TalvalixOrderType.ToESalesOrderTypeCode(GetString(reader, "ConVg.AArtKz") ?? "");

    /// <summary>
    /// Orders brauchen auch bei nicht-produktistischen Aktivitäten eine Produktnummer (SrtNr).
    /// </summary>
    /// <exception cref="Exception"></exception>
    private OrderServiceType? DetermineServiceTypeBasedOnProductAndOrderType(IDataReader reader,
        Product? product,
        OrderType orderType)
    {
        // Plastik Tausch nicht implementiert, daher nicht enthalten
        List<OrderTypeCode?> noProductRequired =
        [
            OrderTypeCode.FullContainerCollection,
            OrderTypeCode.FullContainerWasteCollection,
            OrderTypeCode.EmptyContainerDelivery,
            OrderTypeCode.FullContainerCollectionAndEmptyContainerDelivery,
            OrderTypeCode.AuthorityDelivery,
            OrderTypeCode.AuthorityPickup,
            OrderTypeCode.FullContainerCleaning
        ];

        // With a product present no service type is set; WasteCollection is returned only for
        // product-less orders of the listed types.
        if (product != null)
        {
            return null;
        }

        // Auftragsart Code 2 - Satzart 300
        if (orderType.Code != null && noProductRequired.Contains(orderType.Code))
        {
            return OrderServiceType.WasteCollection; // ids 1..8
        }

        // Any other product-less order type throws, so the order fails to build.
        throw new ResultValidationException(
            "Servicetyp konnte für Auftrag '" + GetString(reader, "ConVg.LfsNr") +
            "' nicht ermittelt werden (Auftragsart bedingt Vorhandensein einer Sorte)");
    }
}
