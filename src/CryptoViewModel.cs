/*
 * Defines the plain data shapes the web service returns as JSON: portfolio totals, a dated value
 * history, per-coin figures and the view of one holding. They carry no behaviour, so the figures
 * in them are worked out where they are filled. The tests pin their meaning with exact values.
 */
using System;
using System.Collections.Generic;

namespace CryptoViewModel
{
    public class MdlPortFolioStats
    {
        public decimal HoldVal { get; set; }
        public decimal HoldPurchased { get; set; }
        public decimal HoldProfit { get; set; }
        /// <summary>
        /// The ratio is a fraction, not a percentage: the tests expect a profit of 150 on 300
        /// purchased to give 0.5.
        /// </summary>
        public decimal HoldProfitperc { get; set; }
        public decimal SoldVal { get; set; }
        public decimal SoldPurchased { get; set; }
        public decimal SoldProfit { get; set; }
        public decimal SoldProfitperc { get; set; }
        /// <summary>
        /// In the tests, 400 is the 300 paid for what is still held plus the 100 paid for what was
        /// sold.
        /// </summary>
        public decimal TotInvested { get; set; }
        public decimal TotProfit { get; set; }
        /// <summary>
        /// In the tests, 175 is 150 plus 25, and 175 / 400 gives 0.4375. Every figure, ratios
        /// included, is 0 when the client has nothing.
        /// </summary>
        public decimal TotProfitperc { get; set; }
    }

    public class MdlPortfolioHistoryList
    {
        public string AsAtDate { get; set; }
        public List<MdlPortfolioHistory> coinHistory { get; set; }
    }

    public class MdlPortfolioHistory
    {
        /// <summary>
        /// The date is sent as a string, so callers sort by its text.
        /// </summary>
        public string valueDate { get; set; }
        public decimal currentValue { get; set; }
        public decimal profit { get; set; }
    }

    public class MdlPortfolioCoinStats
    {
        public string code { get; set; }
        public decimal qnty { get; set; }
        public decimal purchasevalue { get; set; }
        public decimal currentValue { get; set; }
        public decimal profit { get; set; }
    }

    public class MdlCoinTransaction
    {
        public int id { get; set; }
        /// <summary>
        /// In the tests a purchase has 1 and a sale 0.
        /// </summary>
        public int buysell { get; set; }
        public string transdate { get; set; }
        public decimal qnty { get; set; }
        public decimal price { get; set; }
        /// <summary>
        /// For a sale, 1 sold at 125 against 100 paid gives a profit of 25 and a profitperc of
        /// 0.25.
        /// </summary>
        public decimal profit { get; set; }
        public decimal profitperc { get; set; }
    }

    public class MdlCoinView
    {
        /// <summary>
        /// Every member starts filled, so a view with no data serializes as an empty object and
        /// empty lists, not nulls.
        /// </summary>
        public MdlMcap Mcap { get; set; } = new MdlMcap();
        public List<MdlPortfolioHistory> coinHistory { get; set; } = new List<MdlPortfolioHistory>();
        public List<MdlPortfolioHistory> coinPortFolioHistory { get; set; } = new List<MdlPortfolioHistory>();
        public List<MdlCoinTransaction> transactions { get; set; } = new List<MdlCoinTransaction>();
    }

    // The newest market data of the viewed holding's coin.
    public class MdlMcap
    {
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
        public string coinimage { get; set; }
    }
}
