/*
 * Describes the Mailbox entity: its mapped connection and scheduling fields, its relationship
 * collections, and one operation that reads the newest mails over POP3.
 * GetReceivedMessageIDsAndDelete connects with the POP settings and scans at most the ten
 * highest-numbered messages. It takes numeric IDs from subjects of the exact form "MessageID: n",
 * marks those mails for deletion and returns the IDs, which EmailMonitor's receiver passes to
 * ProcessMessages. The mapped setters report every change to Entity Framework change tracking so
 * SaveChanges writes it. The navigation properties resolve related Message and Sendschema rows
 * through the relationship manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using log4net;
using log4net.Config;
using OpenPop.Pop3;
using OpenPop.Mime;
using System.Text.RegularExpressions;

namespace MailPerformanceMonitorBL
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="mailperformancemonitorModel", Name="Mailbox")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Mailbox : EntityObject
    {
        /// <summary>
        /// Logs under its own logger name, separate from the one EmailMonitor uses.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Mailbox");

        /// <summary>
        /// LastSent and LastReceived carry no EdmScalarPropertyAttribute, so Entity Framework does
        /// not map them. They start at DateTime.MinValue on every loaded object and live only in
        /// memory, so each mailbox's first send and receive checks pass at once.
        /// </summary>
        public DateTime LastSent { get; set; }
        /// <summary>
        /// EmailMonitor.EmailReceiver writes this after every POP3 check, whether it succeeded or
        /// not.
        /// </summary>
        public DateTime LastReceived { get; set; }

        /// <summary>
        /// Returns an empty list rather than null, both when no subject matches and when the outer
        /// catch handles a connection, login or protocol error.
        /// </summary>
        public List<Int64> GetReceivedMessageIDsAndDelete()
        {
            // Created outside the try so that the catch can dispose of it.
            Pop3Client pop3client = new Pop3Client();
            try
            {
                _log.Info(string.Format("Checking mailbox for {0}", this.EmailAddress));
                List<Int64> messageIDs = new List<Int64>();
                // Uses the mapped POPHostname, POPPort and POPSSL values; a refused connection
                // throws into the outer catch.
                pop3client.Connect(this.POPHostname, this.POPPort, this.POPSSL);
                // If no connection is open, no messages are read and the empty list is returned.
                if (pop3client.Connected)
                {
                    // POPUsername and POPPassword are nullable columns passed as they are; a
                    // failed login throws into the outer catch, and any IDs are lost.
                    pop3client.Authenticate(this.POPUsername, this.POPPassword);
                    var messageCount = pop3client.GetMessageCount();
                    _log.Info(string.Format("Found {0} messages in mailbox {1}", messageCount, this.EmailAddress));
                    // POP3 numbers messages from 1, and the loop walks down from the highest
                    // number. With 25 messages it reads 25 down to 16, which is ten messages; with
                    // 4 it reads 4 down to 1; with 0 it reads none.
                    for (int i = messageCount; i > (messageCount > 10 ? messageCount - 10 : 0); i--)
                    {
                        // Fetches only the headers, not the bodies, for each message.
                        string subject = pop3client.GetMessageHeaders(i).Subject;
                        // A substring test before the anchored regex; a null subject is skipped.
                        if (subject != null && subject.Contains("MessageID:"))
                        {
                            try
                            {
                                // Anchored at both ends, so "MessageID: 42" matches but "Re:
                                // MessageID: 42" or a trailing space does not. Zero to twenty
                                // digits are allowed, so a bare "MessageID: " matches with an
                                // empty group and long.Parse throws into the catch below. A
                                // twenty-digit value beyond the long range throws there as well.
                                Match match = Regex.Match(subject, @"^(MessageID: )([0-9]{0,20})$");
                                if (match.Success)
                                {
                                    // Group 2 holds the digits; group 1 is the fixed prefix.
                                    string messageIdStr = match.Groups[2].ToString();
                                    _log.Info(string.Format("Found message with ID {0}", messageIdStr));
                                    // The ID is added before DeleteMessage runs. If DeleteMessage
                                    // throws, the ID stays in the list but the mail stays on the
                                    // server, is read again on a later check, and ProcessMessages
                                    // then keeps the first receive time.
                                    messageIDs.Add(long.Parse(messageIdStr));
                                    // Under POP3 this only marks the message. The server removes
                                    // marked messages when the session ends with QUIT, and keeps
                                    // them if the connection simply breaks.
                                    pop3client.DeleteMessage(i);
                                }
                            }
                            catch (Exception exc)
                            {
                                // A bad subject skips only this message; the scan goes on with the
                                // next lower number.
                                _log.Warn(string.Format("Error converting message ID from subject: {0}", subject), exc);
                            }
                        }
                    }
                    _log.Info("Done checking the last 10 messages");
                }
                pop3client.Disconnect();
                return messageIDs;
            }
            catch (Exception exc)
            {
                _log.Error("On GetReceivedMessageIDsAndDelete", exc);
                // On this path any IDs found before the failure are discarded and an empty list is
                // returned.
                pop3client.Dispose();
                return new List<Int64>();
            }
        }

        /// <summary>
        /// Create a new Mailbox object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="sMTPPort">Initial value of the SMTPPort property.</param>
        /// <param name="sendInterval">Initial value of the SendInterval property.</param>
        /// <param name="receiveInterval">Initial value of the ReceiveInterval property.</param>
        /// <param name="pOPHostname">Initial value of the POPHostname property.</param>
        /// <param name="pOPPort">Initial value of the POPPort property.</param>
        /// <param name="sMTPHostname">Initial value of the SMTPHostname property.</param>
        /// <param name="emailAddress">Initial value of the EmailAddress property.</param>
        /// <param name="pOPSSL">Initial value of the POPSSL property.</param>
        /// <param name="sMTPSSL">Initial value of the SMTPSSL property.</param>
        /// <param name="active">Initial value of the Active property.</param>
        public static Mailbox CreateMailbox(global::System.Int64 id, global::System.Int32 sMTPPort, global::System.Int32 sendInterval, global::System.Int32 receiveInterval, global::System.String pOPHostname, global::System.Int32 pOPPort, global::System.String sMTPHostname, global::System.String emailAddress, global::System.Boolean pOPSSL, global::System.Boolean sMTPSSL, global::System.Boolean active)
        {
            // Sets only the non-nullable fields; Description and the SMTP and POP usernames and
            // passwords stay null.
            Mailbox mailbox = new Mailbox();
            mailbox.Id = id;
            mailbox.SMTPPort = sMTPPort;
            mailbox.SendInterval = sendInterval;
            mailbox.ReceiveInterval = receiveInterval;
            mailbox.POPHostname = pOPHostname;
            mailbox.POPPort = pOPPort;
            mailbox.SMTPHostname = sMTPHostname;
            mailbox.EmailAddress = emailAddress;
            mailbox.POPSSL = pOPSSL;
            mailbox.SMTPSSL = sMTPSSL;
            mailbox.Active = active;
            return mailbox;
        }

        private long _Id;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public long Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // The key setter skips an unchanged value, so assigning the same Id to an attached
                // entity reports nothing; Entity Framework refuses a real change to the key of a
                // tracked entity.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Id");
                }
            }
        }
    
        private string _Description;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                // Unlike Id, this and the other scalar setters report a change even for the same
                // value, which marks the property as modified for the next SaveChanges.
                ReportPropertyChanging("Description");
                // The true argument permits null, matching the nullable column.
                _Description = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Description");
            }
        }
    
        private string _SMTPUsername;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string SMTPUsername
        {
            get
            {
                return _SMTPUsername;
            }
            set
            {
                ReportPropertyChanging("SMTPUsername");
                _SMTPUsername = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SMTPUsername");
            }
        }
    
        private int _SMTPPort;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int SMTPPort
        {
            get
            {
                return _SMTPPort;
            }
            set
            {
                ReportPropertyChanging("SMTPPort");
                _SMTPPort = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SMTPPort");
            }
        }
    
        /// <summary>
        /// Seconds between sends to this mailbox when it is a destination; EmailSender compares it
        /// with TotalSeconds since ToMailbox.LastSent, so a value of 300 allows one send per schema
        /// pass at most every five minutes.
        /// </summary>
        private int _SendInterval;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int SendInterval
        {
            get
            {
                return _SendInterval;
            }
            set
            {
                ReportPropertyChanging("SendInterval");
                _SendInterval = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SendInterval");
            }
        }
    
        /// <summary>
        /// Seconds between POP3 checks. EmailReceiver compares it with TotalSeconds since
        /// LastReceived and runs every 30 seconds, so any value below 30 means a check on every
        /// pass.
        /// </summary>
        private int _ReceiveInterval;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int ReceiveInterval
        {
            get
            {
                return _ReceiveInterval;
            }
            set
            {
                ReportPropertyChanging("ReceiveInterval");
                _ReceiveInterval = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ReceiveInterval");
            }
        }
    
        private string _POPUsername;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string POPUsername
        {
            get
            {
                return _POPUsername;
            }
            set
            {
                ReportPropertyChanging("POPUsername");
                _POPUsername = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("POPUsername");
            }
        }
    
        /// <summary>
        /// Passed to Pop3Client.Authenticate together with POPUsername.
        /// </summary>
        private string _POPPassword;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string POPPassword
        {
            get
            {
                return _POPPassword;
            }
            set
            {
                ReportPropertyChanging("POPPassword");
                _POPPassword = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("POPPassword");
            }
        }
    
        private string _POPHostname;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public string POPHostname
        {
            get
            {
                return _POPHostname;
            }
            set
            {
                ReportPropertyChanging("POPHostname");
                // The false argument rejects null: assigning null to this non-nullable column
                // makes SetValidValue throw before anything reaches the database.
                _POPHostname = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("POPHostname");
            }
        }
    
        private int _POPPort;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int POPPort
        {
            get
            {
                return _POPPort;
            }
            set
            {
                ReportPropertyChanging("POPPort");
                _POPPort = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("POPPort");
            }
        }
    
        private string _SMTPPassword;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string SMTPPassword
        {
            get
            {
                return _SMTPPassword;
            }
            set
            {
                ReportPropertyChanging("SMTPPassword");
                _SMTPPassword = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SMTPPassword");
            }
        }
    
        private string _SMTPHostname;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public string SMTPHostname
        {
            get
            {
                return _SMTPHostname;
            }
            set
            {
                ReportPropertyChanging("SMTPHostname");
                _SMTPHostname = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("SMTPHostname");
            }
        }
    
        /// <summary>
        /// Within this class it appears only in log messages.
        /// </summary>
        private string _EmailAddress;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public string EmailAddress
        {
            get
            {
                return _EmailAddress;
            }
            set
            {
                ReportPropertyChanging("EmailAddress");
                _EmailAddress = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("EmailAddress");
            }
        }
    
        /// <summary>
        /// Passed as the third argument to Pop3Client.Connect.
        /// </summary>
        private bool _POPSSL;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool POPSSL
        {
            get
            {
                return _POPSSL;
            }
            set
            {
                ReportPropertyChanging("POPSSL");
                _POPSSL = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("POPSSL");
            }
        }
    
        private bool _SMTPSSL;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool SMTPSSL
        {
            get
            {
                return _SMTPSSL;
            }
            set
            {
                ReportPropertyChanging("SMTPSSL");
                _SMTPSSL = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SMTPSSL");
            }
        }
    
        /// <summary>
        /// EmailReceiver skips inactive mailboxes, and EmailSender requires the schema and both of
        /// its mailboxes to be active.
        /// </summary>
        private bool _Active;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool Active
        {
            get
            {
                return _Active;
            }
            set
            {
                ReportPropertyChanging("Active");
                _Active = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Active");
            }
        }

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("mailperformancemonitorModel", "fk_frommbxId", "tblmessage_msg")]
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        public EntityCollection<Message> FromMessages
        {
            get
            {
                // Resolved by relationship name and target role; with lazy loading on in the
                // context, first access on an attached mailbox loads the related rows.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Message>("mailperformancemonitorModel.fk_frommbxId", "tblmessage_msg");
            }
            set
            {
                // A null assignment is ignored rather than clearing the collection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Message>("mailperformancemonitorModel.fk_frommbxId", "tblmessage_msg", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("mailperformancemonitorModel", "fk_ssaFrommbxId", "tblsendschema_ssa")]
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        public EntityCollection<Sendschema> FromSendSchemas
        {
            get
            {
                // EmailSender walks this collection for each mailbox to find the schemas that send
                // from it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Sendschema>("mailperformancemonitorModel.fk_ssaFrommbxId", "tblsendschema_ssa");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Sendschema>("mailperformancemonitorModel.fk_ssaFrommbxId", "tblsendschema_ssa", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("mailperformancemonitorModel", "fk_ssaTombxId", "tblsendschema_ssa")]
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        public EntityCollection<Sendschema> ToSendSchemas
        {
            get
            {
                // Uses the destination-side relationship, so a schema appears here on its target
                // mailbox and in FromSendSchemas on its source mailbox.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Sendschema>("mailperformancemonitorModel.fk_ssaTombxId", "tblsendschema_ssa");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Sendschema>("mailperformancemonitorModel.fk_ssaTombxId", "tblsendschema_ssa", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmRelationshipNavigationPropertyAttribute("mailperformancemonitorModel", "fk_tombxId", "tblmessage_msg")]
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        public EntityCollection<Message> ToMessages
        {
            get
            {
                // Messages whose destination is this mailbox, reached through the to-mailbox
                // relationship.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Message>("mailperformancemonitorModel.fk_tombxId", "tblmessage_msg");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Message>("mailperformancemonitorModel.fk_tombxId", "tblmessage_msg", value);
                }
            }
        }

        #endregion
    }
}
