-- WebAdmin database of eBuzz: settings, plug-ins, channels, managers, users, subscriptions,
-- templates and the message log, with the procedures the back end calls and its seed data.
-- Reloading drops and recreates the database.
DROP DATABASE IF EXISTS WebAdmin;
CREATE DATABASE WebAdmin;
USE WebAdmin;

CREATE TABLE tblApplicationParams (
    sParamName VARCHAR(100) PRIMARY KEY,
    sParamValue VARCHAR(500) NOT NULL
);

CREATE TABLE tblMsgConfigParams (
    sParamName VARCHAR(100) PRIMARY KEY,
    sParamValue VARCHAR(500) NOT NULL
);

CREATE TABLE tblInstants (
    sInstantsName VARCHAR(50) PRIMARY KEY,
    dtStartTime DATETIME NOT NULL,
    dtLastRefresh DATETIME NOT NULL
);

CREATE TABLE tblMessageCategory (
    nMsgCatId INT PRIMARY KEY,
    sMsgCatCode VARCHAR(50) NOT NULL UNIQUE,
    sAssemblyFileName VARCHAR(200) NOT NULL,
    sAssemblyClassName VARCHAR(200) NOT NULL,
    bOdinDependent TINYINT(1) NOT NULL,
    bSystemMsgCat TINYINT(1) NOT NULL,
    bActive TINYINT(1) NOT NULL,
    sFormaterText VARCHAR(500) NOT NULL,
    sSMSVendor VARCHAR(50) NOT NULL,
    nTradeMsgType TINYINT UNSIGNED NOT NULL,
    dtUpdated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
);

CREATE TABLE tblProductType (
    sDefaultProductType VARCHAR(20) PRIMARY KEY,
    sDescription VARCHAR(100) NOT NULL
);

-- nDeliveryAddressIndex: the slot of UserDetails.DeliveryAddresses the channel delivers to
-- (0 manager IP, 1 mobile, 2 e-mail, 3 device id); NULL for a channel without one.
CREATE TABLE tblChannel (
    nChannelId INT PRIMARY KEY,
    sChannelName VARCHAR(50) NOT NULL,
    sChannelDesc VARCHAR(200) NOT NULL,
    bActive TINYINT(1) NOT NULL,
    bInBound TINYINT(1) NOT NULL,
    sAssemblyFileName VARCHAR(200) NOT NULL,
    sAssemblyClassName VARCHAR(200) NOT NULL,
    nDeliveryAddressIndex INT NULL
);

CREATE TABLE tblGateway (
    nGatewayId INT PRIMARY KEY,
    nChannelId INT NOT NULL,
    sGatewayName VARCHAR(50) NOT NULL,
    sGatewayDesc VARCHAR(200) NOT NULL,
    sGatewayParameters VARCHAR(1000) NOT NULL,
    bActive TINYINT(1) NOT NULL,
    sAssemblyFileName VARCHAR(200) NOT NULL,
    sAssemblyClassName VARCHAR(200) NOT NULL
);

-- sDBPassword is stored as CommonMethods.DecryptPassword reads it.
CREATE TABLE tblOdinManager (
    sManagerIP VARCHAR(50) PRIMARY KEY,
    sDBIP VARCHAR(100) NOT NULL,
    sDBName VARCHAR(100) NOT NULL,
    sDBLoginId VARCHAR(100) NOT NULL,
    sDBPassword VARCHAR(200) NOT NULL,
    sActive CHAR(1) NOT NULL
);

CREATE TABLE tblUserCategory (
    nCategoryId SMALLINT PRIMARY KEY,
    sCategoryName VARCHAR(100) NOT NULL
);

CREATE TABLE tblUserStatus (
    nStatusId INT PRIMARY KEY,
    sStatusName VARCHAR(100) NOT NULL
);

