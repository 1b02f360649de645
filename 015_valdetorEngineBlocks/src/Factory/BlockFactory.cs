/*
 * Builds notebook blocks and their operators from saved settings. Operators are found by
 * reflection: each Generate method scans every type in every loaded assembly for one whose simple
 * name equals the stored operator name, and creates it with its parameterless constructor.
 * CreateBlockFromSetting dispatches on the block type to a Create...FromSettings method. That
 * method copies the common fields, attaches the generated operator, loads its settings and can
 * swap the block id through a shared ReplaceGuidsList. Depending on the method, a lookup miss
 * either throws or returns null.
 */
using System;
using valdetor.Engine.Blocks.AlertOperators;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.Engine.Blocks.Factory
{
	public class BlockFactory
	{
		/// <summary>
		/// Returns dynamic, so callers only learn at run time whether the created object has the
		/// members they use.
		/// </summary>
		public static dynamic GenerateCalculator(string blockOperatorName)
		{
			var sampleCalc = new CalculatorActivityFrequency();

			// Matching uses Type.Name without the namespace, so the first type with that name in
			// assembly enumeration order wins, whatever its namespace or base type.
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (var classType in assembly.GetTypes())
				{
					if (classType.Name == blockOperatorName)
					{
						// Activator.CreateInstance needs a public parameterless constructor and
						// throws if the type has none.
						return Activator.CreateInstance(classType);
					}
				}
			}

			throw new ArgumentException("Couldn't generate calculator: " + blockOperatorName);
		}

		/// <summary>
		/// Uses the same lookup as GenerateCalculator, but a name that matches no type gives null
		/// instead of an exception. Settings are applied through a dynamic call, which fails at run
		/// time if the type has no LoadSettingsFromText(string).
		/// </summary>
		public static dynamic GenerateCalculatorAndLoadSettings(string blockOperatorName, string? blockSettinsg)
		{
			var sampleCalc = new CalculatorActivityFrequency();

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (var classType in assembly.GetTypes())
				{
					if (classType.Name == blockOperatorName)
					{
						dynamic result = Activator.CreateInstance(classType);
						if (result != null)
						{
							if (blockSettinsg != null)
							{
								result.LoadSettingsFromText(blockSettinsg);
							}
							return result;
						}
					}
				}
			}

			return null;
		}

		public static IFilter GenerateFilter(string blockOperatorName)
		{
			var sampleCalc = new CalculatorActivityFrequency();

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (var classType in assembly.GetTypes())
				{
					if (classType.Name == blockOperatorName)
					{
						var result = Activator.CreateInstance(classType);
						if (result == null)
							return null;
						// The cast throws InvalidCastException when the matched type does not
						// implement IFilter.
						return (IFilter)result;
					}
				}
			}

			throw new ArgumentException("Couldn't generate filter: " + blockOperatorName);
		}

		public static IFilter GenerateFilterAndLoadSettings(string blockOperatorName, string? block_settings)
		{
			var sampleCalc = new CalculatorActivityFrequency();

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (var classType in assembly.GetTypes())
				{
					if (classType.Name == blockOperatorName)
					{
						// Because of the as cast, a matched type that is not an IFilter yields
						// null, and no later type with the same name is tried.
						var result = Activator.CreateInstance(classType) as IFilter;
						if (result == null)
							return null;
						if (block_settings != null)
							result.LoadSettingsFromText(block_settings);
						return result;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Works like GenerateFilter: an unknown name throws, and a matched type that is not an
		/// AlertOperatorBase fails at the cast.
		/// </summary>
		public static AlertOperatorBase GenerateAlertOperator(string blockOperatorName)
		{
			var sampleCalc = new CalculatorActivityFrequency();

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (var classType in assembly.GetTypes())
				{
					if (classType.Name == blockOperatorName)
					{
						var result = Activator.CreateInstance(classType);
						if (result == null)
							return null;
						return (AlertOperatorBase)result;
					}
				}
			}

			throw new ArgumentException("Couldn't generate filter: " + blockOperatorName);
		}

		/// <summary>
		/// Works like GenerateFilter: an unknown name throws, and a matched type that is not a
		/// SelectorBase fails at the cast.
		/// </summary>
		public static SelectorBase GenerateSelectorOperator(string blockOperatorName)
		{
			var sampleCalc = new CalculatorActivityFrequency();

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (var classType in assembly.GetTypes())
				{
					if (classType.Name == blockOperatorName)
					{
						var result = Activator.CreateInstance(classType);
						if (result == null)
							return null;
						return (SelectorBase)result;
					}
				}
			}

			throw new ArgumentException("Couldn't generate filter: " + blockOperatorName);
		}

		/// <summary>
		/// This method converts a block json settings data into the corresponding Notebook Block.  Using Guid Replacement if required. 
		/// </summary>
		public static BaseBlock? CreateBlockFromJsonSetting(string settingsJson, ReplaceGuidsList? replaceGuidsList)
		{
			BlockSettings blockSettings = BaseBlock.ConvertToSettingsObject(settingsJson);
			if (blockSettings == null)
			{
				return null;
			}

			return CreateBlockFromSetting(blockSettings, replaceGuidsList);
		}

		/// <summary>
		/// Handles only Filter, Calculator and AlertBlock; any other BlockType returns null.
		/// </summary>
		public static BaseBlock? CreateBlockFromSetting(BlockSettings blockSettings, ReplaceGuidsList? replaceGuidsList)
		{
			switch (blockSettings.BlockType)
			{
				case BlockTypeEnum.Filter:
					return CreateFilterBlockFromSettings(blockSettings, replaceGuidsList);
				case BlockTypeEnum.Calculator:
					return CreateCalculatorBlockFromSettings(blockSettings, replaceGuidsList);
				case BlockTypeEnum.AlertBlock:
					return CreateAlertBlockFromSettings(blockSettings, replaceGuidsList);
			}

			return null;
		}

		/// <summary>
		/// Returns null for a missing operator name. An unknown name throws from
		/// GenerateAlertOperator, and missing OperatorSettings throws ArgumentNullException, so
		/// callers must handle both null and exceptions.
		/// </summary>
		public static BaseBlock? CreateAlertBlockFromSettings(BlockSettings blockSettings, ReplaceGuidsList? replaceGuidsList)
		{
			var alertBlock  = new AlertBlock()
			{
				BlockId = blockSettings.BlockId,
				Title = blockSettings.Title,
				Description = blockSettings.Description,
				AutoTitle = blockSettings.AutoTitle,
				Disabled = blockSettings.Disabled,
				DisplaySettings = blockSettings.DisplaySettings,
				FeedbackRequired = blockSettings.FeedbackRequired
			};

			if (blockSettings.OperatorTypeName == null)
			{
				return null;
			}

			alertBlock.AlertOperator = GenerateAlertOperator(blockSettings.OperatorTypeName);
			if (alertBlock.AlertOperator == null )
			{
				return null;
			}

			ArgumentNullException.ThrowIfNull(blockSettings?.OperatorSettings, "blockSettings?.OperatorSettings");

			alertBlock.LoadOperatorSettingsFromString(blockSettings.OperatorSettings);

			// The id is swapped after the settings load. Sharing one ReplaceGuidsList across
			// several calls gives every block with the same original id the same new id.
			if (replaceGuidsList != null)
				alertBlock.BlockId = replaceGuidsList.GetReplaceGuid(alertBlock.BlockId);

			return alertBlock;
		}

		public static BaseBlock? CreateCalculatorBlockFromSettings(BlockSettings blockSettings, ReplaceGuidsList? replaceGuidsList)
		{
			CalculatorBlock calculatorBlock = new CalculatorBlock()
			{
				BlockId = blockSettings.BlockId,
				Title = blockSettings.Title,
				Description = blockSettings.Description,
				AutoTitle = blockSettings.AutoTitle,
				Disabled = blockSettings.Disabled,
				DisplaySettings = blockSettings.DisplaySettings,
				FeedbackRequired = blockSettings.FeedbackRequired
			};

			if (blockSettings.OperatorTypeName == null)
			{
				return null;
			}

			// GenerateCalculator throws for an unknown name, so a lookup miss never reaches the
			// null check below.
			calculatorBlock.Calculator = GenerateCalculator(blockSettings.OperatorTypeName);

			if (calculatorBlock.Calculator == null)
			{
				return null;
			}

			ArgumentNullException.ThrowIfNull(blockSettings.OperatorSettings, "blockSettings.OperatorSettings");

			calculatorBlock.LoadOperatorSettingsFromString(blockSettings.OperatorSettings);

			if (replaceGuidsList != null)
				calculatorBlock.BlockId = replaceGuidsList.GetReplaceGuid(calculatorBlock.BlockId);

			return calculatorBlock;
		}

		public static BaseBlock? CreateFilterBlockFromSettings(BlockSettings blockSettings, ReplaceGuidsList? replaceGuidsList)
		{
			FilterBlock filterBlock = new FilterBlock()
			{
				BlockId = blockSettings.BlockId,
				Title = blockSettings.Title,
				Description = blockSettings.Description,
				AutoTitle = blockSettings.AutoTitle,
				Disabled = blockSettings.Disabled,
				DisplaySettings = blockSettings.DisplaySettings,
				FeedbackRequired = blockSettings.FeedbackRequired
			};

			if (blockSettings.OperatorTypeName == null)
			{
				return null;
			}

			// An unknown name throws here, and a type that is not an IFilter fails at the cast
			// inside GenerateFilter.
			filterBlock.Filter = GenerateFilter(blockSettings.OperatorTypeName);

			if (filterBlock.Filter == null)
			{
				return null;
			}

			ArgumentNullException.ThrowIfNull(blockSettings.OperatorSettings, "blockSettings.OperatorSettings");

			filterBlock.LoadOperatorSettingsFromString(blockSettings.OperatorSettings);

			if (replaceGuidsList != null)
				filterBlock.BlockId = replaceGuidsList.GetReplaceGuid(filterBlock.BlockId);

			return filterBlock;
		}

	}
}
