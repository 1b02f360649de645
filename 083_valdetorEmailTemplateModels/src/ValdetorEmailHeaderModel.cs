using valdetor.Email.TemplateModels;


namespace valdetor.Email.TemplateModels
{
    public record ValdetorEmailHeaderModel
    {
        public string HomeLink
        {
            get;
            set;
        }
        public string FeaturesLink
        {
            get;
            set;
        }
        public string ContactUsLink
        {
            get;
            set;
        }

        public ValdetorEmailDefaultModel EmailDefaultModel
        {
            get;
            set;
        }

        public ValdetorEmailHeaderModel()
        {
#if UNIVERSITY
            HomeLink = "https://www.product.example/";
            FeaturesLink = "https://www.product.example/features/";
            ContactUsLink = "https://www.product.example/Contact/";
#else
            HomeLink = "https://app.product.example/";
            FeaturesLink = "https://app.product.example/features/";
            ContactUsLink = "https://app.product.example/Contact/";
#endif
            EmailDefaultModel = new ValdetorEmailDefaultModel();
        }

    }
}
