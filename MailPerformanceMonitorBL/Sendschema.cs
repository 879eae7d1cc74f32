/*
 * Entity Framework entity describing a sending schedule between two mailboxes: which mailbox sends
 * to which, an optional window from ActiveFrom to ActiveTo, an optional Daily flag and a required
 * Active flag. It holds data only. Each scalar setter reports its change to the change tracker,
 * and the two mailbox navigation properties go through the relationship manager rather than
 * through the protected foreign-key fields.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace MailPerformanceMonitorBL
{
    [Serializable]
    [EdmEntityType(NamespaceName = "mailperformancemonitorModel", Name = "Sendschema")]
    [DataContract(IsReference = true)]
    public class Sendschema : EntityObject
    {
        #region Private Variables
        private long _Id;
        private long _ssaFrommbxId;
        private long _ssaTombxId;
        /// <summary>
        /// Nullable, so a schedule may lack a start or an end; nothing in this class checks that
        /// ActiveFrom comes before ActiveTo.
        /// </summary>
        private DateTime? _ActiveFrom;
        private DateTime? _ActiveTo;
        /// <summary>
        /// Three-state (unset, true or false); unlike Active, it may be null in the store.
        /// </summary>
        private bool? _Daily;
        private bool _Active;
        #endregion

        public Sendschema()
        {
        }

        /// <summary>
        /// Takes Active because it is the only required public non-key scalar; the mailboxes and
        /// the time window stay unset.
        /// </summary>
        public static Sendschema CreateSendschema(long id, bool active)
        {
            return new Sendschema { Id = id, Active = active };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public long Id
        {
            get { return _Id; }
            set
            {
                // Only the key setter compares before notifying, so reassigning the same Id leaves
                // the entity unmodified; the other setters notify on every assignment, even of an
                // equal value.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Protected foreign key of the sending mailbox; public code sets this relation through
        /// FromMailbox.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        protected long ssaFrommbxId
        {
            get { return _ssaFrommbxId; }
            set
            {
                ReportPropertyChanging("ssaFrommbxId");
                _ssaFrommbxId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ssaFrommbxId");
            }
        }

        /// <summary>
        /// Protected foreign key of the receiving mailbox, paired with ToMailbox.
        /// </summary>
        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        protected long ssaTombxId
        {
            get { return _ssaTombxId; }
            set
            {
                ReportPropertyChanging("ssaTombxId");
                _ssaTombxId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ssaTombxId");
            }
        }

        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public DateTime? ActiveFrom
        {
            get { return _ActiveFrom; }
            set
            {
                ReportPropertyChanging("ActiveFrom");
                _ActiveFrom = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ActiveFrom");
            }
        }

        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public DateTime? ActiveTo
        {
            get { return _ActiveTo; }
            set
            {
                ReportPropertyChanging("ActiveTo");
                _ActiveTo = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ActiveTo");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? Daily
        {
            get { return _Daily; }
            set
            {
                ReportPropertyChanging("Daily");
                _Daily = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Daily");
            }
        }

        /// <summary>
        /// Non-nullable and false by default, so a new schedule is inactive unless Active is set,
        /// for example through CreateSendschema.
        /// </summary>
        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        public bool Active
        {
            get { return _Active; }
            set
            {
                ReportPropertyChanging("Active");
                _Active = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Active");
            }
        }

        /// <summary>
        /// Related sending mailbox of the fk_ssaFrommbxId association; null when that end has not
        /// been loaded or attached.
        /// </summary>
        [EdmRelationshipNavigationProperty("mailperformancemonitorModel", "fk_ssaFrommbxId", "tblmailbox_mbx")]
        [SoapIgnore]
        [XmlIgnore]
        [DataMember]
        public Mailbox FromMailbox
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_ssaFrommbxId", "tblmailbox_mbx").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_ssaFrommbxId", "tblmailbox_mbx").Value = value;
            }
        }

        /// <summary>
        /// The setter ignores null, so a null assignment keeps the current reference; a non-null
        /// value initializes the relation with it.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public EntityReference<Mailbox> FromMailboxReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_ssaFrommbxId", "tblmailbox_mbx");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Mailbox>("mailperformancemonitorModel.fk_ssaFrommbxId", "tblmailbox_mbx", value);
                }
            }
        }

        /// <summary>
        /// Same pattern over fk_ssaTombxId; both associations end at the mailbox table and differ
        /// only by relationship name, which has to match the model string exactly.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("mailperformancemonitorModel", "fk_ssaTombxId", "tblmailbox_mbx")]
        [SoapIgnore]
        public Mailbox ToMailbox
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_ssaTombxId", "tblmailbox_mbx").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_ssaTombxId", "tblmailbox_mbx").Value = value;
            }
        }

        /// <summary>
        /// Null assignments are ignored here as well, as with FromMailboxReference.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public EntityReference<Mailbox> ToMailboxReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Mailbox>("mailperformancemonitorModel.fk_ssaTombxId", "tblmailbox_mbx");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Mailbox>("mailperformancemonitorModel.fk_ssaTombxId", "tblmailbox_mbx", value);
                }
            }
        }
    }
}
