/*
 * Builds portfolio figures for the client named by a token: an overall profit summary, a per-day
 * value history and per-coin totals. Each public method first turns the token into a client number
 * through GetClientNo, then opens its own CryptoContext and disposes it before returning. No state
 * is shared between calls. Query failures inside each try block are rethrown as AppException
 * carrying only the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CryptoDBModel;
using CryptoViewModel;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

using Microsoft.Extensions.Options;


namespace cryptows.classes {
        public class clsCrypto {

        /// <summary>
        /// Held figures come from vwCryptoValue by client number, while sold and invested figures
        /// come from CryptoHolding by account number. For example, qnty 2, Price 100 and
        /// latestvalue 150 give HoldVal 300, HoldPurchased 200, HoldProfit 100 and HoldProfitperc
        /// 0.5, a ratio rather than a percentage.
        /// </summary>
        public MdlPortFolioStats _portfolioOverview(string TokenString)
        {
                int ClientNo = GetClientNo(TokenString);
                MdlPortFolioStats _portfolio = new MdlPortFolioStats();
                using (var _db = new CryptoContext()) {
                // FirstOrDefault gives 0 when the client has no accMaster row, so the holding
                // queries below then match account 0.
                var Accno = GetAccno(ClientNo, _db);
                        try {
                                _portfolio.HoldVal = (from i in _db.vwCryptoValue 
                                                        where i.Client == ClientNo
                                                        select (i.qnty * i.latestvalue)).Sum();
                                                        
                                _portfolio.HoldPurchased = (from i in _db.vwCryptoValue 
                                                        where i.Client == ClientNo
                                                        select (i.qnty * i.Price)).Sum();
                                _portfolio.HoldProfit = _portfolio.HoldVal - _portfolio.HoldPurchased;
                                // The guard avoids dividing by zero; with nothing purchased the
                                // percentage keeps its default value.
                                if (_portfolio.HoldPurchased > 0) {
                                _portfolio.HoldProfitperc = _portfolio.HoldProfit / _portfolio.HoldPurchased;
                                } 
                        }
                        catch (System.Exception e)
                        {
                               throw new AppException(e.Message);
                        }
                        // Each sale pairs its proceeds (sold quantity times sale price) with the
                        // cost of that same quantity at the holding's purchase price, so partial
                        // sales are costed correctly.
                        var sales = from t1 in _db.CryptoHolding
                                join t2 in _db.CryptoSales on t1.ID equals t2.holdingid
                                where t1.AccNo ==Accno && t2.qnty > 0
                                select new { sold = (t2.qnty * t2.Price), boughtfor = (t2.qnty * t1.Price) };
                        // The sales query is not materialised, so each Sum runs as a separate
                        // database query.
                        _portfolio.SoldVal = sales.Select(t => t.sold).Sum();
                        _portfolio.SoldPurchased = sales.Select(t => t.boughtfor).Sum();
                         _portfolio.SoldProfit = _portfolio.SoldVal -_portfolio.SoldPurchased;
                        if (_portfolio.SoldPurchased > 0) {
                                _portfolio.SoldProfitperc = _portfolio.SoldProfit / _portfolio.SoldPurchased;
                                } 
                        _portfolio.TotInvested = (from i in _db.CryptoHolding 
                                                        where i.AccNo == Accno
                                                        select (i.qnty * i.Price)).Sum();
                        // Total profit adds unrealised profit on current holdings to realised
                        // profit on sales.
                        _portfolio.TotProfit = _portfolio.HoldProfit + _portfolio.SoldProfit;
                        if (_portfolio.TotInvested > 0) {
                                _portfolio.TotProfitperc = _portfolio.TotProfit / _portfolio.TotInvested;
                        } 

                               
                }
                return _portfolio;
        }
        //Get History to display on portfolio summary page
        public MdlPortfolioHistoryList _portfolioHistory(string tokenString, int NoDays) {
                var ClientNo = GetClientNo(tokenString);
                MdlPortfolioHistoryList portfolioHistory = new MdlPortfolioHistoryList();
                portfolioHistory.AsAtDate = "";
                using (var _db = new CryptoContext()) {
                try {
                        portfolioHistory.coinHistory = _db.vwCryptoHistory.Where(l => l.Client == ClientNo && l.ValueDate > DateTime.Now.AddDays(NoDays*-1))
                                .GroupBy(l => l.svaluedate)
                                        .Select(cl => new MdlPortfolioHistory {
                                                valueDate = cl.First().svaluedate, 
                                                currentValue = cl.Sum(c => c.lastvalue),
                                                profit = cl.Sum(c => c.profit)             
                                        }).ToList();
                        
                        
                }
                catch (System.Exception e)
                {
                        throw new AppException(e.Message);
                }
                }



                return portfolioHistory;
        }
        /// <summary>
        /// Groups the client's value rows by coin Code and sums quantity, purchase value, current
        /// value and profit. Each total is rounded to three decimals, and profit is current value
        /// minus purchase cost per row.
        /// </summary>
        public IEnumerable<MdlPortfolioCoinStats> _portfolioCoinStats(string tokenString)
        {
                var ClientNo = GetClientNo(tokenString);
                List<MdlPortfolioCoinStats> portfolioStats;
                using (var _db = new CryptoContext()) {
                try {
                        portfolioStats = _db.vwCryptoValue.Where(l => l.Client == ClientNo)
                                .GroupBy(l => l.Code)
                                        .Select(cl => new MdlPortfolioCoinStats {
                                                code = cl.First().Code, 
                                                qnty = cl.Sum(c => c.qnty),
                                                purchasevalue = Math.Round( cl.Sum(c => c.qnty*c.Price),3),
                                                currentValue = Math.Round( cl.Sum(c => c.qnty * c.latestvalue),3),               
                                                profit = Math.Round( cl.Sum(c => (c.qnty * c.latestvalue)-(c.qnty * c.Price)),3) 
                                        }).ToList();
                        
                        
                }
                catch (System.Exception e)
                {
                        throw new AppException(e.Message);
                }
                }
                return portfolioStats;
        }



        /// <summary>
        /// Needs an open context from the caller; the first matching account number is used when a
        /// client has several.
        /// </summary>
        private int GetAccno(int ClientNo,CryptoContext _db)
        {
               return _db.accMaster.Where(l => l.Client == ClientNo).Select(l => l.AccNo).FirstOrDefault();
        }
        
        
        /// <summary>
        /// The user string from the token is parsed as the client number. If TryParse fails,
        /// ClientNo is set to 0 and the queries then run for client 0.
        /// </summary>
        private int GetClientNo(string tokenstring) {
              var ClientNo = 0;
              UserService us = new UserService();
              var _user =  us.GetUserFromToken(tokenstring);
              Int32.TryParse(_user,out ClientNo);

               return ClientNo;
        }
     
    }
}
