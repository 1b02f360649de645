/*
 * Carries generated HTML alongside error messages, and reports failure when any errors exist.
 */
using System.Linq;

namespace valdetor.Email.TemplateGenerator
{
    public record EmailGeneratorResult
    {
        public string Html { get; set; }

        public System.Collections.Generic.List<string> Errors { get; set; }

        /// <summary>
        /// A null Errors list counts as no error, the same as an empty one.
        /// </summary>
        public bool HasError => Errors?.Any() ?? false;
    }
}
