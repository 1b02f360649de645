/*
 * Shows a filter block's minimum and maximum percent as a two-thumb slider from 0 to 100, between
 * the block description and a summary view. On start, and again each time the block raises
 * ExecutedEvent, the block's operator settings are read as JSON into a small PercentFrequency
 * object. Each thumb move validates the pair, writes the fractions back into the block as JSON and
 * publishes an UpdateBlockEvent on the session bus. Dispose removes the event handler.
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
public class FilterGenericSliderDisplay: ValdetorViewBase, IDisposable {
		protected override void OnInitialized() {
			try {
				// Subscribing keeps the slider in step with the block after each run. Dispose must
				// undo it, because the block's event otherwise keeps a reference to this
				// component.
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
		/// Stored values are fractions and the slider works in percent, so 0.05 and 0.8 become 5
		/// and 80. If deserialisation yields null, the previous slider values stay.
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
		/// An invalid pair only shows a message and leaves the block unchanged. Otherwise 5 and 80
		/// go back as 0.05 and 0.8, the block reloads its settings from the serialized object, and
		/// the update event carries the changed block to the session bus.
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
		/// Upper is checked before lower, so with both empty the upper message is shown. Equal
		/// bounds are accepted.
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
		/// A null value from the slider is ignored. Any other value is applied at once, so every
		/// thumb move rewrites the block's settings.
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
				builder.OpenComponent<BlockDescription>(1);
				builder.AddComponentParameter(2, "Description", ExistingBlock.Description);
				builder.CloseComponent();
				builder.AddMarkupContent(3, "\r\n        ");
				builder.OpenElement(4, "div");
				builder.AddAttribute(5, "class", "tw-py-2 tw-w-full tw-flex tw-flex-col tw-space-y-3");
				builder.AddMarkupContent(6, "<span class=\"tw-font-semibold tw-text-xs tw-text-secondary\">Filter (%):</span>\r\n            ");
				builder.OpenComponent<SuperMultiRangeSlider>(7);
				// Range and step match the 0 to 100 percent scale that SetData and ApplyFilter
				// convert to and from.
				builder.AddComponentParameter(8, "Min", (double?)0);
				builder.AddComponentParameter(9, "Max", (double?)100);
				builder.AddComponentParameter(10, "Step", (double?)1);
				builder.AddComponentParameter(11, "Value1", LowerValue);
				builder.AddComponentParameter(12, "Value2", UpperValue);
				builder.AddComponentParameter(13, "Value1Changed", EventCallback.Factory.Create<double?>(this, HandleOnValue1Changed));
				builder.AddComponentParameter(14, "Value2Changed", EventCallback.Factory.Create<double?>(this, HandleOnValue2Changed));
				builder.CloseComponent();
				builder.CloseElement();
				builder.AddMarkupContent(15, "\r\n        ");
				builder.OpenElement(16, "div");
				builder.AddAttribute(17, "class", "tw-flex tw-flex-col tw-space-y-3");
				builder.AddMarkupContent(18, "<span class=\"tw-font-semibold tw-text-xs tw-text-secondary\">Summary:</span>\r\n            ");
				builder.OpenComponent<CommonFilterDisplay>(19);
				builder.AddComponentParameter(20, "Block", ExistingBlock);
				builder.AddComponentParameter(21, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnDisplayException));
				builder.AddComponentParameter(22, "InvestigationId", InvestigationId);
				builder.CloseComponent();
				builder.CloseElement();
				builder.CloseElement();
			}
		}

		private double? LowerValue { get; set; }
		private double? UpperValue { get; set; }
		private PercentFrequency Frequency { get; set; }
		private Engine.Blocks.FilterBlock CurrentFilterBlock { get; set; }

		public override bool IsCollapsed => true;

		/// <summary>
		/// Holds only the two bounds read from and written to the block's operator-settings JSON.
		/// The property names must match that JSON, since System.Text.Json matches names
		/// case-sensitively by default.
		/// </summary>
		private class PercentFrequency {

			public double MinimumPercent { get; set; }

			public double MaximumPercent { get; set; }
		}
	}
