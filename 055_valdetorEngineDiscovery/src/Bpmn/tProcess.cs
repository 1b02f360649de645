using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System;

namespace valdetor.Engine.Discovery.Bpmn
{
    [Serializable()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://www.omg.org/spec/BPMN/20100524/MODEL")]
    [XmlRoot("process", Namespace = "http://www.omg.org/spec/BPMN/20100524/MODEL", IsNullable = false)]
    public class tProcess : tCallableElement
    {

        private tAuditing auditingField;

        private tMonitoring monitoringField;

        private tProperty[] propertyField;

        private tLaneSet[] laneSetField;

        private tFlowElement[] flowElementField;

        private tArtifact[] artifactField;

        private tResourceRole[] resourceRoleField;

        private tCorrelationSubscription[] correlationSubscriptionField;

        private System.Xml.XmlQualifiedName[] supportsField;

        private tProcessType processTypeField;

        private bool isClosedField;

        private bool isExecutableField;

        private bool isExecutableFieldSpecified;

        private System.Xml.XmlQualifiedName definitionalCollaborationRefField;

        public tProcess()
        {
            this.processTypeField = tProcessType.None;
            this.isClosedField = false;
        }

        public tAuditing auditing
        {
            get
            {
                return this.auditingField;
            }
            set
            {
                this.auditingField = value;
            }
        }

        public tMonitoring monitoring
        {
            get
            {
                return this.monitoringField;
            }
            set
            {
                this.monitoringField = value;
            }
        }

        [XmlElement("property")]
        public tProperty[] property
        {
            get
            {
                return this.propertyField;
            }
            set
            {
                this.propertyField = value;
            }
        }

        [XmlElement("laneSet")]
        public tLaneSet[] laneSet
        {
            get
            {
                return this.laneSetField;
            }
            set
            {
                this.laneSetField = value;
            }
        }

        [XmlElement("flowElement")]
        [XmlElement("task", typeof(tTask))]
        [XmlElement("startEvent", typeof(tStartEvent))]
        [XmlElement("endEvent", typeof(tEndEvent))]
        [XmlElement("exclusiveGateway", typeof(tExclusiveGateway))]
        [XmlElement("parallelGateway", typeof(tParallelGateway))]
        [XmlElement("inclusiveGateway", typeof(tInclusiveGateway))]
        [XmlElement("sequenceFlow", typeof(tSequenceFlow))]
        public tFlowElement[] flowElement
        {
            get
            {
                return this.flowElementField;
            }
            set
            {
                this.flowElementField = value;
            }
        }

        [XmlElement("artifact")]
        public tArtifact[] artifact
        {
            get
            {
                return this.artifactField;
            }
            set
            {
                this.artifactField = value;
            }
        }

        [XmlElement("resourceRole")]
        public tResourceRole[] resourceRole
        {
            get
            {
                return this.resourceRoleField;
            }
            set
            {
                this.resourceRoleField = value;
            }
        }

        [XmlElement("correlationSubscription")]
        public tCorrelationSubscription[] correlationSubscription
        {
            get
            {
                return this.correlationSubscriptionField;
            }
            set
            {
                this.correlationSubscriptionField = value;
            }
        }

        [XmlElement("supports")]
        public System.Xml.XmlQualifiedName[] supports
        {
            get
            {
                return this.supportsField;
            }
            set
            {
                this.supportsField = value;
            }
        }

        [XmlAttribute()]
        [DefaultValue(tProcessType.None)]
        public tProcessType processType
        {
            get
            {
                return this.processTypeField;
            }
            set
            {
                this.processTypeField = value;
            }
        }

        [XmlAttribute()]
        [DefaultValue(false)]
        public bool isClosed
        {
            get
            {
                return this.isClosedField;
            }
            set
            {
                this.isClosedField = value;
            }
        }

        [XmlAttribute()]
        public bool isExecutable
        {
            get
            {
                return this.isExecutableField;
            }
            set
            {
                this.isExecutableField = value;
            }
        }

        [XmlIgnore()]
        public bool isExecutableSpecified
        {
            get
            {
                return this.isExecutableFieldSpecified;
            }
            set
            {
                this.isExecutableFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public System.Xml.XmlQualifiedName definitionalCollaborationRef
        {
            get
            {
                return this.definitionalCollaborationRefField;
            }
            set
            {
                this.definitionalCollaborationRefField = value;
            }
        }
    }
}
