using System.Text.Json;

namespace valdetor.Email.TemplateModels;

public record GridEmailSettings
{
	/// <summary>
	/// Number of rows to include in scheduled grid emails
	/// </summary>
	public int EmailRowCount { get; set; }

	/// <summary>
	/// Number of columns to include in scheduled grid emails
	/// </summary>
	public int EmailColumnCount { get; set; }

	/// <summary>
	/// Flag to determine if we attach the CSV to the email
	/// </summary>
	public bool DontSendCsvWithEmail { get; set; }

	/// <summary>
	/// Defaults are 5 rows and 5 columns, with the CSV attached because the flag is phrased
	/// negatively.
	/// </summary>
	public GridEmailSettings()
	{
		EmailRowCount = 5;
		EmailColumnCount = 5;
		DontSendCsvWithEmail = false;
	}


	/// <summary>
	/// Parses a JSON string into a GridEmailSettings object
	/// </summary>
	/// <param name="json">JSON string to parse</param>
	/// <returns>Parsed GridEmailSettings object or a new instance with default values if parsing fails</returns>
	public static GridEmailSettings Parse(string json)
	{
		if (string.IsNullOrWhiteSpace(json))
		{
			return new GridEmailSettings();
		}

		try
		{
			// Keys missing from the JSON keep these constructor defaults, and key names match
			// case-sensitively. For example, {"EmailRowCount":10} gives 10 rows and 5 columns. The
			// JSON literal null also yields defaults.
			return JsonSerializer.Deserialize<GridEmailSettings>(json) ?? new GridEmailSettings();
		}
		catch
		{
			// Malformed JSON or mismatched value types fall back to defaults instead of throwing.
			return new GridEmailSettings();
		}
	}

	/// <summary>
	/// Converts GridEmailSettings to a JSON string
	/// </summary>
	/// <param name="settings">Settings to convert to JSON</param>
	/// <returns>JSON string representation or an empty string if conversion fails</returns>
	public static string Parse(GridEmailSettings? settings)
	{
		// Parse(string) reads this empty string back as default settings.
		if (settings == null)
		{
			return string.Empty;
		}

		try
		{
			return JsonSerializer.Serialize(settings);
		}
		catch
		{
			return string.Empty;
		}
	}
}
