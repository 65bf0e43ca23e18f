/*
 * Maps the portfolio database for Entity Framework Core over SQLite. It covers three tables
 * (holdings, sales and accounts) and three read-only views that combine them with market data.
 * Accounts tie an account number to a client, holdings point at an account through AccNo, and
 * sales point at a holding through holdingid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace CryptoDBModel
{
    // The client's portfolio database: SQLite, made from schema.sql; CRYPTOWS_DB holds its
    // connection string.
    public class CryptoContext : DbContext
    {
        public DbSet<CryptoHolding> CryptoHolding { get; set; }
        public DbSet<CryptoSales> CryptoSales { get; set; }
        public DbSet<accMaster> accMaster { get; set; }
        public DbSet<vwCryptoValue> vwCryptoValue { get; set; }
        public DbSet<vwCryptoHistory> vwCryptoHistory { get; set; }
        public DbSet<vwCryptoValueMCap> vwCryptoValueMCap { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The variable is read whenever a context is configured, so setting it before making a
            // context points that context at another file. Without it, the context uses crypto.db
            // in the working directory.
            optionsBuilder.UseSqlite(Environment.GetEnvironmentVariable("CRYPTOWS_DB") ?? "Data Source=crypto.db");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // HasNoKey makes these two views query-only: EF Core can read their rows but cannot
            // track, update or save them.
            modelBuilder.Entity<vwCryptoValue>().HasNoKey().ToView("vwCryptoValue");
            modelBuilder.Entity<vwCryptoHistory>().HasNoKey().ToView("vwCryptoHistory");
            // This view keeps a key, taken from the [Key] on RecId, so unlike the other two views
            // it is not marked keyless.
            modelBuilder.Entity<vwCryptoValueMCap>().ToView("vwCryptoValueMCap");
        }
    }

    public class CryptoHolding
    {
        /// <summary>
        /// ID is the key by EF Core's naming convention, and CryptoSales.holdingid refers to it.
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// AccNo links the holding to accMaster, which gives the owning client.
        /// </summary>
        public int AccNo { get; set; }
        public string CointType { get; set; }
        /// <summary>
        /// qnty is the quantity bought and Price the unit price paid, so 2 at 100 cost 200.
        /// </summary>
        public decimal qnty { get; set; }
        public decimal Price { get; set; }
        public DateTime DatePurchased { get; set; }
    }

    public class CryptoSales
    {
        /// <summary>
        /// The attribute is needed because recid does not fit EF Core's Id or class-name-Id key
        /// convention.
        /// </summary>
        [Key]
        public int recid { get; set; }
        /// <summary>
        /// Several sales can share a holding; in the tests, selling 1 of holding 1's 2 BTC leaves 1
        /// held.
        /// </summary>
        public int holdingid { get; set; }
        public decimal qnty { get; set; }
        public decimal Price { get; set; }
        public DateTime DateSold { get; set; }
    }

    public class accMaster
    {
        /// <summary>
        /// Tokens name a client, and this table gives that client's accounts; in the tests, client
        /// 1 owns account 10.
        /// </summary>
        [Key]
        public int AccNo { get; set; }
        public int Client { get; set; }
    }

    // A row per holding still held, valued at its coin's newest price.
    public class vwCryptoValue
    {
        public int Client { get; set; }
        public string Code { get; set; }
        public decimal qnty { get; set; }
        public decimal Price { get; set; }
        public decimal latestvalue { get; set; }
    }

    // A row per holding per market-data snapshot of its coin.
    public class vwCryptoHistory
    {
        public int Client { get; set; }
        public int id { get; set; }
        public DateTime ValueDate { get; set; }
        public string svaluedate { get; set; }
        public decimal lastvalue { get; set; }
        public decimal profit { get; set; }
    }

    // A market-data snapshot: one coin at one update.
    public class vwCryptoValueMCap
    {
        /// <summary>
        /// This key is why OnModelCreating leaves the view keyed.
        /// </summary>
        [Key]
        public int RecId { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public int rank { get; set; }
        public decimal price_usd { get; set; }
        public decimal price_btc { get; set; }
        public decimal h_volume_usd { get; set; }
        public decimal market_cap_usd { get; set; }
        public decimal percent_change_1h { get; set; }
        public decimal percent_change_24h { get; set; }
        public decimal percent_change_7d { get; set; }
        public decimal price_aud { get; set; }
        public decimal volume_aud { get; set; }
        public decimal market_cap_aud { get; set; }
        public DateTime valueDate { get; set; }
        public DateTime last_updated { get; set; }
        public string coinimage { get; set; }
    }
}
