/*
 * Order type codes, each tied by a StringValue attribute to a text value. Every value is the
 * member name in lowercase without separators, so FullContainerCollectionAndEmptyContainerDelivery
 * maps to "fullcontainercollectionandemptycontainerdelivery". No member sets an explicit number,
 * so the integer values follow declaration order from zero; inserting a member in the middle
 * shifts every later value.
 */
namespace Gartenia.ESales.ApiConnector.Models.Catalog;

public enum OrderTypeCode
{
    [StringValue("put")]
    Put,

    [StringValue("pickup")]
    Pickup,

    [StringValue("switch")]
    Switch,

    /// <summary>
    /// changeover
    /// </summary>
    [StringValue("changeover")]
    ChangeOver,

    /// <summary>
    /// clear
    /// </summary>
    [StringValue("clear")]
    Clear,

    [StringValue("transport")]
    Transport,

    [StringValue("empty")]
    Empty,

    [StringValue("loading")]
    Loading,

    [StringValue("delivery")]
    Delivery,

    [StringValue("disposalorderregular")]
    DisposalOrderRegular,

    [StringValue("disposalorderspecial")]
    DisposalOrderSpecial,

    [StringValue("disposalorderselfsupplier")]
    DisposalOrderSelfSupplier,

    [StringValue("disposalorderdisplacement")]
    DisposalOrderDisplacement,

    [StringValue("removalorderregular")]
    RemovalOrderRegular,

    [StringValue("removalorderspecial")]
    RemovalOrderSpecial,

    [StringValue("removalorderdisplacement")]
    RemovalOrderDisplacement,

    [StringValue("other")]
    Other,

    [StringValue("containerexchange")]
    ContainerExchange,

    [StringValue("fullcontainercollection")]
    FullContainerCollection,

    [StringValue("fullcontainerwastecollection")]
    FullContainerWasteCollection,

    [StringValue("emptycontainerdelivery")]
    EmptyContainerDelivery,

    [StringValue("fullcontainercollectionandemptycontainerdelivery")]
    FullContainerCollectionAndEmptyContainerDelivery,

    [StringValue("authoritydelivery")]
    AuthorityDelivery,

    [StringValue("authoritypickup")]
    AuthorityPickup,

    [StringValue("fullcontainercleaning")]
    FullContainerCleaning
}
