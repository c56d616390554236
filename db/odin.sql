-- ODIN database of eBuzz: the vendor to third-party application mappings. Reloading drops and
-- recreates the database.
DROP DATABASE IF EXISTS ODIN;
CREATE DATABASE ODIN;
USE ODIN;

CREATE TABLE tblVendorTPAMapping (
    sVendorCode VARCHAR(50) NOT NULL,
    sTPACode VARCHAR(50) NOT NULL,
    PRIMARY KEY (sVendorCode, sTPACode)
);

DELIMITER //

CREATE PROCEDURE stp_MUGetAllVendorTPAMapping()
BEGIN
    SELECT sVendorCode, sTPACode FROM tblVendorTPAMapping;
END //

DELIMITER ;

INSERT INTO tblVendorTPAMapping (sVendorCode, sTPACode) VALUES
    ('VENDOR1', 'TPA1'),
    ('VENDOR1', 'TPA2');
