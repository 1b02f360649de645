// Stand-in for the Pek.Markdig.HighlightJs package, which no registry serves.
// Only what valdetor calls: MarkdownPipelineBuilder.UseHighlightJs(). Code blocks are rendered by Markdig as
// usual (<pre><code class="language-x">); the extension adds the "hljs" class that highlight.js styles key on,
// so the browser-side highlight.js (where a page loads it) colours them. No highlighting is done on the server.
using Markdig;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Syntax;

namespace Pek.Markdig.HighlightJs
{
    public static class MarkdownPipelineBuilderExtensions
    {
        public static MarkdownPipelineBuilder UseHighlightJs(this MarkdownPipelineBuilder pipeline)
        {
            pipeline.Extensions.AddIfNotAlready<HighlightJsExtension>();
            return pipeline;
        }
    }

    public class HighlightJsExtension : IMarkdownExtension
    {
        public void Setup(MarkdownPipelineBuilder pipeline)
        {
            pipeline.DocumentProcessed -= AddClass;
            pipeline.DocumentProcessed += AddClass;
        }

        public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
        {
        }

        private static void AddClass(MarkdownDocument document)
        {
            foreach (var block in document.Descendants<CodeBlock>())
                block.GetAttributes().AddClass("hljs");
        }
    }
}
