/// <summary>
/// Holds a predicted classification and its explanation as two strings.
/// </summary>
public class LlmPredictcategoryResult
{
    public string predicted_classification { get; set; }

    public string explanation { get; set; }
}
