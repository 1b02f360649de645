/*
 * Checks how many rows a parent block's output case view has against a configured threshold, and
 * returns an AlertOutput flagged when the chosen comparison holds. Execute validates the block and
 * builds an untriggered result carrying the view. CompareCount then sets the flag and message. The
 * threshold and comparison round-trip through JSON settings.
 */
using System;
using valdetor.Engine.FilterAndCalculator.Filter;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
namespace valdetor.Engine.Blocks.AlertOperators
{
	public class AlertOperatorCaseCount : AlertOperatorBase
	{
		/// <summary>
		/// Defaults to GreaterThan, and CaseCountThreshold starts at 0, so a fresh operator
		/// triggers once the view has at least one row.
		/// </summary>
		public CompareMethodEnum CompareMethod { get; set; } = CompareMethodEnum.GreaterThan;

		public int CaseCountThreshold { get; set; }

		/// <summary>
		/// Throws on a null block or a null OutputCaseView; otherwise it always returns a result,
		/// triggered or not, stamped with the current UTC time.
		/// </summary>
		public override AlertOutput Execute(BaseBlock parentBlock, ValdetorNotebook notebook)
		{
			if (parentBlock == null)
			{
				throw new ArgumentNullException(nameof(parentBlock));
			}

			if (parentBlock.OutputCaseView == null)
			{
				throw new ArgumentException("parentBlock.OutputCaseView is null");
			}

			var retVal = new AlertOutput
			{
				AlertOperatorType = AlertOperatorTypeEnum.AlertCaseCount,
				AlertTrigerredDateTime = DateTime.UtcNow,
				CaseView = parentBlock.OutputCaseView,
				AlertTriggered = false
			};

			int caseCountOutput;

			var caseCountLoop = parentBlock.OutputCaseView.Rows.Count;
			caseCountOutput = caseCountLoop;

			CompareCount(retVal, caseCountOutput);

			return retVal;
		}

		/// <summary>
		/// Sets AlertTriggered only when caseCount compared to CaseCountThreshold satisfies
		/// CompareMethod; otherwise retVal keeps its untriggered defaults. For example, GreaterThan
		/// with threshold 5 and 7 rows triggers with the text "7 Cases, desired 5", and threshold 0
		/// with 3 rows gives "3 Cases".
		/// </summary>
		private void CompareCount(AlertOutput retVal, int caseCount)
		{
			switch(CompareMethod)
			{
				case CompareMethodEnum.Equal:
					if (caseCount == CaseCountThreshold)
					{
						retVal.AlertTriggered = true;

						// A zero threshold gets its own wording for Equal, NotEqual and
						// GreaterThan; the other three comparisons always print both numbers.
						if (CaseCountThreshold == 0)
						{
							retVal.AlertSystemText =
								"There should have been cases";
						}
						else
						{
							retVal.AlertSystemText =
								$"Casecount shouldn't have been {CaseCountThreshold}";
						}
					}

					break;

				case CompareMethodEnum.NotEqual:
					if (caseCount != CaseCountThreshold)
					{
						retVal.AlertTriggered = true;

						if (CaseCountThreshold == 0)
						{
							retVal.AlertSystemText =
								"There should have been no cases";
						}
						else
						{
							retVal.AlertSystemText =
								$"Casecount should have been {CaseCountThreshold} but was {caseCount}";
						}
					}

					break;

				case CompareMethodEnum.GreaterThan:
					if (caseCount > CaseCountThreshold)
					{
						retVal.AlertTriggered = true;

						if (CaseCountThreshold == 0)
						{
							retVal.AlertSystemText = $"{caseCount} Cases";
						}
						else
						{
							retVal.AlertSystemText = $"{caseCount} Cases, desired {CaseCountThreshold}";
						}
					}

					break;
				case CompareMethodEnum.GreaterThanOrEqual:
					if (caseCount >= CaseCountThreshold)
					{
						retVal.AlertTriggered = true;
						retVal.AlertSystemText = $"CaseCount [{caseCount}] >= Threshold [{CaseCountThreshold}]";
					}

					break;
				case CompareMethodEnum.LessThan:
					if (caseCount < CaseCountThreshold)
					{
						retVal.AlertTriggered = true;
						retVal.AlertSystemText = $"CaseCount [{caseCount}] < Threshold [{CaseCountThreshold}]";
					}

					break;

				case CompareMethodEnum.LessThanOrEqual:
					if (caseCount <= CaseCountThreshold)
					{
						retVal.AlertTriggered = true;
						retVal.AlertSystemText = $"CaseCount [{caseCount}] <= Threshold [{CaseCountThreshold}]";
					}

					break;

				default:
					// Reached by any enum value outside the six handled above, for example one
					// loaded from settings.
					throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is invalid");
			}
		}

		/// <summary>
		/// Lists the same six comparisons CompareCount handles, so a caller offering only these
		/// never reaches its exception.
		/// </summary>
		public static CompareMethodEnum[] GetValidCompareMethods()
		{
			var methods = new System.Collections.Generic.List<CompareMethodEnum>
			{
				CompareMethodEnum.Equal,
				CompareMethodEnum.GreaterThan,
				CompareMethodEnum.GreaterThanOrEqual,
				CompareMethodEnum.LessThan,
				CompareMethodEnum.LessThanOrEqual,
				CompareMethodEnum.NotEqual
			};

			return methods.ToArray();
		}

		public override string SaveSettingsToString()
		{
			var outputText = ValdetorJson.SerializeObject(this);
			return outputText;
		}

		/// <summary>
		/// Copies only the threshold and the comparison from the parsed object. If the JSON yields
		/// null, the current settings stay unchanged.
		/// </summary>
		public override void LoadSettingsFromText(string text)
		{
			var operatorObject = JsonConvert.DeserializeObject<AlertOperatorCaseCount>(text);
			if (operatorObject != null)
			{
				this.CaseCountThreshold = operatorObject.CaseCountThreshold;
				this.CompareMethod = operatorObject.CompareMethod;
			}
		}
	}
}
