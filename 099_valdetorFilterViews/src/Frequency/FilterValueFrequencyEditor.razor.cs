/*
 * Provides the settings editor for a value-frequency filter block. It renders, in code, dropdowns
 * for column, compare method and threshold type, plus a numeric threshold input. OnInitialized
 * creates a fresh FilterValueFrequency and validator. SetDefaultValues then fills the option lists
 * and either seeds defaults when adding or copies the existing block's filter when editing. While
 * editing, the threshold is held as a percentage number, and ValidateInputSettings turns it back
 * into a fraction before validation, so the shown and stored values differ by a factor of 100 for
 * Percent thresholds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Frequency;
using valdetor.Engine.Model.Super;

namespace valdetor.FilterViews.Frequency;
public class FilterValueFrequencyEditor : ValdetorFilterEditorBase {

		/// <summary>
		/// The filter must exist before SetDefaultValues runs, because both of its branches write
		/// straight into Filter's properties.
		/// </summary>
		protected override void OnInitialized() {
			this.Filter = new FilterValueFrequency();
			this.Validator = new FilterValueFrequencyValidator();

			SetDefaultValues(EditorWrapper.CaseView);
		}

		protected override void SetDefaultValues(SuperCaseView? caseView) {
			try {
				// The lists are set one after another, so an exception here leaves the later lists
				// null and BuildRenderTree skips their dropdowns. The exception is passed to
				// RaiseException.
				this.ValidColumns = FilterValueFrequency.GetValidColumns(caseView).ToList();
				this.ValidCompareMethods = FilterValueFrequency.GetValidCompareMethods().ToList();
				this.ValidThresholdTypes = Enum.GetValues<ThresholdTypeEnum>().ToList();
				switch (this.EditorWrapper.SettingsViewState) {
					// New blocks start with greater-than-or-equal and a percent threshold. The
					// column is not set here.
					case valdetor.BlockViews.ESettingsViewState.Add: {
						this.Filter.CompareMethod = CompareMethodEnum.GreaterThanOrEqual;
						this.Filter.ThresholdType = ThresholdTypeEnum.Percent; 
						break;
					}
					// The stored filter is copied field by field into the fresh Filter rather than
					// edited in place, so changes in the editor touch only this copy.
					case valdetor.BlockViews.ESettingsViewState.Edit: {
						var currentFilterBlock = this.EditorWrapper.ExistingBlock as Engine.Blocks.FilterBlock;
						var frequency = currentFilterBlock.Filter as FilterValueFrequency;

						this.Filter.ColumnName = frequency.ColumnName;
						this.Filter.CompareMethod = frequency.CompareMethod;
						this.Filter.ThresholdType = frequency.ThresholdType;
						// Stored percent thresholds are fractions. For example, 0.25 is shown as
						// 25 in the input.
						if (frequency.ThresholdType == ThresholdTypeEnum.Percent) {
							this.Filter.CompareThreshold = frequency.CompareThreshold * 100; // Multiply by 100 to display value in percentage UI
						}
						else {
							this.Filter.CompareThreshold = frequency.CompareThreshold;
						}
						break;
					}
				}
			}
			catch (Exception ex) {
				RaiseException(ex);
			}
		}

		/// <summary>
		/// Clears old messages, turns the threshold back into stored form, runs the validator and
		/// reports to the parent.
		/// </summary>
		public override void ValidateInputSettings() {
			ValidationErrorMessages.Clear();

			// Edit the percentage back to double value
			if (Filter.ThresholdType == ThresholdTypeEnum.Percent) {
				// Only values above 1 are divided: 25 becomes 0.25, while 0.5 or 1 is left
				// unchanged. The result is written back into Filter itself.
				if (Filter.CompareThreshold > 1)
					Filter.CompareThreshold = Filter.CompareThreshold / 100;
			}
			var results = Validator.Validate(this.Filter);

			if (!results.IsValid) {
				ValidationErrorMessages.AddRange(results.Errors.Select(e => e.ErrorMessage));
			}

			// NotifyParent receives true only when no validation message was collected.
			NotifyParent(!ValidationErrorMessages.Any());
		}

		protected override IFilter GetFilter() {
			return this.Filter;
		}

		/// <summary>
		/// Builds label/value pairs that describe a saved block's settings. The threshold is
		/// formatted as text, with percent types scaled back up: 0.25 gives "25%", and an absolute
		/// 3 gives "3". A block that is not a FilterBlock holding a FilterValueFrequency, or any
		/// exception, yields an empty dictionary.
		/// </summary>
		public override Dictionary<string, object> GetParameters(BaseBlock block) {
			try {
				var filter = (block as Engine.Blocks.FilterBlock)?.Filter as FilterValueFrequency;
				if (filter != null) {
					var parameters = new Dictionary<string, object> {
						{ "Column Name", filter.ColumnName },
						{ "Compare Method", filter.CompareMethod },
						{ "Threshold Type", filter.ThresholdType }
					};

					if (filter != null && filter.ThresholdType == ThresholdTypeEnum.Percent) {
						parameters.Add("Compare Threshold", $"{filter.CompareThreshold * 100}%");
					}
					else {
						parameters.Add("Compare Threshold", $"{filter.CompareThreshold}");
					}
					return parameters;
				}
			} 
			catch (Exception ex) {
				RaiseException(ex);
			}
			return new Dictionary<string, object>();
		}

		/// <summary>
		/// No title is produced for this filter, so an already completed task is returned.
		/// </summary>
		public override Task AutoGenerateTitle() {
			return Task.CompletedTask;
		}

		/// <summary>
		/// Changing the threshold type zeroes the threshold, so a value typed under one type is not
		/// kept under the other.
		/// </summary>
		private void HandleOnThresholdTypeChanged(ThresholdTypeEnum result) {
			try {
				this.Filter.ThresholdType = result;
				this.Filter.CompareThreshold = 0;
			}
			catch (Exception ex) {
				RaiseException(ex);
			}
		}

		/// <summary>
		/// Each control writes back into Filter through its change callback. The sequence numbers
		/// are fixed per call site, as Blazor's diffing expects. A dropdown is left out while its
		/// option list is null, but the threshold input is rendered whenever Filter exists.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder) {
			if (Filter != null) {
				if (ValidColumns != null) {
					builder.OpenComponent<ValdetorDropdownTextSingle>(0);
					builder.AddComponentParameter(1, "LabelText", "Column Name");
					builder.AddComponentParameter(2, "Items", ValidColumns);
					builder.AddComponentParameter(3, "SelectedItem", Filter.ColumnName);
					builder.AddComponentParameter(4, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Filter.ColumnName = value));
					builder.CloseComponent();
				}
				if (ValidCompareMethods != null) {
					builder.OpenComponent<ValdetorDropdownEnumSingle<CompareMethodEnum>>(5);
					builder.AddComponentParameter(6, "LabelText", "Compare Method");
					builder.AddComponentParameter(7, "Items", ValidCompareMethods);
					builder.AddComponentParameter(8, "SelectedItem", Filter.CompareMethod);
					builder.AddComponentParameter(9, "SelectedItemChanged", EventCallback.Factory.Create<CompareMethodEnum>(this, value => Filter.CompareMethod = value));
					builder.CloseComponent();
				}
				if (ValidThresholdTypes != null) {
					builder.OpenComponent<ValdetorDropdownEnumSingle<ThresholdTypeEnum>>(10);
					builder.AddComponentParameter(11, "LabelText", "Threshold Type");
					builder.AddComponentParameter(12, "Items", ValidThresholdTypes);
					// This dropdown gets two callbacks: OnSelectedItemChanged runs the reset
					// handler, and SelectedItemChanged keeps ThresholdType bound.
					builder.AddComponentParameter(13, "OnSelectedItemChanged", EventCallback.Factory.Create<ThresholdTypeEnum>(this, HandleOnThresholdTypeChanged));
					builder.AddComponentParameter(14, "SelectedItem", Filter.ThresholdType);
					builder.AddComponentParameter(15, "SelectedItemChanged", EventCallback.Factory.Create<ThresholdTypeEnum>(this, value => Filter.ThresholdType = value));
					builder.CloseComponent();
				}
				builder.OpenComponent<ValdetorSimpleInputNumber<double>>(16);
				builder.AddComponentParameter(17, "LabelText", "Threshold Value");
				// This input is bound to the raw CompareThreshold, so for percent types the user
				// enters 25, not 0.25.
				builder.AddComponentParameter(18, "Value", Filter.CompareThreshold);
				builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<double>(this, value => Filter.CompareThreshold = value));
				builder.CloseComponent();
			}
		}

		private List<CompareMethodEnum>? ValidCompareMethods { get; set; }

		private List<string>? ValidColumns { get; set; }
		private List<ThresholdTypeEnum> ValidThresholdTypes { get; set; }
		public FilterValueFrequency Filter { get; set; }
		public FilterValueFrequencyValidator Validator { get; set; }
	}
