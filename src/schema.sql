-- The cryptows database (SQLite): sqlite3 crypto.db < src/schema.sql
-- Dates are text, yyyy-MM-dd HH:mm:ss.

CREATE TABLE accMaster (
    AccNo INTEGER PRIMARY KEY,
    Client INTEGER NOT NULL
);

CREATE TABLE CryptoHolding (
    ID INTEGER PRIMARY KEY,
    AccNo INTEGER NOT NULL,
    CointType TEXT NOT NULL,
    qnty NUMERIC NOT NULL,
    Price NUMERIC NOT NULL,
    DatePurchased TEXT NOT NULL
);

CREATE TABLE CryptoSales (
    recid INTEGER PRIMARY KEY,
    holdingid INTEGER NOT NULL,
    qnty NUMERIC NOT NULL,
    Price NUMERIC NOT NULL,
    DateSold TEXT NOT NULL
);

-- Market data: a row per coin per update; id is the coin's code, as in CryptoHolding.CointType.
CREATE TABLE CryptoMarketData (
    RecId INTEGER PRIMARY KEY,
    id TEXT NOT NULL,
    name TEXT NOT NULL,
    rank INTEGER NOT NULL DEFAULT 0,
    price_usd NUMERIC NOT NULL DEFAULT 0,
    price_btc NUMERIC NOT NULL DEFAULT 0,
    h_volume_usd NUMERIC NOT NULL DEFAULT 0,
    market_cap_usd NUMERIC NOT NULL DEFAULT 0,
    percent_change_1h NUMERIC NOT NULL DEFAULT 0,
    percent_change_24h NUMERIC NOT NULL DEFAULT 0,
    percent_change_7d NUMERIC NOT NULL DEFAULT 0,
    price_aud NUMERIC NOT NULL,
    volume_aud NUMERIC NOT NULL DEFAULT 0,
    market_cap_aud NUMERIC NOT NULL DEFAULT 0,
    valueDate TEXT NOT NULL,
    last_updated TEXT NOT NULL,
    coinimage TEXT
);

CREATE VIEW vwCryptoValueMCap AS SELECT * FROM CryptoMarketData;

-- Quantity held: bought less sold on the holding.
CREATE VIEW vwCryptoHeld AS
SELECT h.ID, a.Client, h.CointType, h.Price,
       h.qnty - IFNULL((SELECT SUM(s.qnty) FROM CryptoSales s WHERE s.holdingid = h.ID), 0) AS held
FROM CryptoHolding h JOIN accMaster a ON a.AccNo = h.AccNo;

-- A row per holding still held, valued at its coin's newest price_aud (0 without market data).
CREATE VIEW vwCryptoValue AS
SELECT Client, CointType AS Code, held AS qnty, Price,
       IFNULL((SELECT m.price_aud FROM CryptoMarketData m WHERE m.id = CointType ORDER BY m.last_updated DESC LIMIT 1), 0) AS latestvalue
FROM vwCryptoHeld WHERE held > 0;

-- A row per holding per market-data snapshot of its coin.
CREATE VIEW vwCryptoHistory AS
SELECT v.Client, v.ID AS id, m.valueDate AS ValueDate, strftime('%Y-%m-%d %H:%M', m.valueDate) AS svaluedate,
       v.held * m.price_aud AS lastvalue, v.held * (m.price_aud - v.Price) AS profit
FROM vwCryptoHeld v JOIN CryptoMarketData m ON m.id = v.CointType;
