-- The mailboxes and send schemas that the monitor starts with: the two local mail users
-- mpmuser1 and mpmuser2, each sending to the other.
USE mailperformancemonitor;

INSERT IGNORE INTO tblmailbox_mbx (Id, Description, SMTPPort, SendInterval, ReceiveInterval, POPUsername, POPPassword, POPHostname, POPPort, SMTPHostname, EmailAddress, POPSSL, SMTPSSL, Active) VALUES
  (1, 'Local mailbox 1', 25, 300, 60, 'mpmuser1', 'mpmuser1', 'localhost', 110, 'localhost', 'mpmuser1@localhost', 0, 0, 1),
  (2, 'Local mailbox 2', 25, 300, 60, 'mpmuser2', 'mpmuser2', 'localhost', 110, 'localhost', 'mpmuser2@localhost', 0, 0, 1);

INSERT IGNORE INTO tblsendschema_ssa (Id, ssaFrommbxId, ssaTombxId, Active) VALUES
  (1, 1, 2, 1),
  (2, 2, 1, 1);
