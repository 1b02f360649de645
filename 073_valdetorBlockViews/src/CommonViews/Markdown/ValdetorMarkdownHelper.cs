using Markdig;
using Markdig.Renderers.Html;
using Markdig.Syntax;

namespace valdetor.BlockViews.CommonViews.Markdown
{
    /// <summary>
    /// Turns markdown into HTML in the theme's colours: headings in the header text colour,
    /// paragraphs in the body text colour.
    /// </summary>
    public class ValdetorMarkdownHelper
    {
        private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();

        private readonly string headerTextColor;
        private readonly string bodyTextColor;

        public ValdetorMarkdownHelper(string headerTextColor, string bodyTextColor)
        {
            this.headerTextColor = headerTextColor;
            this.bodyTextColor = bodyTextColor;
        }

        public string ToHtml(string markdown)
        {
            var document = Markdig.Markdown.Parse(markdown, Pipeline);
            foreach (var heading in document.Descendants<HeadingBlock>())
                heading.GetAttributes().AddProperty("style", $"color:{headerTextColor};");
            foreach (var paragraph in document.Descendants<ParagraphBlock>())
                paragraph.GetAttributes().AddProperty("style", $"color:{bodyTextColor};");
            return Markdig.Markdown.ToHtml(document, Pipeline);
        }
    }
}
