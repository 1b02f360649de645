/*
 * Renders a compact two-thumb percent slider, from 0 to 100 in steps of 1, for a filter block's
 * minimum and maximum, with no description or summary around it. On start and after each
 * ExecutedEvent of the block, SetData reads the operator-settings JSON into PercentFrequency and
 * scales the fractions to percent. A thumb move validates the pair, stores the fractions back in
 * the block and publishes an UpdateBlockEvent. Dispose unsubscribes from the block.
 */
using System;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Super.Components.Slider;
using valdetor.Engine.Blocks;
using valdetor.Shared.Events;

namespace valdetor.FilterViews.Generic;
public class FilterGenericSliderMiniDisplay: ValdetorViewBase, IDisposable {
		protected override void OnInitialized() {
			try {
				// Subscribing before SetData means later runs refresh the slider. If ExistingBlock
				// is null, the exception goes to RaiseException and BuildRenderTree shows nothing.
				ExistingBlock.ExecutedEvent += OnBlockExecuted;

				// Setting the data here first time.
				SetData();
			}
			catch (Exception ex) {
				RaiseException(ex);

			}
		}

		private void OnBlockExecuted(BaseBlock block) {
			SetData();
		}

		public void Dispose() {
			if (ExistingBlock != null)
				ExistingBlock.ExecutedEvent -= OnBlockExecuted;
		}

		/// <summary>
		/// Stored 0.2 and 0.9 display as 20 and 90. A null result from deserialisation leaves the
		/// previous values in place.
		/// </summary>
		private void SetData() {
			CurrentFilterBlock = ExistingBlock as Engine.Blocks.FilterBlock;
			Frequency = GetSettings(CurrentFilterBlock);
			if (this.Frequency != null) {
				LowerValue = Frequency.MinimumPercent * 100;
				UpperValue = Frequency.MaximumPercent * 100;
			}
		}

		private void HandleOnDisplayException(Exception ex) {
			this.RaiseException(ex);
		}

		/// <summary>
		/// An invalid pair only shows an error. A valid pair is divided by 100, serialized back
		/// into the block and published on the session bus as an UpdateBlockEvent.
		/// </summary>
		private void ApplyFilter() {
			try {
				if (!ValidateSliderValue(out string message)) {
					MessageService.ShowError(message);
					return;
				}
				if (Frequency != null) {
					Frequency.MinimumPercent = LowerValue.Value/100; 
					Frequency.MaximumPercent = UpperValue.Value/100;
					CurrentFilterBlock.LoadOperatorSettingsFromString(JsonSerializer.Serialize<PercentFrequency>(Frequency));
					var blockEvent = new UpdateBlockEvent() {
						UpdatedBlock = CurrentFilterBlock
					};

					this.SessionBus.Publish(blockEvent);
				}
			}
			catch (Exception ex) {
				RaiseException(ex);
			}
		}

		private PercentFrequency GetSettings(FilterBlock filterBlock) {			
			return JsonSerializer.Deserialize<PercentFrequency>(filterBlock.SaveOperatorSettingsToString());
		}

		/// <summary>
		/// Upper is checked before lower, and equal bounds pass.
		/// </summary>
		private bool ValidateSliderValue(out string message) {
			if (!UpperValue.HasValue) {
				message = "Upper Value is empty";
				return false;
			}
			if (!LowerValue.HasValue) {
				message = "Lower Value is empty";
				return false;
			}
			if (LowerValue > UpperValue) {
				message = "Lower Value must be less than or equal to Upper Value";
				return false;
			}
			message = string.Empty;
			return true;
		}

		/// <summary>
		/// Null slider values are skipped. Every other change is written to the block at once.
		/// </summary>
		private void HandleOnValue1Changed(double? args) {
			try {
				if (args != null) {
					LowerValue = args.Value;
					ApplyFilter();
				}
			}
			catch (Exception ex) {
				RaiseException(ex);
			}
		}

		private void HandleOnValue2Changed(double? args) {
			try {
				if (args != null) {
					UpperValue = args.Value;
					ApplyFilter();
				}
			}
			catch (Exception ex) {
				RaiseException(ex);
			}
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder) {
			if (ExistingBlock != null) {
				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "class", "tw-py-1 tw-w-full tw-flex tw-flex-col tw-space-y-2 tw-text-sm");
				builder.OpenComponent<SuperMultiRangeSlider>(2);
				builder.AddComponentParameter(3, "Min", (double?)0);
				builder.AddComponentParameter(4, "Max", (double?)100);
				builder.AddComponentParameter(5, "Step", (double?)1);
				builder.AddComponentParameter(6, "Value1", LowerValue);
				builder.AddComponentParameter(7, "Value2", UpperValue);
				builder.AddComponentParameter(8, "Value1Changed", EventCallback.Factory.Create<double?>(this, HandleOnValue1Changed));
				builder.AddComponentParameter(9, "Value2Changed", EventCallback.Factory.Create<double?>(this, HandleOnValue2Changed));
				// Styles the labels on the slider thumbs for this compact layout.
				builder.AddComponentParameter(10, "ThumbLabelCSS", "tw-text-sm tw-text-primary tw-font-semibold");
				builder.CloseComponent();
				builder.CloseElement();
			}
		}

		private double? LowerValue { get; set; }
		private double? UpperValue { get; set; }
		private PercentFrequency Frequency { get; set; }
		private Engine.Blocks.FilterBlock CurrentFilterBlock { get; set; }

		private class PercentFrequency {

			public double MinimumPercent { get; set; }

			public double MaximumPercent { get; set; }
		}
	}
