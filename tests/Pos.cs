/*
 * Shared xUnit collection fixture for the pos tests. Its constructor reloads the database with the
 * start script, clears the SQL connection pools and hosts the API in memory. Tests call the API
 * with Get and Post, and they read or change tables directly with Sql and Scalar. Item and Order
 * build the anonymous bodies the API binds. Tests run one at a time across the whole assembly
 * because they all share one database.
 */
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The database loaded afresh (stubs/start-db.sh) and the API started through its Program.</summary>
public class Pos : IDisposable
{
    /// <summary>
    /// Goes four directories up from the test binaries to the folder that holds stubs/, which every
    /// script needs as its working directory.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    public const string Connection = "Server=127.0.0.1,1433;Database=pos;User ID=pos;Password=pos";
    readonly WebApplicationFactory<Program> api;
    public HttpClient Http { get; }

    public Pos()
    {
        // Run blocks until the script exits and throws on a non-zero exit, so the API only starts
        // once the database load has succeeded.
        Run("bash", "stubs/start-db.sh");
        // Drops pooled connections opened before the reload, so no later query reuses one of them.
        SqlConnection.ClearAllPools();
        api = new WebApplicationFactory<Program>();
        Http = api.CreateClient();
    }

    public static void Run(string file, string args)
    {
        // Standard output is redirected and read to its end before WaitForExit, so a chatty script
        // cannot stall on a full pipe.
        var p = Process.Start(new ProcessStartInfo(file, args) { WorkingDirectory = Root, RedirectStandardOutput = true });
        p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0) throw new Exception(file + " " + args + " failed");
    }

    public static DataTable Sql(string sql, params (string, object)[] ps)
    {
        using var con = new SqlConnection(Connection);
        var da = new SqlDataAdapter(sql, con);
        foreach (var (n, v) in ps) da.SelectCommand.Parameters.AddWithValue(n, v);
        var t = new DataTable();
        da.Fill(t);
        return t;
    }

    public static object Scalar(string sql, params (string, object)[] ps)
    {
        var t = Sql(sql, ps);
        // Returns null when no row comes back; a database null in the first cell is returned as
        // DBNull.
        return t.Rows.Count == 0 ? null : t.Rows[0][0];
    }

    public JsonNode Get(string url) => JsonNode.Parse(Http.GetStringAsync("api/" + url).Result);

    /// <summary>
    /// Unlike Get, this parses the reply body whatever its HTTP status.
    /// </summary>
    public JsonNode Post(string url, object body) =>
        JsonNode.Parse(Http.PostAsJsonAsync("api/" + url, body).Result.Content.ReadAsStringAsync().Result);

    /// <summary>The item groups of a Pizza (item 5) ordered Large (variant 1, 50 more).</summary>
    public static readonly object Large = new[] { new { variants = new[] { new { variantcode = "1", variantname = "Large", rate = "50", Qty = 1.0 } } } };

    public static object Item(int sn, string code, string qty, double rate, string stru, string grp, string disc = null, string name = null, object variants = null) =>
        new { SN = sn, itemcode = code, itemqty = qty, itemrate = rate, itemtaxstru = stru, groupcode = grp, itemdisc = disc, Extra1 = name, itemgroups = variants };

    public static object Order(string pos, string tbl, object[] items, string card = null) =>
        new { propertyid = 1, pos, tbl, cvr = "2", stw = "S1", uid = "S1", cardNo = card, item = items };

    public void Dispose() => api.Dispose();
}

[CollectionDefinition("pos")]
public class PosCollection : ICollectionFixture<Pos> { }
