/*
 * Edits an activity-loops filter: initialization builds a fresh FilterActivityLoops and the list
 * of every deduplication choice, then sets the method to GlobalDeduplication when adding or copies
 * it from the existing block when editing. GetFilter returns that same working instance, and
 * GetParameters turns a saved block's filter into a one-entry summary of its method.
 */
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Event.ActivityLoops
{
	public partial class FilterActivityLoopsEditor : ValdetorFilterEditorBase
	{
		public List<DeduplicationMethodEnum> DeduplicationMethods { get; private set; } = new List<DeduplicationMethodEnum>();
		private FilterActivityLoops Filter { get; set; }

		protected override void OnInitialized()
		{
			try
			{
				SetDefaultValues(EditorWrapper.CaseView);
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}

		public override Task AutoGenerateTitle() {
			return Task.CompletedTask;
        }

		public override Dictionary<string, object> GetParameters(BaseBlock block)
		{
			FilterActivityLoops settings = (block as FilterBlock)?.Filter as FilterActivityLoops;
			// A null block, or one whose filter is not FilterActivityLoops, yields null rather
			// than an empty dictionary.
			if (settings != null) {
				return new Dictionary<string, object>()
				{
					{"Method", $"{settings.DeduplicationMethod}"},
				};
			}
			return null;
		}

		protected override void SetDefaultValues(SuperCaseView caseView)
		{
			Filter = new FilterActivityLoops();
			DeduplicationMethods = Enum.GetValues<DeduplicationMethodEnum>().ToList();

			// Any other view state leaves DeduplicationMethod at the constructor's value.
			switch (EditorWrapper.SettingsViewState)
			{
				case ESettingsViewState.Add:
					// New filters start on GlobalDeduplication.
					Filter.DeduplicationMethod = DeduplicationMethodEnum.GlobalDeduplication;
					break;
				case ESettingsViewState.Edit:
					// Assumes ExistingBlock is a FilterBlock holding FilterActivityLoops;
					// otherwise a null dereference throws, and OnInitialized passes it to
					// RaiseException.
					FilterActivityLoops blockFilter = (EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterActivityLoops;
					Filter.DeduplicationMethod = blockFilter.DeduplicationMethod;
					break;
			}
		}

		protected override IFilter GetFilter()
		{
			return Filter;
		}

		public override void ValidateInputSettings()
		{
			try
			{
				// There are no settings to check, so validation always reports success.
				NotifyParent(true);
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}
		}
	}
}
