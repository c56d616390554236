-- Database of the ODIN managers 127.0.0.1 and 127.0.0.2: the manager version and the dealer code
-- of each user. Reloading drops and recreates the database.
DROP DATABASE IF EXISTS ODINManager;
CREATE DATABASE ODINManager;
USE ODINManager;

CREATE TABLE tblManagerVersion (
    sVersion VARCHAR(50) NOT NULL
);

CREATE TABLE tblUserDealer (
    sUserId VARCHAR(50) NOT NULL,
    sGroupId VARCHAR(50) NOT NULL,
    sDealerCode VARCHAR(50) NOT NULL,
    dtUpdated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
    PRIMARY KEY (sUserId, sGroupId)
);

DELIMITER //

CREATE PROCEDURE stp_GetUserManagerVersion()
BEGIN
    SELECT sVersion FROM tblManagerVersion;
END //

-- With a time: only the dealer codes changed since then.
CREATE PROCEDURE stp_GetUserDealerDetailsList(IN p_dtSince DATETIME)
BEGIN
    SELECT sUserId, sGroupId, sDealerCode FROM tblUserDealer
    WHERE p_dtSince IS NULL OR dtUpdated >= p_dtSince;
END //

DELIMITER ;

INSERT INTO tblManagerVersion (sVersion) VALUES ('10.0.3');

INSERT INTO tblUserDealer (sUserId, sGroupId, sDealerCode) VALUES
    ('U1001', 'OG1', 'D01'),
    ('U1002', 'OG1', 'D02'),
    ('U1003', 'OG2', 'D03');
