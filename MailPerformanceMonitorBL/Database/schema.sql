-- Database of MailPerformanceMonitor, and the user that the program connects as.
CREATE DATABASE IF NOT EXISTS mailperformancemonitor;
USE mailperformancemonitor;

CREATE TABLE IF NOT EXISTS tblmailbox_mbx (
  Id BIGINT NOT NULL PRIMARY KEY,
  Description VARCHAR(255) NULL,
  SMTPUsername VARCHAR(255) NULL,
  SMTPPort INT NOT NULL,
  SendInterval INT NOT NULL,
  ReceiveInterval INT NOT NULL,
  POPUsername VARCHAR(255) NULL,
  POPPassword VARCHAR(255) NULL,
  POPHostname VARCHAR(255) NOT NULL,
  POPPort INT NOT NULL,
  SMTPPassword VARCHAR(255) NULL,
  SMTPHostname VARCHAR(255) NOT NULL,
  EmailAddress VARCHAR(255) NOT NULL,
  POPSSL TINYINT(1) NOT NULL,
  SMTPSSL TINYINT(1) NOT NULL,
  Active TINYINT(1) NOT NULL
);

CREATE TABLE IF NOT EXISTS tblmessage_msg (
  Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  msg_frommbxId BIGINT NOT NULL,
  msg_tombxId BIGINT NOT NULL,
  SentTimestamp DATETIME(3) NULL,
  ReceivedTimestamp DATETIME(3) NULL,
  CONSTRAINT fk_frommbxId FOREIGN KEY (msg_frommbxId) REFERENCES tblmailbox_mbx (Id),
  CONSTRAINT fk_tombxId FOREIGN KEY (msg_tombxId) REFERENCES tblmailbox_mbx (Id)
);

CREATE TABLE IF NOT EXISTS tblsendschema_ssa (
  Id BIGINT NOT NULL PRIMARY KEY,
  ssaFrommbxId BIGINT NOT NULL,
  ssaTombxId BIGINT NOT NULL,
  ActiveFrom DATETIME(3) NULL,
  ActiveTo DATETIME(3) NULL,
  Daily TINYINT(1) NULL,
  Active TINYINT(1) NOT NULL,
  CONSTRAINT fk_ssaFrommbxId FOREIGN KEY (ssaFrommbxId) REFERENCES tblmailbox_mbx (Id),
  CONSTRAINT fk_ssaTombxId FOREIGN KEY (ssaTombxId) REFERENCES tblmailbox_mbx (Id)
);

CREATE USER IF NOT EXISTS 'mpm'@'localhost' IDENTIFIED BY 'mpm';
GRANT SELECT, INSERT, UPDATE, DELETE ON mailperformancemonitor.* TO 'mpm'@'localhost';
