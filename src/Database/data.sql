-- Master data of DBEntities: coins, tokens, networks, user roles and the time and counter settings.

INSERT INTO tblM_Coin (CoinID, ChainName, ParentName, Symbol, Network, isHaveToken, isActive, isAvailable, ImageURL, NetworkFee, FireblocksID) VALUES
    ('BTC', 'Bitcoin', 'Bitcoin', 'BTC', 'BTC', 0, 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/btc.png', 0.0001, 'BTC'),
    ('ETH', 'Ethereum', 'Ethereum', 'ETH', 'ERC20', 1, 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/eth.png', 0.001, 'ETH'),
    ('BNB', 'Binance', 'BNB Smart Chain', 'BNB', 'BEP20', 1, 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/bnb.png', 0.0005, 'BNB_BSC'),
    ('TRX', 'Tron', 'Tron', 'TRX', 'TRC20', 1, 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/trx.png', 1, 'TRX'),
    ('SOL', 'Solana', 'Solana', 'SOL', 'SOL', 1, 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/sol.png', 0.000005, 'SOL'),
    ('MATIC', 'Polygon', 'Polygon', 'MATIC', 'POLYGON', 1, 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/matic.png', 0.01, 'MATIC_POLYGON'),
    ('ADA', 'Cardano', 'Cardano', 'ADA', 'CARDANO', 1, 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/ada.png', 0.2, 'ADA');

INSERT INTO tblM_Coin_ETH_Token (TokenID, Name, Symbol, Coin, Type, Address, isActive, isAvailable, ImageURL, NetworkFee, FireblocksID) VALUES
    ('ETH_USDT', 'Tether USD', 'USDT', 'ETH', 'ERC20', '0xdAC17F958D2ee523a2206206994597C13D831ec7', 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/usdt.png', 5, 'USDT_ERC20'),
    ('ETH_USDC', 'USD Coin', 'USDC', 'ETH', 'ERC20', '0xA0b86991c6218b36c1d19D4a2e9Eb0cE3606eB48', 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/usdc.png', 5, 'USDC');

INSERT INTO tblM_Coin_BSC_Token (TokenID, Name, Symbol, Coin, Type, Address, isActive, isAvailable, ImageURL, NetworkFee, FireblocksID) VALUES
    ('BSC_USDT', 'Tether USD', 'USDT', 'BNB', 'BEP20', '0x55d398326f99059fF775485246999027B3197955', 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/usdt.png', 0.5, 'USDT_BSC'),
    ('BSC_USDC', 'USD Coin', 'USDC', 'BNB', 'BEP20', '0x8AC76a51cc950d9822D68b83fE1Ad97B32Cd580d', 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/usdc.png', 0.5, 'USDC_BSC');

INSERT INTO tblM_Coin_TRON_Token (TokenID, Name, Symbol, Coin, Type, Address, isActive, isAvailable, ImageURL, NetworkFee, FireblocksID) VALUES
    ('TRON_USDT', 'Tether USD', 'USDT', 'TRX', 'TRC20', 'TR7NHqjeKQxGTCi8q8ZY4pL8otSzgjLj6t', 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/usdt.png', 1, 'TRX_USDT_S2UZ');

INSERT INTO tblM_Coin_SOL_Token (TokenID, Name, Symbol, Coin, Type, Address, isActive, isAvailable, ImageURL, NetworkFee, FireblocksID) VALUES
    ('SOL_USDT', 'Tether USD', 'USDT', 'SOL', 'SOL', 'Es9vMFrzaCERmJfrF4H2FYD4KCoNkY11McCe8BenwNYB', 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/usdt.png', 0.5, 'SOL_USDT_EWAY'),
    ('SOL_USDC', 'USD Coin', 'USDC', 'SOL', 'SOL', 'EPjFWdd5AufqSSqgXZGoAyDmyK2xsKDqfmiNcV3TzWsJ', 1, 1, 'https://img.cryptoicons.example/cryptocurrency/icon/usdc.png', 0.5, 'SOL_USDC_PTHX');

INSERT INTO tblM_Coin_POLYGON_Token (TokenID, Name, Symbol, Coin, Type, Address, isActive, ImageURL, NetworkFee) VALUES
    ('POLYGON_USDT', 'Tether USD', 'USDT', 'MATIC', 'POLYGON', '0xc2132D05D31c914a87C6611C10748AEb04B58e8F', 1, 'https://img.cryptoicons.example/cryptocurrency/icon/usdt.png', 0.1),
    ('POLYGON_USDC', 'USD Coin', 'USDC', 'MATIC', 'POLYGON', '0x3c499c542cEF5E3811e1192ce70d8cC03d5c3359', 1, 'https://img.cryptoicons.example/cryptocurrency/icon/usdc.png', 0.1);

INSERT INTO tblM_Coin_CARDANO_Token (TokenID, Name, Symbol, Coin, Type, Address, isActive, ImageURL, NetworkFee) VALUES
    ('CARDANO_USDT', 'Tether USD', 'USDT', 'ADA', 'CARDANO', 'USDT-CARDANO', 1, 'https://img.cryptoicons.example/cryptocurrency/icon/usdt.png', 1);

INSERT INTO tblM_Network (NetworkID, Network, isActive, isAvailable) VALUES
    (1, 'BTC', 1, 1),
    (2, 'ERC20', 1, 1),
    (3, 'BEP20', 1, 1),
    (4, 'TRC20', 1, 1),
    (5, 'SOL', 1, 1),
    (6, 'POLYGON', 1, 1),
    (7, 'CARDANO', 1, 1);

INSERT INTO tblM_User_Role (RoleID, Role, Description, isActive) VALUES
    ('OWNER', 'Owner', 'Company owner: creates and approves transfers and withdrawals', 1),
    ('ADMIN', 'Admin', 'Company administrator: creates and approves transfers and withdrawals', 1),
    ('APPROVER', 'Approver', 'Approves transfers and withdrawals', 1),
    ('SIGNER', 'Signer', 'Creates withdrawals', 1);

INSERT INTO tblM_Setting_Time (ID, Name, Value) VALUES
    (1, 'Address Freeze Time', 60),
    (2, 'Dynamic Address Transaction Time', 60),
    (3, 'Default Commission', 0.5);

INSERT INTO tblM_Setting_Counter (ID, Value) VALUES
    (1, 0),
    (2, 0),
    (3, 0),
    (4, 0),
    (5, 0),
    (6, 0),
    (7, 0),
    (8, 0);
