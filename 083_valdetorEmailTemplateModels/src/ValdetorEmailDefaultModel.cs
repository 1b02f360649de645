/*
 * Supplies a logo address preset by the constructor, which callers may replace after construction.
 */
namespace valdetor.Email.TemplateModels
{
    public record ValdetorEmailDefaultModel
    {
        public ValdetorEmailDefaultModel()
        {
	        LogoUrl = "https://brand.example/images/logo-dark-text-no-background.png";
        }

        public string LogoUrl { get; set; }
    }
}
