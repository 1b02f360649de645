namespace valdetor.Email.TemplateModels
{
    /// <summary>
    /// The "interesting insight" band of the weekly digest e-mail; the current template shows no field of it.
    /// </summary>
    public class InsightSection
    {
    }
}
