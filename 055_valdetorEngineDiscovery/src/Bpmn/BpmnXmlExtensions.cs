using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using valdetor.Engine.Discovery.Bpmn;

/// <summary>
/// Writes a BPMN definitions tree as BPMN 2.0 XML (UTF-8, with the usual bpmn/bpmndi/dc/di prefixes).
/// </summary>
public static class BpmnXmlExtensions
{
    private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(tDefinitions));

    public static string ToXmlString(this tDefinitions definitions)
    {
        var namespaces = new XmlSerializerNamespaces();
        namespaces.Add("bpmn", BpmnNamespaces.Model);
        namespaces.Add("bpmndi", BpmnNamespaces.BpmnDi);
        namespaces.Add("dc", BpmnNamespaces.Dc);
        namespaces.Add("di", BpmnNamespaces.Di);

        using var stream = new MemoryStream();
        var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
        using (var writer = XmlWriter.Create(stream, settings))
        {
            Serializer.Serialize(writer, definitions, namespaces);
        }
        return Encoding.UTF8.GetString(stream.ToArray());
    }
}
