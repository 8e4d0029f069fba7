/*
 * Checks a built product and throws a ResultValidationException, carrying a problem message and a
 * recommended action, when the product has no positive unit id.
 */
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.VelroNex.Core.Talvalix.Api;

namespace Gartenia.VelroNex.Core.Talvalix.Database.ResultValidator;

public class ProductValidator : IResultValidator<Product>
{
    public void Validate(Product product)
    {
        ValidateProductUnitId(product);
    }

    private static void ValidateProductUnitId(Product product)
    {
        // Rejects null, zero and negative values: a UnitId of 0 or -3 throws, while 1 passes.
        if (product.UnitId is null or < 1)
        {
            var actionRecommendationMessage = $"Stellen Sie sicher, dass alle Einheiten aus Talvalix mit " +
                                              "dem Portal synchronisiert wurden. Hinterlegen Sie dazu in Talvalix an jeder Einheit die im Portal befindliche AvaL-ID " +
                                              "und führen Sie anschließend die Stammdatenübertragung aus.";

            // The first message names the product by its ErpId; the second argument carries the
            // recommended action separately.
            throw new ResultValidationException(
                $"Die Sorte mit der Sortennummer '{product.ErpId}' besitzt keine Referenz zur ID der Einheit im Portal.",
                actionRecommendationMessage);
        }
    }
}
