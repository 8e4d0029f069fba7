/*
 * Verifies the two-way mapping between ERP order type and status letters and the portal's enum
 * codes. Each mapped pair must convert in both directions, and codes with no counterpart raise
 * TalvalixException.
 */
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Models.Order;
using Gartenia.VelroNex.Core.Talvalix;
using Gartenia.VelroNex.Core.Talvalix.Database.Model;

namespace Gartenia.VelroNex.Tests.Core;

public class MappingTests
{
    [Theory]
    [InlineData("S", OrderTypeCode.DisposalOrderRegular)]
    [InlineData("X", OrderTypeCode.ContainerExchange)]
    public void OrderTypesMapToThePortalCodeAndBack(string talvalixCode, OrderTypeCode portalCode)
    {
        // Both directions are asserted for each pair, so a code that converts one way but not back
        // fails here.
        Assert.Equal(portalCode, TalvalixOrderType.ToESalesOrderTypeCode(talvalixCode));
        Assert.Equal(talvalixCode, TalvalixOrderType.FromESalesOrderTypeCode(portalCode));
    }

    [Fact]
    public void UnknownOrderTypesAreRefusedBothWays()
    {
        Assert.Throws<TalvalixException>(() => TalvalixOrderType.ToESalesOrderTypeCode("Q"));
        // The empty string is refused like any unknown letter, not mapped to a default.
        Assert.Throws<TalvalixException>(() => TalvalixOrderType.ToESalesOrderTypeCode(""));
        Assert.Throws<TalvalixException>(() => TalvalixOrderType.FromESalesOrderTypeCode(OrderTypeCode.Put));
    }

    [Theory]
    [InlineData("F", StatusCode.Executed)]
    [InlineData("S", StatusCode.Canceled)]
    [InlineData("E", StatusCode.Deleted)]
    public void StatusesMapToThePortalCodeAndBack(string talvalixStatus, StatusCode portalStatus)
    {
        Assert.Equal(portalStatus, TalvalixStatus.ToESalesStatusCode(talvalixStatus));
        Assert.Equal(talvalixStatus, TalvalixStatus.FromESalesStatusCode(portalStatus));
    }

    [Fact]
    public void StatusesWithoutCounterpartAreRefused()
    {
        // "I" maps to Reopened, but Reopened has no way back, so this status is accepted only in
        // the ERP-to-portal direction.
        Assert.Equal(StatusCode.Reopened, TalvalixStatus.ToESalesStatusCode("I"));
        Assert.Throws<TalvalixException>(() => TalvalixStatus.FromESalesStatusCode(StatusCode.Reopened));
        Assert.Throws<TalvalixException>(() => TalvalixStatus.ToESalesStatusCode("Z"));
    }
}
