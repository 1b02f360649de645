/*
 * Holds an email footer's social media links and a nested default model, all preset by the
 * constructor.
 */
namespace valdetor.Email.TemplateModels
{
    public record ValdetorEmailFooterModel
    {
        public ValdetorEmailFooterModel()
        {
	        FacebookLink = "https://www.facebook.com/examplecompany/";
	        TwitterLink = "https://twitter.com/example_company";
	        LinkedInLink = "https://www.linkedin.com/company/examplecompany/";
	        YoutubeLink = "https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID";
	        // A new default model for each footer keeps a logo change on one footer from affecting
	        // others.
	        EmailDefaultModel = new ValdetorEmailDefaultModel();
        }

        public string FacebookLink { get; set; }

        public string TwitterLink { get; set; }

        public string LinkedInLink { get; set; }

        public string YoutubeLink { get; set; }

        public ValdetorEmailDefaultModel EmailDefaultModel { get; set; }
    }
}