-- sMobileNo and sEmail are stored as CommonMethods.Compress stores them.
CREATE TABLE tblUser (
    nWAUserId INT PRIMARY KEY,
    sLoginUserId VARCHAR(50) NOT NULL,
    sLoginGroupId VARCHAR(50) NULL,
    sODINGroupId VARCHAR(50) NULL,
    nCategoryId SMALLINT NOT NULL,
    nStatus TINYINT UNSIGNED NOT NULL,
    sManagerIP VARCHAR(50) NULL,
    sMobileNo VARBINARY(512) NULL,
    sEmail VARBINARY(512) NULL,
    sDeviceId VARCHAR(200) NULL,
    nOnlineStatus INT NOT NULL,
    sFName VARCHAR(100) NULL,
    sLName VARCHAR(100) NULL,
    dtUpdated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
);

CREATE TABLE tblUserSubscription (
    nWAUserId INT NOT NULL,
    sMsgCatCode VARCHAR(50) NOT NULL,
    nChannelId INT NOT NULL,
    sOnlineOption VARCHAR(20) NOT NULL DEFAULT '',
    bActive TINYINT(1) NOT NULL,
    dtUpdated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
    PRIMARY KEY (nWAUserId, sMsgCatCode, nChannelId)
);

-- A template without a category is the channel's default template.
CREATE TABLE tblChannelTemplate (
    nChannelTemplateId INT PRIMARY KEY,
    nChannelId INT NOT NULL,
    sMsgCatCode VARCHAR(50) NULL,
    sUserGroup VARCHAR(50) NULL,
    sMessageFormat VARBINARY(4000) NOT NULL,
    sSenderEmail VARCHAR(200) NULL
);

CREATE TABLE tblRecoMsgCatFormat (
    nMsgCatId INT NOT NULL,
    nRecoSubTypeId INT NOT NULL,
    sFormatterText VARCHAR(500) NOT NULL,
    PRIMARY KEY (nMsgCatId, nRecoSubTypeId)
);

CREATE TABLE tblUniqueId (
    sModule VARCHAR(50) NOT NULL,
    sCounterName VARCHAR(50) NOT NULL,
    nLastId INT NOT NULL,
    PRIMARY KEY (sModule, sCounterName)
);

CREATE TABLE tblOdinCategoryMapping (
    nODINCategory INT PRIMARY KEY,
    nMappedCategory INT NOT NULL
);

