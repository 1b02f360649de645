using System.Xml.Serialization;

// The BPMN 2.0 schema types (BPMN20.xsd, BPMNDI.xsd, DC.xsd, DI.xsd) that the discovery code builds,
// with the members it sets; XmlSerializer writes them as BPMN 2.0 XML in the OMG namespaces.
namespace valdetor.Engine.Discovery.Bpmn
{
    public static class BpmnNamespaces
    {
        public const string Model = "http://www.omg.org/spec/BPMN/20100524/MODEL";
        public const string BpmnDi = "http://www.omg.org/spec/BPMN/20100524/DI";
        public const string Dc = "http://www.omg.org/spec/DD/20100524/DC";
        public const string Di = "http://www.omg.org/spec/DD/20100524/DI";
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    [XmlRoot("definitions", Namespace = BpmnNamespaces.Model, IsNullable = false)]
    public class tDefinitions
    {
        public tDefinitions()
        {
            targetNamespace = "http://bpmn.io/schema/bpmn";
        }

        [XmlElement("collaboration", typeof(tCollaboration))]
        [XmlElement("process", typeof(tProcess))]
        public tRootElement[] rootElement { get; set; }

        [XmlElement("BPMNDiagram", Namespace = BpmnNamespaces.BpmnDi)]
        public BPMNDiagram[] BPMNDiagram { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }

        [XmlAttribute(DataType = "anyURI")]
        public string targetNamespace { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public abstract class tBaseElement
    {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public abstract class tRootElement : tBaseElement
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public abstract class tCallableElement : tRootElement
    {
        [XmlAttribute]
        public string name { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tCollaboration : tRootElement
    {
        [XmlElement("participant")]
        public tParticipant[] participant { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tParticipant : tBaseElement
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public System.Xml.XmlQualifiedName processRef { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public enum tProcessType
    {
        None,
        Public,
        Private
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tAuditing : tBaseElement
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tMonitoring : tBaseElement
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tProperty : tBaseElement
    {
        [XmlAttribute]
        public string name { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tLaneSet : tBaseElement
    {
        [XmlAttribute]
        public string name { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public abstract class tArtifact : tBaseElement
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tResourceRole : tBaseElement
    {
        [XmlAttribute]
        public string name { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tCorrelationSubscription : tBaseElement
    {
        [XmlAttribute]
        public System.Xml.XmlQualifiedName correlationKeyRef { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public abstract class tFlowElement : tBaseElement
    {
        [XmlAttribute]
        public string name { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public abstract class tFlowNode : tFlowElement
    {
        [XmlElement("incoming")]
        public System.Xml.XmlQualifiedName[] incoming { get; set; }

        [XmlElement("outgoing")]
        public System.Xml.XmlQualifiedName[] outgoing { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tTask : tFlowNode
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tStartEvent : tFlowNode
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tEndEvent : tFlowNode
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public abstract class tGateway : tFlowNode
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tExclusiveGateway : tGateway
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tParallelGateway : tGateway
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tInclusiveGateway : tGateway
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Model)]
    public class tSequenceFlow : tFlowElement
    {
        [XmlAttribute(DataType = "IDREF")]
        public string sourceRef { get; set; }

        [XmlAttribute(DataType = "IDREF")]
        public string targetRef { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Di)]
    public abstract class DiagramElement
    {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.BpmnDi)]
    public class BPMNDiagram
    {
        [XmlElement(Namespace = BpmnNamespaces.BpmnDi)]
        public BPMNPlane BPMNPlane { get; set; }

        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.BpmnDi)]
    public class BPMNPlane : DiagramElement
    {
        [XmlElement("BPMNShape", typeof(BPMNShape), Namespace = BpmnNamespaces.BpmnDi)]
        [XmlElement("BPMNEdge", typeof(BPMNEdge), Namespace = BpmnNamespaces.BpmnDi)]
        public DiagramElement[] DiagramElement1 { get; set; }

        [XmlAttribute]
        public System.Xml.XmlQualifiedName bpmnElement { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.BpmnDi)]
    public class BPMNShape : DiagramElement
    {
        [XmlElement(Namespace = BpmnNamespaces.Dc)]
        public Bounds Bounds { get; set; }

        [XmlElement(Namespace = BpmnNamespaces.BpmnDi)]
        public BPMNLabel BPMNLabel { get; set; }

        [XmlAttribute]
        public System.Xml.XmlQualifiedName bpmnElement { get; set; }

        [XmlAttribute]
        public bool isHorizontal { get; set; }

        [XmlIgnore]
        public bool isHorizontalSpecified { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.BpmnDi)]
    public class BPMNEdge : DiagramElement
    {
        [XmlElement("waypoint", Namespace = BpmnNamespaces.Di)]
        public Point[] waypoint { get; set; }

        [XmlAttribute]
        public System.Xml.XmlQualifiedName bpmnElement { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.BpmnDi)]
    public class BPMNLabel : DiagramElement
    {
    }

    [XmlType(Namespace = BpmnNamespaces.Dc)]
    public class Bounds
    {
        [XmlAttribute]
        public double x { get; set; }

        [XmlAttribute]
        public double y { get; set; }

        [XmlAttribute]
        public double width { get; set; }

        [XmlAttribute]
        public double height { get; set; }
    }

    [XmlType(Namespace = BpmnNamespaces.Dc)]
    public class Point
    {
        [XmlAttribute]
        public double x { get; set; }

        [XmlAttribute]
        public double y { get; set; }
    }
}
