using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using DocumentFormat.OpenXml.Packaging;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// Builds the PowerPoint deck of an insights report: a title slide, the executive overview,
    /// one slide per completed section (its summary and metrics) and a closing slide with the
    /// recommendations.
    /// </summary>
    public class InsightsPowerPointBuilder
    {
        private const string PresentationNs = "http://schemas.openxmlformats.org/presentationml/2006/main";
        private const string DrawingNs = "http://schemas.openxmlformats.org/drawingml/2006/main";
        private const string RelationshipNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        public byte[] Build(List<InsightsSectionResult> sections, ExecutiveOverviewNarrative? overview, string datasetName,
            Dictionary<string, List<ExtractedMetric>> metricsBySection)
        {
            var slides = new List<(string Title, List<string> Lines)>
            {
                ($"{datasetName} - AI Insights Report", new List<string> { $"Generated {DateTime.UtcNow:yyyy-MM-dd}" }),
                ("Executive Overview", OverviewLines(sections, overview))
            };

            var completed = sections.Where(s => s.Status == InsightsSectionStatus.Complete).ToList();
            foreach (var section in completed)
            {
                var lines = new List<string>();
                var narrative = section.GetNarrative();
                if (!string.IsNullOrWhiteSpace(narrative?.Summary))
                {
                    lines.Add(narrative!.Summary);
                }

                if (metricsBySection != null && metricsBySection.TryGetValue(section.SectionType.ToString(), out var metrics))
                {
                    lines.AddRange(metrics.Where(m => m.IsAvailable).Select(m => $"{m.Name}: {m.FormattedValue ?? m.Value?.ToString()}"));
                }

                slides.Add((section.DisplayName, lines));
            }

            var recommendations = completed.SelectMany(s => s.GetNarrative()?.Recommendations ?? new List<string>()).ToList();
            if (!string.IsNullOrWhiteSpace(overview?.Conclusion))
            {
                recommendations.Insert(0, overview!.Conclusion);
            }
            slides.Add(("Recommendations", recommendations));

            return Write(slides);
        }

        private static List<string> OverviewLines(List<InsightsSectionResult> sections, ExecutiveOverviewNarrative? overview)
        {
            var lines = new List<string>();
            if (overview != null)
            {
                lines.AddRange(new[] { overview.Verdict, overview.Overview }.Where(t => !string.IsNullOrWhiteSpace(t)));
                lines.AddRange(overview.Strengths.Select(s => $"Strength: {s}"));
                lines.AddRange(overview.RedFlags.Select(r => $"Red flag: {r}"));
            }

            lines.Add($"{sections.Count(s => s.Status == InsightsSectionStatus.Complete)} of {sections.Count} sections complete");
            return lines;
        }

        private static byte[] Write(List<(string Title, List<string> Lines)> slides)
        {
            using var stream = new MemoryStream();
            using (var document = PresentationDocument.Create(stream, DocumentFormat.OpenXml.PresentationDocumentType.Presentation))
            {
                var presentationPart = document.AddPresentationPart();
                var masterPart = presentationPart.AddNewPart<SlideMasterPart>("rId1");
                var layoutPart = masterPart.AddNewPart<SlideLayoutPart>("rId1");
                var themePart = masterPart.AddNewPart<ThemePart>("rId2");
                layoutPart.AddPart(masterPart, "rId1");
                presentationPart.AddPart(themePart, "rId2");

                Feed(themePart, ThemeXml);
                Feed(layoutPart, $"<p:sldLayout xmlns:p=\"{PresentationNs}\" xmlns:a=\"{DrawingNs}\" xmlns:r=\"{RelationshipNs}\" type=\"blank\"><p:cSld name=\"Blank\">{EmptyTree}</p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>");
                Feed(masterPart, $"<p:sldMaster xmlns:p=\"{PresentationNs}\" xmlns:a=\"{DrawingNs}\" xmlns:r=\"{RelationshipNs}\"><p:cSld>{EmptyTree}</p:cSld>" +
                    "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>" +
                    "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>");

                var slideIds = new StringBuilder();
                for (var i = 0; i < slides.Count; i++)
                {
                    var relId = $"rId{i + 10}";
                    var slidePart = presentationPart.AddNewPart<SlidePart>(relId);
                    slidePart.AddPart(layoutPart, "rId1");
                    Feed(slidePart, SlideXml(slides[i].Title, slides[i].Lines));
                    slideIds.Append($"<p:sldId id=\"{256 + i}\" r:id=\"{relId}\"/>");
                }

                Feed(presentationPart, $"<p:presentation xmlns:p=\"{PresentationNs}\" xmlns:a=\"{DrawingNs}\" xmlns:r=\"{RelationshipNs}\">" +
                    "<p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst>" +
                    $"<p:sldIdLst>{slideIds}</p:sldIdLst><p:sldSz cx=\"12192000\" cy=\"6858000\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
            }

            return stream.ToArray();
        }

        private static void Feed(OpenXmlPart part, string xml)
        {
            using var data = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            part.FeedData(data);
        }

        private const string EmptyTree = "<p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/></p:spTree>";

        private static string SlideXml(string title, List<string> lines)
        {
            var body = new StringBuilder();
            foreach (var line in lines.DefaultIfEmpty(string.Empty))
            {
                body.Append($"<a:p><a:r><a:rPr lang=\"en-US\" sz=\"1800\"/><a:t>{SecurityElement.Escape(line)}</a:t></a:r></a:p>");
            }

            return $"<p:sld xmlns:p=\"{PresentationNs}\" xmlns:a=\"{DrawingNs}\" xmlns:r=\"{RelationshipNs}\"><p:cSld><p:spTree>" +
                "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>" +
                TextBox(2, "Title", 457200, 304800, 11277600, 914400,
                    $"<a:p><a:r><a:rPr lang=\"en-US\" sz=\"3200\" b=\"1\"/><a:t>{SecurityElement.Escape(title)}</a:t></a:r></a:p>") +
                TextBox(3, "Body", 457200, 1371600, 11277600, 5029200, body.ToString()) +
                "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>";
        }

        private static string TextBox(int id, string name, long x, long y, long cx, long cy, string paragraphs) =>
            $"<p:sp><p:nvSpPr><p:cNvPr id=\"{id}\" name=\"{name}\"/><p:cNvSpPr txBox=\"1\"/><p:nvPr/></p:nvSpPr>" +
            $"<p:spPr><a:xfrm><a:off x=\"{x}\" y=\"{y}\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr>" +
            $"<p:txBody><a:bodyPr wrap=\"square\"><a:normAutofit/></a:bodyPr><a:lstStyle/>{paragraphs}</p:txBody></p:sp>";

        private static string Fills(string inner) => inner + inner + inner;

        private static readonly string ThemeXml =
            $"<a:theme xmlns:a=\"{DrawingNs}\" name=\"Insights\"><a:themeElements>" +
            "<a:clrScheme name=\"Insights\"><a:dk1><a:srgbClr val=\"000000\"/></a:dk1><a:lt1><a:srgbClr val=\"FFFFFF\"/></a:lt1>" +
            "<a:dk2><a:srgbClr val=\"1F2937\"/></a:dk2><a:lt2><a:srgbClr val=\"F3F4F6\"/></a:lt2>" +
            "<a:accent1><a:srgbClr val=\"2563EB\"/></a:accent1><a:accent2><a:srgbClr val=\"10B981\"/></a:accent2>" +
            "<a:accent3><a:srgbClr val=\"F59E0B\"/></a:accent3><a:accent4><a:srgbClr val=\"EF4444\"/></a:accent4>" +
            "<a:accent5><a:srgbClr val=\"8B5CF6\"/></a:accent5><a:accent6><a:srgbClr val=\"6B7280\"/></a:accent6>" +
            "<a:hlink><a:srgbClr val=\"2563EB\"/></a:hlink><a:folHlink><a:srgbClr val=\"7C3AED\"/></a:folHlink></a:clrScheme>" +
            "<a:fontScheme name=\"Insights\"><a:majorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont>" +
            "<a:minorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme>" +
            "<a:fmtScheme name=\"Insights\">" +
            "<a:fillStyleLst>" + Fills("<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>") + "</a:fillStyleLst>" +
            "<a:lnStyleLst>" + Fills("<a:ln w=\"9525\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln>") + "</a:lnStyleLst>" +
            "<a:effectStyleLst>" + Fills("<a:effectStyle><a:effectLst/></a:effectStyle>") + "</a:effectStyleLst>" +
            "<a:bgFillStyleLst>" + Fills("<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>") + "</a:bgFillStyleLst>" +
            "</a:fmtScheme></a:themeElements></a:theme>";
    }
}
