/*
 * Represents one test email between two mailboxes as an Entity Framework entity: it records when
 * the email was sent and received, and it can send itself over SMTP. Each scalar property reports
 * its changes to the change tracker. The two mailbox navigation properties go through the
 * relationship manager rather than through the stored foreign-key fields. DeliveryTimeSeconds
 * derives the latency from the two timestamps, and GetMessages loads all messages with both
 * mailboxes eagerly and can filter them by that latency. Send needs FromMailbox and ToMailbox
 * loaded first, because the background send reads the host, credentials and addresses from them.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;
using System.Collections.Generic;
using OpenPop.Mime;
using log4net;

namespace MailPerformanceMonitorBL
{
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName = "mailperformancemonitorModel", Name = "Message")]
    public class Message : EntityObject
    {
        #region Private Variables

        /// <summary>
        /// Shared by every instance and by the background send threads; it is looked up by a fixed
        /// name rather than by type.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Message");

        private long _Id;
        private long _msg_frommbxId;
        private long _msg_tombxId;
        /// <summary>
        /// Null until known; DeliveryTimeSeconds treats a null on either timestamp as a latency of
        /// zero.
        /// </summary>
        private DateTime? _SentTimestamp;
        private DateTime? _ReceivedTimestamp;
        #endregion

        public Message()
        {
        }

        /// <summary>
        /// Factory that sets only the key; the mailboxes and timestamps stay unset until they are
        /// assigned.
        /// </summary>
        public static Message CreateMessage(long id)
        {
            return new Message { Id = id };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public long Id
        {
            get { return _Id; }
            set
            {
                // Skips the notifications when the key is unchanged, so reassigning the same Id
                // does not mark the entity modified; the other setters below report a change on
                // every assignment, even of an equal value.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Foreign key of the sending mailbox, kept protected so that public code sets the relation
        /// through FromMailbox.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        protected long msg_frommbxId
        {
            get { return _msg_frommbxId; }
            set
            {
                ReportPropertyChanging("msg_frommbxId");
                _msg_frommbxId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("msg_frommbxId");
            }
        }

        /// <summary>
        /// Foreign key of the receiving mailbox, paired with ToMailbox in the same way.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        protected long msg_tombxId
        {
            get { return _msg_tombxId; }
            set
            {
                ReportPropertyChanging("msg_tombxId");
                _msg_tombxId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("msg_tombxId");
            }
        }

        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public DateTime? SentTimestamp
        {
            get { return _SentTimestamp; }
            set
            {
                ReportPropertyChanging("SentTimestamp");
                _SentTimestamp = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SentTimestamp");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? ReceivedTimestamp
        {
            get { return _ReceivedTimestamp; }
            set
            {
                ReportPropertyChanging("ReceivedTimestamp");
                _ReceivedTimestamp = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ReceivedTimestamp");
            }
        }

        /// <summary>
        /// Reads and writes the related end of the fk_frommbxId association; it returns null when
        /// that end has not been loaded or attached.
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("mailperformancemonitorModel", "fk_frommbxId", "tblmailbox_mbx")]
        public Mailbox FromMailbox
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_frommbxId", "tblmailbox_mbx").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_frommbxId", "tblmailbox_mbx").Value = value;
            }
        }

        /// <summary>
        /// The setter ignores null, so assigning null keeps the existing reference; a non-null
        /// value initializes the relation with it.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public EntityReference<Mailbox> FromMailboxReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_frommbxId", "tblmailbox_mbx");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Mailbox>("mailperformancemonitorModel.fk_frommbxId", "tblmailbox_mbx", value);
                }
            }
        }

        /// <summary>
        /// Same pattern over fk_tombxId; both associations end at the mailbox table and are told
        /// apart only by the relationship name.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        [EdmRelationshipNavigationProperty("mailperformancemonitorModel", "fk_tombxId", "tblmailbox_mbx")]
        [SoapIgnore]
        public Mailbox ToMailbox
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_tombxId", "tblmailbox_mbx").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_tombxId", "tblmailbox_mbx").Value = value;
            }
        }

        [DataMember]
        [Browsable(false)]
        public EntityReference<Mailbox> ToMailboxReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_tombxId", "tblmailbox_mbx");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Mailbox>("mailperformancemonitorModel.fk_tombxId", "tblmailbox_mbx", value);
                }
            }
        }

        /// <summary>
        /// Latency in seconds from SentTimestamp to ReceivedTimestamp, or 0 when either timestamp
        /// is null. For example, sent 10:00:00 and received 10:00:42.5 gives 42.5, while a message
        /// not yet received gives 0; a receive time earlier than the send time gives a negative
        /// value.
        /// </summary>
        public double DeliveryTimeSeconds
        {
            get
            {
                var ts = new TimeSpan();
                if (this.ReceivedTimestamp != null)
                {
                    if (this.SentTimestamp != null)
                        ts = (TimeSpan)(this.ReceivedTimestamp - this.SentTimestamp);
                }
                return ts.TotalSeconds;
            }
        }

        /// <summary>
        /// Returns at once without waiting for delivery, and the outcome shows only in the log.
        /// Because the thread is a background thread, process exit can end it before the send
        /// completes.
        /// </summary>
        public void Send()
        {
            var sendThread = new Thread(SendThreaded)
                        {
                            IsBackground = true
                        };
            sendThread.Start();
        }

        /// <summary>
        /// Builds an SMTP client from the sending mailbox's settings and sends one plain message to
        /// the receiving mailbox. Every failure, including a mailbox that is null or not loaded, is
        /// logged and swallowed, since nothing on this thread could observe an exception.
        /// </summary>
        private void SendThreaded()
        {
            SmtpClient sc = null;
            try
            {
                // Timeout is in milliseconds, so a stalled send is abandoned after 10 seconds.
                sc = new SmtpClient(this.FromMailbox.SMTPHostname, this.FromMailbox.SMTPPort)
                {
                    DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Timeout = 10000,
                };

                // Authenticate
                if (!string.IsNullOrEmpty(this.FromMailbox.SMTPUsername))
                {
                    // Credentials are set only when a user name is present; otherwise the client
                    // connects unauthenticated, because default credentials are turned off above.
                    sc.Credentials = new System.Net.NetworkCredential(this.FromMailbox.SMTPUsername, this.FromMailbox.SMTPPassword);
                }

                //SSL
                if (this.FromMailbox.SMTPSSL)
                {
                    sc.EnableSsl = true;
                }

                // The subject and body carry the message Id, so the delivered email can be matched
                // back to this record.
                var msg = new MailMessage(this.FromMailbox.EmailAddress, this.ToMailbox.EmailAddress)
                              {
                                  Subject = string.Format("MessageID: {0}", this.Id),
                                  Body = string.Format("This is an PerforamanceMonitor message, the MessageID is {0} \r\n This message was sent from {1} to {2}", this.Id, this.FromMailbox.EmailAddress, this.ToMailbox.EmailAddress)
                              };
                _log.Info(String.Format("Sending E-Mail from {0} to {1}", FromMailbox.EmailAddress, ToMailbox.EmailAddress));
                sc.Send(msg);
            }
            catch (SmtpException ese)
            {
                _log.Error("SMTP exception on SendThreaded", ese);
            }
            catch (Exception e)
            {
                _log.Error("On SendThreaded", e);
            }
            finally
            {
                // sc stays null if construction threw, so only a client that was actually created
                // is disposed.
                if(sc != null)
                    sc.Dispose();
            }
        }

        public static List<Message> GetMessages(Boolean ErrorOnly)
        {
            try
            {
                using(var dc = new mailperformancemonitorEntities())
                {
                        // Lazy loading is off and the context is disposed on return, so only the
                        // Include calls below fill the mailbox references; without them,
                        // FromMailbox and ToMailbox would be null on the returned objects.
                        dc.ContextOptions.LazyLoadingEnabled = false;
                        // Loads every message into memory, newest send first; the filtering
                        // happens afterwards in memory because DeliveryTimeSeconds is computed
                        // rather than stored.
                        var allMails = dc.Messages.Include("FromMailbox").Include("ToMailbox").OrderByDescending(m => m.SentTimestamp).ToList();
                
                        // Removes only deliveries strictly between 0 and Config.MaxThreshold
                        // seconds. With a threshold of 60, a 12.5 s delivery is dropped, while a
                        // 60 s delivery, a 75 s delivery and a message with a missing timestamp
                        // (latency 0) are all kept as errors.
                        if (ErrorOnly)
                            allMails.RemoveAll(m => m.DeliveryTimeSeconds < Config.MaxThreshold && m.DeliveryTimeSeconds > 0);

                        return allMails;
                }
            }
            catch (Exception ex)
            {
                // Callers get null rather than an empty list when loading fails, so they must
                // check for it.
                _log.Error("On GetMessage", ex);
                return null;
            }
        }

    }
}
