/*
 * Saves a DataTable to an XML file with its schema embedded and loads it back into a new table.
 * Each method maps failures to a DataTableIOResult instead of throwing. Catch clauses run from
 * derived to base types, so the more specific messages are used.
 */
using System;
using System.Data;
using System.IO;
using System.Security;
using System.Xml;

namespace valdetor.Engine.IO.Tables
{
	public class DataTableXmlHelper
	{
		public static DataTableIOResult WriteToXmlFile(DataTable table, string filename)
		{
			var result = new DataTableIOResult {Table = table, Success = true};

			try
			{
				// Writes the data together with its schema, so a later read can rebuild the column
				// types without inferring them.
				table.WriteXml(filename, XmlWriteMode.WriteSchema);
			}
			catch (ArgumentException ex)
			{
				result.SetException("Invalid file name: " + ex.Message, ex);
			}
			catch (DirectoryNotFoundException ex)
			{
				// DirectoryNotFoundException derives from IOException, so it must be caught first;
				// the message names the path instead of the exception text.
				result.SetException("Directory not found: " + filename, ex);
			}
			catch (IOException ex)
			{
				result.SetException("I/O error: " + ex.Message, ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				result.SetException("Unauthorized Access: " + ex.Message, ex);
			}
			catch (SecurityException ex)
			{
				result.SetException("Security error: " + ex.Message, ex);
			}
			catch (XmlException ex)
			{
				result.SetException("XML serialization error: " + ex.Message, ex);
			}
			catch (ConstraintException ex)
			{
				result.SetException("Data constraint violation: " + ex.Message, ex);
			}
			catch (Exception ex)
			{
				result.SetException("Unexpected error: " + ex.Message, ex);
			}

			return result;
		}

		public static DataTableIOResult ReadFromXml(string filename)
		{
			// Table stays null unless ReadXml completes.
			var result = new DataTableIOResult {Table = null, Success = true};

			try
			{
				var table = new DataTable();
				// A new DataTable has no columns, so this relies on the schema that WriteToXmlFile
				// embeds in the file.
				table.ReadXml(filename);

				result.Table = table;
				result.Success = true;
			}
			catch (FileNotFoundException ex)
			{
				result.SetException("The specified file was not found.", ex);
			}
			catch (DirectoryNotFoundException ex)
			{
				result.SetException("Directory not found: " + filename, ex);
			}
			catch (IOException ex)
			{
				result.SetException("An I/O error occurred while opening the file.", ex);
			}
			catch (XmlException ex)
			{
				result.SetException("The file does not contain valid XML.", ex);
			}
			catch (ConstraintException ex)
			{
				// ConstraintException is a DataException, so this clause must come before the
				// DataException one.
				result.SetException("The data violates a constraint defined in the DataTable.", ex);
			}
			catch (DataException ex)
			{ 
				result.SetException("The data is incompatible with the DataTable schema.", ex);
			}
			catch (Exception ex)
			{
				result.SetException("An unexpected error occurred: " + ex.Message, ex);
			}

			return result;
		}
	}
}
