/*
 * Runs the web service in memory against a fresh SQLite file per test. Each test seeds the data
 * and sends GET requests with a signed bearer token. The constructor sets the secret and database
 * variables before anything reads them, builds the schema and seeds rows. Tests check exact
 * figures traced from those rows, check a 400 for another client's holding, and check zero figures
 * for bad or empty tokens.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using CryptoDBModel;
using CryptoViewModel;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace cryptows.Tests
{
    // The four jobs through the web service, on a SQLite file made from schema.sql. Client 1 (account
    // 10) bought 2 BTC at 100 (holding 1, 1 sold at 125) and 20 ETH at 10; client 2 (account 20)
    // bought 1 BTC at 120 (holding 3). BTC was 50, 130 and 160 30, 3 and 1 days ago; ETH 14.5 a day ago.
    public class JobTests : IDisposable
    {
        /// <summary>
        /// The service reads this secret from CRYPTOWS_SECRET. HMAC-SHA256 signing in
        /// Microsoft.IdentityModel rejects keys shorter than 256 bits, hence its length.
        /// </summary>
        const string Secret = "the test secret, thirty-two characters or more";
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own host and database.
        /// </summary>
        readonly WebApplicationFactory<Program> factory = new WebApplicationFactory<Program>();

        public JobTests()
        {
            Environment.SetEnvironmentVariable("CRYPTOWS_SECRET", Secret);
            // A new temp file per test gives an empty database. It must be set before the context
            // is made just below, because OnConfiguring reads it.
            Environment.SetEnvironmentVariable("CRYPTOWS_DB", "Data Source=" + Path.GetTempFileName());
            var now = DateTime.Now;
            using var db = new CryptoContext();
            // schema.sql must sit in the working directory; it creates the tables, the views and
            // CryptoMarketData.
            db.Database.ExecuteSqlRaw(File.ReadAllText("schema.sql"));
            db.accMaster.AddRange(new accMaster { AccNo = 10, Client = 1 }, new accMaster { AccNo = 20, Client = 2 });
            db.CryptoHolding.AddRange(
                new CryptoHolding { ID = 1, AccNo = 10, CointType = "BTC", qnty = 2, Price = 100, DatePurchased = now.AddDays(-40) },
                new CryptoHolding { ID = 2, AccNo = 10, CointType = "ETH", qnty = 20, Price = 10, DatePurchased = now.AddDays(-40) },
                new CryptoHolding { ID = 3, AccNo = 20, CointType = "BTC", qnty = 1, Price = 120, DatePurchased = now.AddDays(-40) });
            db.CryptoSales.Add(new CryptoSales { recid = 1, holdingid = 1, qnty = 1, Price = 125, DateSold = now.AddDays(-2) });
            db.SaveChanges();
            foreach (var (coin, price, days) in new[] { ("BTC", 50m, -30), ("BTC", 130m, -3), ("BTC", 160m, -1), ("ETH", 14.5m, -1) })
            {
                // CryptoMarketData has no entity class, so rows go in as raw SQL, and ExecuteSql
                // sends the interpolated values as parameters.
                db.Database.ExecuteSql($"INSERT INTO CryptoMarketData (id, name, price_aud, valueDate, last_updated) VALUES ({coin}, {coin}, {price}, {now.AddDays(days)}, {now.AddDays(days)})");
            }
        }

        public void Dispose() => factory.Dispose();

        /// <summary>
        /// A null client gives an empty token, so the request carries only "Bearer ". The client
        /// number travels in the unique_name claim.
        /// </summary>
        static string Token(string client, string secret = Secret) => client == null ? "" : new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            claims: new[] { new Claim(JwtRegisteredClaimNames.UniqueName, client) },
            expires: DateTime.UtcNow.AddHours(1),
            signingCredentials: new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secret)), SecurityAlgorithms.HmacSha256)));

        Task<HttpResponseMessage> Get(string url, string token)
        {
            var client = factory.CreateClient();
            // TryAddWithoutValidation lets the header go out even when the token is empty.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + token);
            return client.GetAsync(url);
        }

        async Task<T> Get<T>(string url, string token = null) =>
            await (await Get(url, token ?? Token("1"))).EnsureSuccessStatusCode().Content.ReadFromJsonAsync<T>();

        static decimal[] Figures(MdlPortFolioStats s) => new[] { s.HoldVal, s.HoldPurchased, s.HoldProfit, s.HoldProfitperc,
            s.SoldVal, s.SoldPurchased, s.SoldProfit, s.SoldProfitperc, s.TotInvested, s.TotProfit, s.TotProfitperc };

        [Fact]
        public async Task OverviewSumsHeldSoldAndTotal()
        {
            var stats = await Get<MdlPortFolioStats>("/api/portfolio/overview");
            // Held: 1 BTC at 160 plus 20 ETH at 14.5 is 450, against 100 + 200 = 300 paid, giving
            // 150 and 0.5. Sold: 1 at 125 against 100 paid, giving 25 and 0.25.
            Assert.Equal(new[] { 450m, 300m, 150m, 0.5m, 125m, 100m, 25m, 0.25m, 400m, 175m, 0.4375m }, Figures(stats));
        }

        [Fact]
        public async Task HistorySumsTheClientsHoldingsPerDateInsideTheDays()
        {
            // Seven days take the snapshots from 3 days and 1 day ago but not the one from 30 days
            // ago.
            var history = (await Get<MdlPortfolioHistoryList>("/api/portfolio/history/7")).coinHistory.OrderBy(h => h.valueDate).ToList();
            // Three days ago only BTC has a price, so 1 at 130 against 100 paid gives 130 and 30.
            // A day ago, 160 plus ETH's 290 gives 450, and 450 - 300 gives 150.
            Assert.Equal(new[] { 130m, 450m }, history.Select(h => h.currentValue));
            Assert.Equal(new[] { 30m, 150m }, history.Select(h => h.profit));
        }

        [Fact]
        public async Task CoinStatsGivePerCoinFiguresOfWhatIsHeld()
        {
            var coins = (await Get<List<MdlPortfolioCoinStats>>("/api/portfolio/coins")).OrderBy(c => c.code).ToList();
            Assert.Equal(new[] { "BTC", "ETH" }, coins.Select(c => c.code));
            Assert.Equal(new[] { 1m, 100m, 160m, 60m }, new[] { coins[0].qnty, coins[0].purchasevalue, coins[0].currentValue, coins[0].profit });
            // ETH: 20 at 10 paid 200; 20 at 14.5 is 290 now, a profit of 90.
            Assert.Equal(new[] { 20m, 200m, 290m, 90m }, new[] { coins[1].qnty, coins[1].purchasevalue, coins[1].currentValue, coins[1].profit });
        }

        [Fact]
        public async Task CoinViewShowsMarketDataHistoryAndTransactions()
        {
            var view = await Get<MdlCoinView>("/api/coinview?holdingId=1");
            Assert.Equal(160m, view.Mcap.price_aud);
            Assert.Equal(new[] { 130m, 160m }, view.coinHistory.Select(h => h.currentValue));
            Assert.Equal(new[] { 50m, 130m, 160m }, view.coinPortFolioHistory.Select(h => h.currentValue));
            // Each of BTC's three prices is set against the 100 paid: 50 gives -50, 130 gives 30
            // and 160 gives 60.
            Assert.Equal(new[] { -50m, 30m, 60m }, view.coinPortFolioHistory.Select(h => h.profit));
            var buy = view.transactions[0];
            var sale = view.transactions[1];
            Assert.Equal((1, 1, 2m, 100m), (buy.buysell, buy.id, buy.qnty, buy.price));
            Assert.Equal((0, 1m, 125m, 25m, 0.25m), (sale.buysell, sale.qnty, sale.price, sale.profit, sale.profitperc));
            // Without a holding id the view falls back to holding 1.
            Assert.Equal(2, (await Get<MdlCoinView>("/api/coinview")).transactions.Count);
        }

        [Fact]
        public async Task AnotherClientsHoldingIsNotFound()
        {
            // Holding 3 belongs to client 2, so client 1's request reaches the middleware's 400
            // path.
            var response = await Get("/api/coinview?holdingId=3", Token("1"));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Holding not found", (await response.Content.ReadFromJsonAsync<Dictionary<string, string>>())["message"]);
        }

        [Theory]
        [InlineData("1", "another secret, thirty-two characters or more")]
        [InlineData(null, Secret)]
        [InlineData("3", Secret)]
        public async Task WrongOrEmptyTokenOrEmptyClientSeesNothingWithRatiosAtZero(string client, string secret)
        {
            var stats = await Get<MdlPortFolioStats>("/api/portfolio/overview", Token(client, secret));
            // The requests still succeed, so each ratio comes out as 0 rather than failing on
            // nothing invested.
            Assert.All(Figures(stats), figure => Assert.Equal(0m, figure));
        }
    }
}
