-- The login of the eBuzz back end (password 'ebuzz', as in src/ConnectionStrings.dat and the
-- manager rows), for connections over the socket and over TCP.
CREATE USER IF NOT EXISTS 'ebuzz'@'localhost' IDENTIFIED BY 'ebuzz';
CREATE USER IF NOT EXISTS 'ebuzz'@'127.0.0.1' IDENTIFIED BY 'ebuzz';
GRANT ALL ON WebAdmin.* TO 'ebuzz'@'localhost', 'ebuzz'@'127.0.0.1';
GRANT ALL ON ODIN.* TO 'ebuzz'@'localhost', 'ebuzz'@'127.0.0.1';
GRANT ALL ON ODINManager.* TO 'ebuzz'@'localhost', 'ebuzz'@'127.0.0.1';
