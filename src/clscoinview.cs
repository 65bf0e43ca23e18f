/*
 * Builds the detail view for one holding of one client. The token is turned into a client number,
 * and the holding must appear in that client's history before anything else is read. From one
 * database context it then fills in the newest market snapshot for the holding's coin type, a
 * seven-day price series, the client's grouped valuation history, and a list of the purchase plus
 * each sale. Any exception inside the context is rethrown as an AppException that keeps only the
 * original message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CryptoViewModel;
using CryptoDBModel;

namespace cryptows.classes
{
    public class clsCoinView
    {
        public MdlCoinView CryptoCoinView(string TokenString, string HoldingId)
        {
            int _HoldingId;
            decimal cost = 0;
            string CoinType = string.Empty;
            // A HoldingId that does not parse, or parses to 0, falls back to holding 1, so "abc"
            // and "0" both query holding 1.
            int.TryParse(HoldingId, out _HoldingId);
            if (_HoldingId == 0) _HoldingId = 1;
            // A token whose username is not numeric gives client 0, and the ownership check below
            // then looks for rows of client 0.
            int ClientNo = GetClientNo(TokenString);
            MdlCoinView ret = new MdlCoinView();        
            using (CryptoContext DB = new CryptoContext())
            {
                try
                {
                    // Checking ownership against vwCryptoHistory first ensures no market or
                    // transaction data is read for a holding this client does not have.
                    if (!DB.vwCryptoHistory.Any(h => h.Client == ClientNo && h.id == _HoldingId))
                    {
                        throw new AppException("Holding not found");
                    }
                    // The coin type links the holding to market rows through their id column.
                    CoinType = DB.CryptoHolding.Where(l => l.ID == _HoldingId).Select(l => l.CointType).FirstOrDefault();
                    // Sorting newest-first before FirstOrDefault picks the most recently updated
                    // snapshot for this coin.
                    vwCryptoValueMCap CoinValues = DB.vwCryptoValueMCap.OrderByDescending(cv => cv.last_updated).Where(l => l.id == CoinType).FirstOrDefault();
                    // With no market row, ret.Mcap keeps whatever MdlCoinView gave it on
                    // construction.
                    if(CoinValues!=null)
                    {
                            ret.Mcap.RecId = CoinValues.RecId;
                            ret.Mcap.id = CoinValues.id;
                            ret.Mcap.name = CoinValues.name;
                            ret.Mcap.rank = CoinValues.rank;
                            ret.Mcap.price_usd = CoinValues.price_usd;
                            ret.Mcap.price_btc = CoinValues.price_btc;
                            ret.Mcap.h_volume_usd = CoinValues.h_volume_usd;
                            ret.Mcap.market_cap_usd = CoinValues.market_cap_usd;
                            ret.Mcap.percent_change_1h = CoinValues.percent_change_1h;
                            ret.Mcap.percent_change_24h = CoinValues.percent_change_24h;
                            ret.Mcap.percent_change_7d = CoinValues.percent_change_7d;
                            ret.Mcap.price_aud = CoinValues.price_aud;
                            ret.Mcap.volume_aud = CoinValues.volume_aud;
                            ret.Mcap.market_cap_aud = CoinValues.market_cap_aud;
                            ret.Mcap.valueDate = CoinValues.valueDate;
                            ret.Mcap.coinimage = CoinValues.coinimage;
                    }  
                                      
                    try
                    {
                        // The price series covers seven days back from the server's local clock,
                        // oldest update first, uses the AUD price and always sets profit to 0.
                        ret.coinHistory = (from o in DB.vwCryptoValueMCap
                                        where o.id == CoinType && o.valueDate > DateTime.Now.AddDays(-7)
                                        orderby o.last_updated
                                        select new MdlPortfolioHistory
                                        {
                                            valueDate = o.valueDate.ToString("dd/MM/yyyy HH:mm"),
                                            currentValue = o.price_aud,
                                            profit = 0
                                        }).ToList();
                    }   
                    catch(Exception ex)
                    {
                        throw new AppException(ex.Message);
                    }   
                    try
                    {
                        // History rows are grouped by the svaluedate string, so several rows
                        // sharing a date become one point whose value and profit are the sums of
                        // those rows.
                        ret.coinPortFolioHistory =  (from cl in DB.vwCryptoHistory
                                                        where cl.Client == ClientNo && cl.id == _HoldingId
                                                        orderby cl.svaluedate
                                                        group cl by cl.svaluedate into g
                                                        select new MdlPortfolioHistory {valueDate = g.First().svaluedate, currentValue = g.Sum(c => c.lastvalue), profit = g.Sum(c => c.profit)}).ToList();                                             
                    }   
                    catch (Exception ex)
                    {
                        throw new AppException(ex.Message);
                    }                   
                    // The purchase is recorded as buysell 1 and uses the holding's own ID.
                    MdlCoinTransaction Purchase = (from cl in DB.CryptoHolding
                        where cl.ID == _HoldingId
                        select new MdlCoinTransaction
                        { id = cl.ID,
                        buysell = 1,
                        transdate = cl.DatePurchased.ToString("dd/MM/yyyy HH:mm"),
                        qnty = cl.qnty,
                        price = cl.Price,
                        profit = 0
                        }).FirstOrDefault();
                       ret.transactions.Add(Purchase);
                       // The purchase price per unit becomes the cost basis for every sale below.
                       cost = Purchase.price;
                        
                    
                    // Sales are marked buysell 0 and are added after the purchase, in the order
                    // the query returns them.
                    List<MdlCoinTransaction> SalesList = (from cl in DB.CryptoSales
                        where cl.holdingid == _HoldingId
                        select new MdlCoinTransaction
                        { 
                        id = cl.recid,
                        buysell = 0,
                        transdate = cl.DateSold.ToString("dd/MM/yyyy HH:mm"),
                        qnty = cl.qnty,
                        price = cl.Price,
                        profit = 0
                        }).ToList();
                        foreach(MdlCoinTransaction Sale in SalesList)
                        {
                            // Selling 2 units at 120 against a cost of 100 gives profit
                            // (120-100)*2 = 40 and profitperc 20/100 = 0.2, a fraction rather than
                            // a percent.
                            Sale.profit = (Sale.price - cost) * Sale.qnty;
                            // The guard avoids dividing by zero, so with a cost of 0 profitperc
                            // keeps its default value.
                            if(cost > 0)
                            {
                                Sale.profitperc = (Sale.price - cost)/cost;
                            }
                            
                            ret.transactions.Add(Sale);
                        }
                       
                 
                }
                catch (Exception ex)
                {
                        // This outer catch also rewraps the "Holding not found" AppException,
                        // which keeps the same message.
                        throw new AppException(ex.Message);
                }   
            }
        return ret;
        }

        /// <summary>
        /// The username taken from the token is read as the client number, and 0 is returned when
        /// it is not an integer.
        /// </summary>
        private int GetClientNo(string tokenstring)
        {
            UserService _userService = new UserService();
            string username = _userService.GetUserFromToken(tokenstring);
            int clientNo;            
            int.TryParse(username, out clientNo);
            return clientNo;
        }
    }
}
