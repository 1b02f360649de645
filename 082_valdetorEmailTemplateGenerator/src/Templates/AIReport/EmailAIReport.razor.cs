/*
 * Renders an AI-generated report as an email body by rewriting its HTML so that each common tag
 * carries an inline style attribute. Colours come from the injected template details when they are
 * present, otherwise from the application theme. Initialization must run first: it checks that the
 * injected details exist and stamps the template version on them. After that, StyledContent passes
 * Content through ApplyInlineStyles, which runs one regex replacement per tag kind, in order.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Email.TemplateModels;
using System;

namespace valdetor.Email.TemplateGenerator.Templates.AIReport;

public partial class EmailAIReport : ComponentBase
{
	/// <summary>
	/// Raw report HTML; a null value is treated as empty by StyledContent.
	/// </summary>
	[Parameter]
	public string Content { get; set; }

	[Parameter]
	public string AttachmentNote { get; set; }

	/// <summary>
	/// Filled in by dependency injection before OnInitialized runs, so the version stamp written
	/// there lands on this injected instance.
	/// </summary>
	[Inject]
	private EmailTemplateDetails TemplateDetails { get; set; }

	/// <summary>
	/// Gets the content with inline styles applied to HTML elements.
	/// </summary>
	public string StyledContent => ApplyInlineStyles(Content ?? string.Empty);

	/// <inheritdoc/>
	protected override void OnInitialized()
	{
		// The guard runs before the version write, so a missing registration fails here with a
		// clear exception instead of a NullReferenceException on the next line.
		ArgumentNullException.ThrowIfNull(TemplateDetails, "TemplateDetails in EmailAIReport should never be null");
		TemplateDetails.TemplateVersion = "2024.001";
		base.OnInitialized();
	}

	/// <summary>
	/// Gets a color value by name from the template details or falls back to the default theme.
	/// </summary>
	/// <param name="name">The name of the color to retrieve.</param>
	/// <returns>The hex color value.</returns>
	private string GetColor(string name)
	{
		// A null dictionary and a missing key are handled the same way: both skip to the theme
		// lookup.
		if (TemplateDetails?.ApplicationColors != null && TemplateDetails.ApplicationColors.TryGetValue(name, out var color))
		{
			return color;
		}
		// The theme is only consulted when the template details supply no entry for this name.
		return valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetHexColorFromName(name);
	}

	/// <summary>
	/// Applies inline CSS styles to HTML elements because email clients strip <style> tags.
	/// </summary>
	/// <param name="html">The HTML content to process.</param>
	/// <returns>The HTML content with inline styles applied.</returns>
	private string ApplyInlineStyles(string html)
	{
		// Whitespace-only input is returned unchanged, so no colour lookups happen for empty
		// content.
		if (string.IsNullOrWhiteSpace(html))
		{
			return html;
		}

		// All four colours are resolved once per call and then reused across every tag rule below.
		var primaryColor = GetColor("primary");
		var textColor = GetColor("headertext");
		var bodyColor = GetColor("bodytext");
		var bgAlternate = GetColor("containerwrapper-alternate");

		// Common font stack for email clients
		var fontStack = "font-family: Poppins, Arial, sans-serif; font-size: 16px; line-height: 1.6; color: " + textColor + ";";

		// Headings
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<h1([^>]*)>", $"<h1$1 style=\"font-family: Poppins, Arial, sans-serif; font-size: 28px; font-weight: 700; color: {primaryColor}; margin: 24px 0 16px 0; padding: 0; border-bottom: 2px solid {primaryColor}; padding-bottom: 8px;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		// Each rule keeps the tag's existing attributes through $1 and appends the style after
		// them, so <h2 class="x"> becomes <h2 class="x" style="...">.
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<h2([^>]*)>", "<h2$1 style=\"font-family: Poppins, Arial, sans-serif; font-size: 22px; font-weight: 600; color: " + primaryColor + "; margin: 20px 0 12px 0; padding: 0;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		// Headings shrink from 28px down to 16px; h1 and h2 use the primary colour, while h3 and
		// h4 use the header text colour.
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<h3([^>]*)>", "<h3$1 style=\"font-family: Poppins, Arial, sans-serif; font-size: 18px; font-weight: 600; color: " + textColor + "; margin: 16px 0 10px 0; padding: 0;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<h4([^>]*)>", "<h4$1 style=\"font-family: Poppins, Arial, sans-serif; font-size: 16px; font-weight: 600; color: " + textColor + "; margin: 14px 0 8px 0; padding: 0;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// Paragraphs
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<p\b([^>]*)>", "<p$1 style=\"" + fontStack + " margin: 0 0 16px 0; padding: 0;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// Lists
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<ul([^>]*)>", "<ul$1 style=\"" + fontStack + " margin: 0 0 16px 0; padding-left: 24px;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		// Ordered lists get the same font stack, margin and 24px indent as unordered ones, so both
		// list kinds line up the same way.
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<ol([^>]*)>", "<ol$1 style=\"" + fontStack + " margin: 0 0 16px 0; padding-left: 24px;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		// List items use a smaller 8px bottom margin than the 16px on paragraphs and lists, so
		// items sit closer together.
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<li([^>]*)>", "<li$1 style=\"" + fontStack + " margin: 0 0 8px 0;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// Tables
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<table([^>]*)>", "<table$1 style=\"border-collapse: collapse; width: 100%; margin: 16px 0; font-family: Poppins, Arial, sans-serif; font-size: 14px;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		// The \b makes <th> match while <thead> does not, because "e" after "th" is a word
		// character; header cells get white text on the primary colour.
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<th\b([^>]*)>", "<th$1 style=\"background-color: " + primaryColor + "; color: white; padding: 12px 8px; text-align: left; border: 1px solid #ddd; font-weight: 600;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		// Data cells use the header text colour with the same 1px #ddd border as header cells, so
		// the grid looks the same throughout.
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<td([^>]*)>", "<td$1 style=\"padding: 10px 8px; border: 1px solid #ddd; color: " + textColor + ";\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		// Row borders add a bottom line inside the collapsed table.
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<tr([^>]*)>", "<tr$1 style=\"border-bottom: 1px solid #ddd;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// Code blocks
		// Simple approach: add styling to code elements
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<code([^>]*)>(?![\s\S]*?</pre>)", "<code$1 style=\"font-family: 'Courier New', Consolas, monospace; background-color: " + bgAlternate + "; padding: 2px 6px; border-radius: 3px; font-size: 14px;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		// Preformatted blocks use fixed dark background and light text colours that do not depend
		// on the theme.
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<pre([^>]*)>", "<pre$1 style=\"background-color: #1e1e1e; color: #d4d4d4; padding: 16px; border-radius: 6px; overflow-x: auto; margin: 16px 0; font-family: 'Courier New', Consolas, monospace; font-size: 14px; line-height: 1.4;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// Blockquotes
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<blockquote([^>]*)>", $"<blockquote$1 style=\"border-left: 4px solid {primaryColor}; margin: 16px 0; padding: 12px 20px; background-color: {bgAlternate}; font-style: italic; color: {textColor};\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// Links
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<a([^>]*)>", "<a$1 style=\"color: " + primaryColor + "; text-decoration: underline;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// Horizontal rules
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<hr([^>]*)>", "<hr$1 style=\"border: none; border-top: 1px solid #ddd; margin: 24px 0;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// Strong/Bold
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<strong([^>]*)>", "<strong$1 style=\"font-weight: 700;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// Emphasis/Italic
		html = System.Text.RegularExpressions.Regex.Replace(html, @"<em([^>]*)>", "<em$1 style=\"font-style: italic;\">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// The result is the input with style attributes added to the matched opening tags; closing
		// tags and text are left as they were.
		return html;
	}
}
