using System.Data.EntityClient;
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;
using MailPerformanceMonitorBL;

[assembly: EdmSchemaAttribute()]
[assembly: EdmRelationshipAttribute("mailperformancemonitorModel", "fk_frommbxId", "tblmailbox_mbx", RelationshipMultiplicity.One, typeof(Mailbox), "tblmessage_msg", RelationshipMultiplicity.Many, typeof(Message), true)]
[assembly: EdmRelationshipAttribute("mailperformancemonitorModel", "fk_tombxId", "tblmailbox_mbx", RelationshipMultiplicity.One, typeof(Mailbox), "tblmessage_msg", RelationshipMultiplicity.Many, typeof(Message), true)]
[assembly: EdmRelationshipAttribute("mailperformancemonitorModel", "fk_ssaFrommbxId", "tblmailbox_mbx", RelationshipMultiplicity.One, typeof(Mailbox), "tblsendschema_ssa", RelationshipMultiplicity.Many, typeof(Sendschema), true)]
[assembly: EdmRelationshipAttribute("mailperformancemonitorModel", "fk_ssaTombxId", "tblmailbox_mbx", RelationshipMultiplicity.One, typeof(Mailbox), "tblsendschema_ssa", RelationshipMultiplicity.Many, typeof(Sendschema), true)]

namespace MailPerformanceMonitorBL
{
    public class mailperformancemonitorEntities : ObjectContext
    {
        #region Constructors
    
        /// <summary>
        /// Initializes a new mailperformancemonitorEntities object using the connection string found in the 'mailperformancemonitorEntities' section of the application configuration file.
        /// </summary>
        public mailperformancemonitorEntities()
            : base("name=mailperformancemonitorEntities", "mailperformancemonitorEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Initialize a new mailperformancemonitorEntities object.
        /// </summary>
        public mailperformancemonitorEntities(string connectionString)
            : base(connectionString, "mailperformancemonitorEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Initialize a new mailperformancemonitorEntities object.
        /// </summary>
        public mailperformancemonitorEntities(EntityConnection connection)
            : base(connection, "mailperformancemonitorEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        #endregion
        #region ObjectSet Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Message> Messages
        {
            get
            {
                if ((_Messages == null))
                {
                    _Messages = base.CreateObjectSet<Message>("Messages");
                }
                return _Messages;
            }
        }
        private ObjectSet<Message> _Messages;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Sendschema> Sendschemas
        {
            get
            {
                if ((_Sendschemas == null))
                {
                    _Sendschemas = base.CreateObjectSet<Sendschema>("Sendschemas");
                }
                return _Sendschemas;
            }
        }
        private ObjectSet<Sendschema> _Sendschemas;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<Mailbox> Mailboxes
        {
            get
            {
                if ((_Mailboxes == null))
                {
                    _Mailboxes = base.CreateObjectSet<Mailbox>("Mailboxes");
                }
                return _Mailboxes;
            }
        }
        private ObjectSet<Mailbox> _Mailboxes;

        #endregion
        #region AddTo Methods
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Messages EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToMessages(Message message)
        {
            base.AddObject("Messages", message);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Sendschemas EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToSendschemas(Sendschema sendschema)
        {
            base.AddObject("Sendschemas", sendschema);
        }
    
        /// <summary>
        /// Deprecated Method for adding a new object to the Mailboxes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToMailboxes(Mailbox mailbox)
        {
            base.AddObject("Mailboxes", mailbox);
        }

        #endregion
    }
}
