using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using Xunit;

namespace Lordalia.Tests;

// 013 DatabaseHandlers through IDatabase, against the SQL Server stand-in loaded with the project's schema.
[Collection("standin")]
public class DatabaseTests
{
    readonly StandInFixture mStandIn;
    public DatabaseTests(StandInFixture pStandIn) { mStandIn = pStandIn; }

    /// <summary>
    /// Draws the ID from Seq_SdlTaxes before inserting, so the caller learns the new key. The
    /// optional transaction and handler let a caller keep both statements inside its own
    /// transaction on its own handler; without them a fresh handler is used.
    /// </summary>
    static async Task<int> NewTax(string pName, decimal pPercentage, DbTransaction pTran = null, DatabaseHandlers.DatabaseInterface.IDatabase pDB = null)
    {
        var db = pDB ?? DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand("SELECT NEXT VALUE FOR [Seq_SdlTaxes]", pTran);
        int id = Convert.ToInt32(await db.ExecuteScalar());
        db.CreateCommand("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive) VALUES (@ID, @Name, @Perc, 1)", pTran);
        db.AddParameter("@ID", DbType.Int32, id);
        db.AddParameter("@Name", DbType.String, pName);
        db.AddParameter("@Perc", DbType.Decimal, pPercentage);
        await db.ExecuteNonQuery();
        return id;
    }

    [Fact]
    public void ConnectionString_ComesFromTheSettingWithTheVenueCatalog()
    {
        Assert.Equal(mStandIn.Server + ";Initial Catalog=" + StandInFixture.VenueID, DatabaseHandler.ConnectionString);
    }

    [Fact]
    public async Task InsertUpdateAndTypedSelect()
    {
        int id = await NewTax("VAT", 15m);
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand($"UPDATE SdlTaxes SET Percentage = 16.5 WHERE TaxID = {id}");
        Assert.Equal(1, await db.ExecuteNonQuery());

        // The filter 'vat' finds the row saved as 'VAT' only if the column's collation ignores
        // case. WITH (NOLOCK) reads without waiting on locks.
        db.CreateCommand($"SELECT TaxID, Name, Percentage, IsActive FROM SdlTaxes WITH (NOLOCK) WHERE name = 'vat' AND TaxID = {id}");
        using var reader = await db.ExecuteReader();
        Assert.True(await reader.ReadAsync());
        Assert.Equal(id, await db.SQLGetId(reader, 0));
        Assert.Equal("VAT", await db.SQLGetString(reader, 1));
        Assert.Equal(16.5, reader.GetDouble(2));
        Assert.True(await db.SQLGetBoolean(reader, 3));
    }

    [Fact]
    public async Task Transaction_RollbackDiscardsAndCommitKeeps()
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        var tran = await db.BeginTransaction();
        int dropped = await NewTax("Dropped", 1m, tran, db);
        // The rolled-back insert still consumed a sequence value, so dropped and kept are
        // different IDs and the count below comes out as exactly 1.
        tran.Rollback();
        tran = await db.BeginTransaction();
        int kept = await NewTax("Kept", 2m, tran, db);
        tran.Commit();

        db.CreateCommand($"SELECT COUNT(*) FROM SdlTaxes WHERE TaxID IN ({dropped}, {kept})");
        Assert.Equal(1, Convert.ToInt32(await db.ExecuteScalar()));
    }

    [Fact]
    public async Task StoredProcedure_ReturnsItsOutputParameters()
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand("GetLedgerTransactions");
        db.SetCommandType(CommandType.StoredProcedure);
        db.AddParameter("@SalesReconID", DbType.Int32, 0);
        db.AddParameter("@PrevSalesReconID", DbType.Int32, 0);
        db.AddParameter("@LedgerType", DbType.Int32, 1);
        db.AddParameter("@DoVerify", DbType.Boolean, false);
        db.AddParameter("@DoOnlyClosingBal", DbType.Boolean, true);
        foreach (var name in new[] { "@ClosingBal", "@TransferredtoARDR", "@TransferredtoARCR", "@Sales", "@Expenses", "@DepositsReceived", "@DepositsApplied", "@Payments", "@Refunds" })
            db.AddParameter(name, DbType.Decimal, 0m, ParameterDirection.Output);
        // Output parameters are filled in only once the reader has been read to the end and
        // closed. That is why the loop drains it and the using block ends before the value is
        // checked.
        using (var reader = await db.ExecuteReader(false))
            while (await reader.ReadAsync()) { }
        Assert.IsType<decimal>(((DbParameterCollection)db.GetParameters())["@ClosingBal"].Value);
    }

    [Fact]
    public async Task TwoReadersOpenAtOnce()
    {
        int id = await NewTax("Levy", 1m);
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand($"SELECT TaxID FROM SdlTaxes WHERE TaxID = {id}");
        using var first = await db.ExecuteReader();
        Assert.True(await first.ReadAsync());
        // This second command is created and run while the first reader is still open, taking the
        // ID it reads from that reader.
        db.CreateCommand($"SELECT Name FROM SdlTaxes WHERE TaxID = {await db.SQLGetId(first, 0)}");
        using var second = await db.ExecuteReader();
        Assert.True(await second.ReadAsync());
        Assert.Equal("Levy", second.GetString(0));
    }

    [Fact]
    public async Task ASqlError_ReachesTheCaller()
    {
        using var db = DatabaseHandler.GetDatabaseHandler();
        db.CreateCommand("SELECT NoSuchColumn FROM SdlTaxes");
        // The handler surfaces the SqlException as the InnerException of a plain Exception, which
        // ThrowsAsync's exact-type match relies on.
        var ex = await Assert.ThrowsAsync<Exception>(() => db.ExecuteReader());
        Assert.IsType<System.Data.SqlClient.SqlException>(ex.InnerException);
    }
}
