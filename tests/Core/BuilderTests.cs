using System.Data;
using Gartenia.VelroNex.Core.Talvalix.Database;

namespace Gartenia.VelroNex.Tests.Core;

public class BuilderTests
{
    [Fact]
    public void AUnitRowBecomesAPortalUnit()
    {
        var builder = new UnitBuilder();
        var table = new DataTable();
        builder.Fields().ForEach(f => table.Columns.Add(f, typeof(string)));
        table.Rows.Add("17", "t", "Tonne", DBNull.Value);
        using var reader = table.CreateDataReader();
        reader.Read();

        var unit = builder.Build(reader);

        Assert.Equal(17, unit.Id);
        Assert.Equal("t", unit.Short);
        Assert.Equal("Tonne", unit.Description);
        Assert.Null(unit.AvalId);
    }
}
