/*
 * Maps a category code string to the portal's BulkgoodCategory. Four codes map to specific
 * categories; anything else, including null or unparsable input, falls back to General.
 */
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Model;

public class TalvalixBulkgoodCategory
{
    public enum SrtGrpKz
    {
        [StringValue("HW")]
        HW,
        [StringValue("RM")]
        RM,
        [StringValue("BM")]
        BM,
        [StringValue("ERD")]
        ERD
    }

    public static BulkgoodCategory ToESalesBulkgoodCategory(string code)
    {
        SrtGrpKz? categoryCode = null;
        // Enum.TryParse matches member names case-sensitively rather than the StringValue
        // attributes, and it also accepts numbers: "BM" and "2" both give Biowaste, while "bm"
        // gives General.
        if(Enum.TryParse(code, out SrtGrpKz parsedCategoryCode))
        {
            categoryCode = parsedCategoryCode;
        }

        return categoryCode switch
        {
            SrtGrpKz.HW => BulkgoodCategory.Hardwaste,
            SrtGrpKz.RM => BulkgoodCategory.Recycling,
            SrtGrpKz.BM => BulkgoodCategory.Biowaste,
            SrtGrpKz.ERD => BulkgoodCategory.Excavation,
            _ => BulkgoodCategory.General,
        };
    }
}
