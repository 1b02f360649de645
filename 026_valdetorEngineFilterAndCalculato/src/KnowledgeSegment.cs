namespace valdetor.Engine.FilterAndCalculator;

using System;

public class KnowledgeSegment
{
	public string Name { get; set; }
	public string Message { get; set; }
	public int WordCount { get; }
	public int CharCount { get; }

	/// <summary>
	/// Gets or sets the actual token count from the API response
	/// More accurate than the estimated EstimatedTokens property
	/// </summary>
	public int? TokenCount { get; set; }

	/// <summary>
	/// Gets or sets the actual generation time from the API response
	/// </summary>
	public TimeSpan? GenerationTime { get; set; }

    /// <summary>
    /// Rough estimate at 2.5 characters per token, e.g. 1000 characters give 400 tokens.
    /// </summary>
    public double EstimatedTokens => CharCount / 2.5;

    public KnowledgeSegment(string name, string message)
	{
		this.Name = name;
		this.Message = message;
		this.WordCount = CountWords(message);
		this.CharCount = CountCharacters(message);
	}

	public static int CountWords(string message)
	{
		if (string.IsNullOrWhiteSpace(message)) {
			return 0;
		}

		// Counts runs of text between spaces, tabs and line breaks, so repeated separators do not
		// add words.
		return message.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length;
	}

	public static int CountCharacters(string input)
	{
		int count = 0;

		if (input == null)
        {
            throw new ArgumentNullException(nameof(input));
        }

        foreach (char c in input) {
			// Carriage returns are skipped so that a CRLF line ending counts as one character, the
			// same as LF.
			if (c != '\r') {
				count++;
			}
		}

		return count;
	}

	public double GetCapacityValue()
	{
		// Fraction of an 80000-word capacity, e.g. 20000 words give 0.25.
		return ((double)this.WordCount / 80000);
	}
}
