using System.IO;
using System.IO.Compression;
using valdetor.IO.Xes;

namespace valdetor.Tests.Enrichment;

public class XesLogTests
{
    private const string Xes = """
        <?xml version="1.0" encoding="UTF-8"?>
        <log xes.version="1.0" xmlns="http://www.xes-standard.org/">
          <trace>
            <string key="concept:name" value="T1"/>
            <float key="Amount" value="120.5"/>
            <event><string key="concept:name" value="Create"/><string key="org:resource" value="Ann"/><date key="time:timestamp" value="2024-05-06T09:00:00.000+02:00"/><int key="Lines" value="3"/></event>
            <event><string key="concept:name" value="Pay"/><string key="org:resource" value="Bob"/><date key="time:timestamp" value="2024-05-06T12:30:00.000+02:00"/><int key="Lines" value="4"/></event>
          </trace>
          <trace>
            <string key="concept:name" value="T2"/>
            <float key="Amount" value="80"/>
            <event><string key="concept:name" value="Create"/><date key="time:timestamp" value="2024-05-07T08:00:00.000Z"/><string key="Lines" value="n/a"/></event>
            <event><string key="concept:name" value="Cancel"/></event>
          </trace>
        </log>
        """;

    private static string Write(string name, bool gzip)
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
        using var file = File.Create(path);
        using Stream target = gzip ? new GZipStream(file, CompressionLevel.Fastest) : file;
        using var writer = new StreamWriter(target);
        writer.Write(Xes);
        return path;
    }

    [Fact]
    public void XesLogIsReadIntoCasesEventsAndTypedAttributes()
    {
        var path = Write(".xes", gzip: false);
        try
        {
            var log = new XesHelper().LoadAndConvert(path);

            Assert.Equal(new[] { "T1", "T2" }, log.CaseView.Rows.Select(c => c.CaseIdString));
            Assert.Equal("Create|Pay", log.CaseView.Rows[0].VariantFullString);
            // The event without a time is left out.
            Assert.Equal("Create", log.CaseView.Rows[1].VariantFullString);
            Assert.Equal(120.5, (double)log.CaseView.Rows[0].GetValue("case:Amount"));
            var first = log.CaseView.Rows[0].Events.First();
            Assert.Equal(new DateTime(2024, 5, 6, 7, 0, 0), (DateTime)first.GetValue("time:timestamp"));
            Assert.Equal("Ann", first.GetValue("org:resource"));
            // Lines came as int and as string, so it is kept as text.
            Assert.Equal("3", first.GetValue("Lines"));
            Assert.Equal("org:resource", log.EventTable.ResourceColumnName);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void GzippedXesIsReadAndConvertingWithoutColumnsFails()
    {
        var path = Write(".xes.gz", gzip: true);
        try
        {
            var helper = new XesHelper();
            helper.LoadFile(path);
            Assert.Throws<InvalidOperationException>(() => helper.ConvertLogDataToSuperLog());

            helper.AutoDetectColumns();
            Assert.Equal("case:concept:name", helper.CaseIdColumnName);
            Assert.Equal(3, helper.ConvertLogDataToSuperLog().CaseView.GetEventCount());
        }
        finally { File.Delete(path); }
    }
}