CREATE TABLE tblMessageLog (
    nLogId INT AUTO_INCREMENT PRIMARY KEY,
    sUserId VARCHAR(50) NULL,
    sGroupId VARCHAR(50) NULL,
    nChannelId INT NOT NULL,
    sMsgCatCode VARCHAR(50) NULL,
    sDeliveryAddress VARCHAR(200) NULL,
    sMessageContent TEXT NULL,
    nStatus INT NOT NULL,
    sRemarks VARCHAR(500) NULL,
    sLogTime VARCHAR(50) NULL,
    bFinalStatus TINYINT(1) NOT NULL,
    dtCreated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

CREATE PROCEDURE stp_GetApplicationParams_eBuzz()
BEGIN
    SELECT sParamName, sParamValue FROM tblApplicationParams;
END //

CREATE PROCEDURE stp_GetMsgConfigParams()
BEGIN
    SELECT sParamName, sParamValue FROM tblMsgConfigParams;
END //

-- Run while the settings load; nothing in the back end reads what it does, so it does nothing.
CREATE PROCEDURE stp_ProcessISSP16BFlag()
BEGIN
END //

CREATE PROCEDURE stp_MUGetEbuzzAutoStartValue()
BEGIN
    SELECT sParamValue FROM tblApplicationParams WHERE sParamName = 'EBUZZ_AUTO_START';
END //

CREATE PROCEDURE stp_MUSetEbuzzAutoStartValue(IN p_sValue VARCHAR(500))
BEGIN
    UPDATE tblApplicationParams SET sParamValue = p_sValue WHERE sParamName = 'EBUZZ_AUTO_START';
END //

-- Incremental: every category changed since the instance's refresh time; else the active ones.
CREATE PROCEDURE stp_MUGetMessageCategory(IN p_bIncremental TINYINT(1), IN p_sInstantsName VARCHAR(50), IN p_sSystemUser VARCHAR(50))
BEGIN
    SELECT nMsgCatId, sMsgCatCode, sAssemblyFileName, sAssemblyClassName, bOdinDependent, bSystemMsgCat,
           bActive, sFormaterText, sSMSVendor, nTradeMsgType
    FROM tblMessageCategory
    WHERE IF(p_bIncremental, dtUpdated >= (SELECT dtLastRefresh FROM tblInstants WHERE sInstantsName = p_sInstantsName), bActive = 1);
END //

CREATE PROCEDURE stp_GetDynamicProductTypes()
BEGIN
    SELECT sDefaultProductType, sDescription FROM tblProductType;
END //

CREATE PROCEDURE stp_MUGetChannelGetwayMapping()
BEGIN
    SELECT c.nChannelId, c.sChannelName, c.sChannelDesc, c.bActive AS ChannelActiveStatus, c.bInBound,
           c.sAssemblyFileName, c.sAssemblyClassName, c.nDeliveryAddressIndex,
           g.nGatewayId, g.sGatewayName, g.sGatewayDesc, g.sGatewayParameters, g.bActive AS GatewayActiveStatus,
           g.sAssemblyFileName AS sGatewayAssemblyFileName, g.sAssemblyClassName AS sGatewayAssemblyClassName
    FROM tblChannel c JOIN tblGateway g ON g.nChannelId = c.nChannelId
    ORDER BY c.nChannelId, g.nGatewayId;
END //

CREATE PROCEDURE stp_GetOdinManagerSettings()
BEGIN
    SELECT sManagerIP, sDBIP, sDBName, sDBLoginId, sDBPassword, sActive FROM tblOdinManager;
END //

-- Incremental: the users changed since the instance's refresh time; else all. Device ids only
-- with the push notification licence.
CREATE PROCEDURE stp_MUGetUserDetails(IN p_bIncremental TINYINT(1), IN p_sInstantsName VARCHAR(50), IN p_bPushNotification TINYINT(1))
BEGIN
    SELECT nWAUserId, sLoginUserId, sLoginGroupId, sODINGroupId, nCategoryId AS UserCategory, nStatus AS UserStatus,
           sManagerIP, sMobileNo, sEmail, IF(p_bPushNotification, sDeviceId, NULL) AS DeviceId, nOnlineStatus,
           sFName AS FName, sLName AS LName
    FROM tblUser
    WHERE NOT p_bIncremental OR dtUpdated >= (SELECT dtLastRefresh FROM tblInstants WHERE sInstantsName = p_sInstantsName);
END //

-- Subscriptions of one user and group when given, ordered by user. Incremental: every row
-- changed since the instance's refresh time; else the active ones.
CREATE PROCEDURE stp_MUGetUserChannelDetails(IN p_sLoginUserId VARCHAR(50), IN p_sLoginGroupId VARCHAR(50), IN p_bIncremental TINYINT(1), IN p_sInstantsName VARCHAR(50))
BEGIN
    SELECT u.nWAUserId, u.sLoginUserId, u.sLoginGroupId, u.sODINGroupId, s.sMsgCatCode, s.nChannelId, s.sOnlineOption, s.bActive
    FROM tblUserSubscription s JOIN tblUser u ON u.nWAUserId = s.nWAUserId
    WHERE (p_sLoginUserId IS NULL OR u.sLoginUserId = p_sLoginUserId)
      AND (p_sLoginGroupId IS NULL OR u.sLoginGroupId = p_sLoginGroupId)
      AND IF(p_bIncremental, s.dtUpdated >= (SELECT dtLastRefresh FROM tblInstants WHERE sInstantsName = p_sInstantsName), s.bActive = 1)
    ORDER BY u.nWAUserId, s.sMsgCatCode, s.nChannelId;
END //

CREATE PROCEDURE stp_MUGetTemplateByMsgCatChannel(IN p_sMsgCatCode VARCHAR(50), IN p_nChannelId INT, IN p_sUserGroup VARCHAR(50))
BEGIN
    SELECT nChannelTemplateId, sMessageFormat, sSenderEmail
    FROM tblChannelTemplate
    WHERE sMsgCatCode = p_sMsgCatCode AND nChannelId = p_nChannelId AND IFNULL(sUserGroup, '') = IFNULL(p_sUserGroup, '')
    ORDER BY nChannelTemplateId;
END //

CREATE PROCEDURE stp_MUGetAllEmailFormats()
BEGIN
    SELECT t.nChannelTemplateId, t.sMsgCatCode, t.sUserGroup, t.sMessageFormat, t.sSenderEmail
    FROM tblChannelTemplate t JOIN tblChannel c ON c.nChannelId = t.nChannelId
    WHERE c.sChannelName = 'EMAIL';
END //

CREATE PROCEDURE stp_MUGetChannelDefaultTemplate(IN p_nChannelId INT)
BEGIN
    SELECT sMessageFormat FROM tblChannelTemplate
    WHERE nChannelId = p_nChannelId AND sMsgCatCode IS NULL
    ORDER BY nChannelTemplateId;
END //

CREATE PROCEDURE stp_WAGetMappedUserDetails(IN p_sUserType VARCHAR(50), IN p_sUserId VARCHAR(50))
BEGIN
    SELECT nCategoryId, sCategoryName FROM tblUserCategory ORDER BY nCategoryId;
END //

CREATE PROCEDURE stp_GetRecoMsgCatFormats()
BEGIN
    SELECT nMsgCatId, nRecoSubTypeId, sFormatterText FROM tblRecoMsgCatFormat;
END //

-- Master type 0: the user statuses.
CREATE PROCEDURE stp_WAGetAdminMasters(IN p_nMasterType INT)
BEGIN
    IF p_nMasterType = 0 THEN
        SELECT nStatusId, sStatusName FROM tblUserStatus ORDER BY nStatusId;
    END IF;
END //

CREATE PROCEDURE stp_WAGetNewUniqueId(IN p_sModule VARCHAR(50), IN p_sCounterName VARCHAR(50))
BEGIN
    INSERT INTO tblUniqueId (sModule, sCounterName, nLastId) VALUES (p_sModule, p_sCounterName, 1)
        ON DUPLICATE KEY UPDATE nLastId = nLastId + 1;
    SELECT nLastId FROM tblUniqueId WHERE sModule = p_sModule AND sCounterName = p_sCounterName;
END //

-- The start of an instance also sets its refresh time, since the start loads everything.
CREATE PROCEDURE stp_MUeBuzzStartUp(IN p_sInstantsName VARCHAR(50))
BEGIN
    INSERT INTO tblInstants (sInstantsName, dtStartTime, dtLastRefresh) VALUES (p_sInstantsName, NOW(), NOW())
        ON DUPLICATE KEY UPDATE dtStartTime = NOW(), dtLastRefresh = NOW();
END //

CREATE PROCEDURE stp_MUUpdateRefreshTime(IN p_sInstantsName VARCHAR(50))
BEGIN
    UPDATE tblInstants SET dtLastRefresh = NOW() WHERE sInstantsName = p_sInstantsName;
    SELECT dtLastRefresh FROM tblInstants WHERE sInstantsName = p_sInstantsName;
END //

CREATE PROCEDURE stp_MUGetRefreshTime(IN p_sInstantsName VARCHAR(50))
BEGIN
    SELECT dtLastRefresh FROM tblInstants WHERE sInstantsName = p_sInstantsName;
END //

CREATE PROCEDURE stp_MUGetOdinCategoryMapping()
BEGIN
    SELECT nODINCategory, nMappedCategory FROM tblOdinCategoryMapping;
END //

CREATE PROCEDURE stp_MUInsertMessageLog(IN p_sUserId VARCHAR(50), IN p_sGroupId VARCHAR(50), IN p_nChannelId INT,
    IN p_sMsgCatCode VARCHAR(50), IN p_sDeliveryAddress VARCHAR(200), IN p_sMessageContent TEXT, IN p_nStatus INT,
    IN p_sRemarks VARCHAR(500), IN p_sLogTime VARCHAR(50), IN p_bFinalStatus TINYINT(1))
BEGIN
    INSERT INTO tblMessageLog (sUserId, sGroupId, nChannelId, sMsgCatCode, sDeliveryAddress, sMessageContent, nStatus, sRemarks, sLogTime, bFinalStatus)
    VALUES (p_sUserId, p_sGroupId, p_nChannelId, p_sMsgCatCode, p_sDeliveryAddress, p_sMessageContent, p_nStatus, p_sRemarks, p_sLogTime, p_bFinalStatus);
END //

DELIMITER ;

-- Seed data (this machine only).
-- EBUZZ_API_KEY is stored enciphered; EBUZZ_AUTO_UPDATE_INTERVAL is in minutes.
INSERT INTO tblApplicationParams (sParamName, sParamValue) VALUES
    ('EBUZZ_AUTO_START', '1'),
    ('EBUZZ_MULTI_INSTANTS', 'OFF'),
    ('EBUZZ_SQUAREOFF_ALLOW_IN_TRADE', 'ON'),
    ('EBUZZ_SQUAREOFFTYPE_IN_TRADE', '1'),
    ('EBUZZ_ALERTS_CHECK_SUBSCRIPTION', 'ON'),
    ('EBUZZ_NO_OF_DEALERS', '1'),
    ('EBUZZ_NESPER_ALERTS_CHECK_SUBSCRIPTION', 'ON'),
    ('EBUZZ_MSMQ_INBOUND_POLL_INTERVAL', '500'),
    ('EBUZZ_API_KEY', '354HOjrs+D2MBbvbJVi6fg=='),
    ('EBUZZ_OnlineChannelBatch', 'OFF'),
    ('EBUZZ_OnlineChannelBatchSize', '100'),
    ('EBUZZ_ARCHIVE_DAYS', '7'),
    ('EBUZZ_ARCHIVE_TIMEOUT', '120'),
    ('EBUZZ_BulkMessageMaxBatchSize', '500'),
    ('EBUZZ_BulkMessageUpdateInterval', '5'),
    ('USER_CONTACT_ENCRYPTION_MODE', '1'),
    ('EBUZZ_AUTO_UPDATE_FLAG', 'ON'),
    ('EBUZZ_AUTO_UPDATE_INTERVAL', '1'),
    ('CONST_VAL_EXCHANGEPLAZA', 'OFF'),
    ('CONSIDER_ENDTIME_FOR_MTM', 'OFF'),
    ('EBUZZ_SQTRADEEOD_INTERVAL', '30'),
    ('EBUZZ_SQTRADEEOD_REAL', 'OFF'),
    ('EBUZZ_ONLINE_ODINCATWISE', 'OFF'),
    ('WAVE_PRODUCT_NAME', 'eBuzz'),
    ('EBUZZ_UPDATEMESSAGE_LOGREQ', 'OFF'),
    ('EBUZZ_SMS_MAX_RECORD_COUNT', '1000'),
    ('HTTP_SEND_MECHANISAM', '0'),
    ('HTTP_EMAIL_API_URL', ''),
    ('HTTP_API_AUTH_KEY', ''),
    ('HTTP_API_MEMBER', ''),
    ('HTTP_SMS_API_URL', '');

INSERT INTO tblMsgConfigParams (sParamName, sParamValue) VALUES
    ('EBUZZ_TRADE_BUY_TEXT', 'Bought'),
    ('EBUZZ_TRADE_SELL_TEXT', 'Sold'),
    ('PG_WITHDRAW_INITIATED', 'ON'),
    ('PG_WITHDRAW_ACCEPTED', 'OFF'),
    ('PG_WITHDRAW_CANCELLED', 'OFF');

-- TRADEEOD names a class that does not exist, so it is not loaded.
INSERT INTO tblMessageCategory (nMsgCatId, sMsgCatCode, sAssemblyFileName, sAssemblyClassName, bOdinDependent, bSystemMsgCat, bActive, sFormaterText, sSMSVendor, nTradeMsgType) VALUES
    (1, 'GENERAL', 'eBuzz.exe', 'eBuzz.MessageCategories.GeneralMessageCategory', 0, 1, 1, '{0}', '', 0),
    (2, 'NEWS', 'eBuzz.exe', 'eBuzz.MessageCategories.GeneralMessageCategory', 1, 0, 1, 'News: {0}', '', 0),
    (3, 'TRADEEOD', 'eBuzz.exe', 'eBuzz.MessageCategories.TradeEodMessageCategory', 1, 1, 1, '{0}', '', 1);

INSERT INTO tblProductType (sDefaultProductType, sDescription) VALUES
    ('CNC', 'Cash and carry'),
    ('MIS', 'Margin intraday');

-- The licence grants SMS, EMAIL and ONLINE; without it only BULK_SMS and MSMQIN load.
INSERT INTO tblChannel (nChannelId, sChannelName, sChannelDesc, bActive, bInBound, sAssemblyFileName, sAssemblyClassName, nDeliveryAddressIndex) VALUES
    (1, 'SMS', 'SMS', 1, 0, 'eBuzz.exe', 'eBuzz.Channels.OutBoundChannel', 1),
    (2, 'EMAIL', 'E-mail', 1, 0, 'eBuzz.exe', 'eBuzz.Channels.OutBoundChannel', 2),
    (3, 'BULK_SMS', 'Bulk SMS', 1, 0, 'eBuzz.exe', 'eBuzz.Channels.OutBoundChannel', 1),
    (4, 'ONLINE', 'Online terminal messages', 1, 0, 'eBuzz.exe', 'eBuzz.Channels.OutBoundChannel', 0),
    (5, 'MSMQIN', 'Inbound MSMQ messages', 1, 1, 'eBuzz.exe', 'eBuzz.Channels.MSMQInboundChannel', NULL);

INSERT INTO tblGateway (nGatewayId, nChannelId, sGatewayName, sGatewayDesc, sGatewayParameters, bActive, sAssemblyFileName, sAssemblyClassName) VALUES
    (1, 1, 'SMSHTTP', 'SMS provider', 'URL>http://127.0.0.1:18085/sms', 1, 'eBuzz.exe', 'eBuzz.Channels.OutBoundChannel'),
    (2, 2, 'EMAILHTTP', 'E-mail provider', 'URL>http://127.0.0.1:18085/email', 1, 'eBuzz.exe', 'eBuzz.Channels.OutBoundChannel'),
    (3, 3, 'BULKSMSHTTP', 'Bulk SMS provider', 'URL>http://127.0.0.1:18085/bulksms', 1, 'eBuzz.exe', 'eBuzz.Channels.OutBoundChannel'),
    (4, 4, 'ONLINEHTTP', 'Online message provider', 'URL>http://127.0.0.1:18085/online', 1, 'eBuzz.exe', 'eBuzz.Channels.OutBoundChannel'),
    (5, 5, 'MSMQ', 'Inbound MSMQ queue', 'QueuePath>.\\private$\\ebuzzinbound', 1, 'eBuzz.exe', 'eBuzz.Channels.MSMQInboundChannel');

-- Password 'ebuzz', enciphered. 127.0.0.3 is inactive.
INSERT INTO tblOdinManager (sManagerIP, sDBIP, sDBName, sDBLoginId, sDBPassword, sActive) VALUES
    ('127.0.0.1', 'localhost', 'ODINManager', 'ebuzz', 'qGUnUB5pUS0=', 'Y'),
    ('127.0.0.2', 'localhost', 'ODINManager', 'ebuzz', 'qGUnUB5pUS0=', 'Y'),
    ('127.0.0.3', 'localhost', 'ODINManager', 'ebuzz', 'qGUnUB5pUS0=', 'N');

INSERT INTO tblUserCategory (nCategoryId, sCategoryName) VALUES
    (1, 'Retail'),
    (2, 'Corporate');

INSERT INTO tblUserStatus (nStatusId, sStatusName) VALUES
    (1, 'Active'),
    (2, 'Deleted'),
    (3, 'Dormant'),
    (8, 'Suspended');

-- Mobile numbers 9800000001-3 and e-mails u1001@, u1002@, u1004@example.com, stored compressed
-- and enciphered (USER_CONTACT_ENCRYPTION_MODE 1).
INSERT INTO tblUser (nWAUserId, sLoginUserId, sLoginGroupId, sODINGroupId, nCategoryId, nStatus, sManagerIP, sMobileNo, sEmail, sDeviceId, nOnlineStatus, sFName, sLName) VALUES
    (1, 'U1001', 'G1', 'OG1', 1, 1, '127.0.0.1', X'21C250015FD749003A1E35D8DDE2034A2EBE342A62ADDC920A3753661B48C248', X'41D95B7A89010B80E5CCD631D3078F31B9B1FADF67497F9F43686C270996C8D4A7F9A42A5E53E321E610374F669C19B0', 'DEV1001', 0, 'Asha', 'Rao'),
    (2, 'U1002', 'G1', 'OG1', 1, 1, '127.0.0.2', X'792C2A9FFB8A414F953A5185D4EA8928B71775357317BFE614066FA4D66A521F', X'4E0AADD9F0D2278A7EE2CBAC9F3879EB60570B9DF5FBA0DC6760778286F77A42FA02488259CAAA10DB2805A4E5C740E8', NULL, 0, 'Ravi', 'Shah'),
    (3, 'U1003', 'G2', 'OG2', 2, 1, '127.0.0.1', X'3DB6036887AED988BF7D465019A796FDC4F92023BF37A75B9DD194FA734E89D7', NULL, NULL, 1, 'Meera', 'Iyer'),
    (4, 'U1004', 'G2', 'OG2', 2, 3, NULL, NULL, X'6BD403C220024A6F5B74656D03AB7579CC075E82A547838A66FE0F1A8BF5A27B49EE924014CB11636D1F3721F1060361', NULL, 0, 'Kiran', NULL);

INSERT INTO tblUserSubscription (nWAUserId, sMsgCatCode, nChannelId, sOnlineOption, bActive) VALUES
    (1, 'GENERAL', 1, '', 1),
    (1, 'GENERAL', 2, '', 1),
    (1, 'GENERAL', 3, 'Y', 1),
    (1, 'GENERAL', 4, '', 1),
    (1, 'NEWS', 3, 'Y', 1),
    (2, 'GENERAL', 3, 'N', 1),
    (2, 'GENERAL', 4, '', 1),
    (3, 'GENERAL', 1, '', 1),
    (3, 'GENERAL', 3, 'Y', 1),
    (3, 'NEWS', 3, 'Y', 1),
    (4, 'GENERAL', 2, '', 1),
    (4, 'GENERAL', 3, '', 0);

INSERT INTO tblChannelTemplate (nChannelTemplateId, nChannelId, sMsgCatCode, sUserGroup, sMessageFormat, sSenderEmail) VALUES
    (1, 3, NULL, NULL, 'eBuzz: {0}', NULL),
    (2, 2, NULL, NULL, '<p>{0}</p>', 'alerts@example.com'),
    (3, 2, 'GENERAL', NULL, '<p>General: {0}</p>', 'general@example.com'),
    (4, 1, 'GENERAL', NULL, 'General: {0}', NULL);

INSERT INTO tblRecoMsgCatFormat (nMsgCatId, nRecoSubTypeId, sFormatterText) VALUES
    (1, 1, 'Buy {0} at {1}'),
    (1, 2, 'Sell {0} at {1}');

INSERT INTO tblOdinCategoryMapping (nODINCategory, nMappedCategory) VALUES
    (1, 10),
    (2, 20);
