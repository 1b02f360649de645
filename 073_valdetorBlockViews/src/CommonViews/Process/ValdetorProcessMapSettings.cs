/*
 * Holds the settings and live state of a process map view: theme-based colors, which panels and
 * controls show, variant and slider filters, conformance overlay data, flow animation timing and
 * video recording progress. The record only stores values; it has no logic of its own. The three
 * theme colors are looked up through ApplicationTheme each time an instance is constructed,
 * because property initializers run per instance. As a record it compares by value, but
 * reference-typed members such as SelectedVariants, LayoutModeSettings and ConformanceData compare
 * by reference, and a with-expression copies them shallowly, so the copy and the original share
 * the same list and objects.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.ProcessMap;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.BlockViews.CommonViews.Process
{
	public record ValdetorProcessMapSettings
	{
		public string DefaultNodeBackgroundColor
		{
			get;
			set;
		} = ApplicationTheme.GetHexColorFromName("primary");

		/// <summary>
		/// Starts from the same theme color as DefaultEdgeBackgroundHoverColor, so edges show no
		/// hover color change until one of the two is set.
		/// </summary>
		public string DefaultEdgeBackgroundColor
		{
			get;
			set;
		} = ApplicationTheme.GetHexColorFromName("secondary");

		public string DefaultNodeTextColor
		{
			get;
			set;
		} = "#FFFFFF";

		public string DefaultEdgeTextColor
		{
			get;
			set;
		} = "#FFFFFF";
		public string DefaultEdgeBackgroundHoverColor
		{
			get;
			set;
		} = ApplicationTheme.GetHexColorFromName("secondary");

		public bool HideControls
		{
			get;
			set;
		}

		public bool ShowMapLayoutMode
		{
			get;
			set;
		} = true;

		public bool ShowVariantPanel
		{
			get;
			set;
		} = true;

		/// <summary>
		/// Has no initializer, so it is null on a new instance rather than an empty list.
		/// </summary>
		public List<string> SelectedVariants
		{
			get;
			set;
		}

		/// <summary>
		/// Each instance gets its own settings object, with LayoutMode set to
		/// ProcessMapLayoutMode.Layout.
		/// </summary>
		public ValdetorMapLayoutModeSettings LayoutModeSettings
		{
			get;
			set;
		} = new ValdetorMapLayoutModeSettings()
		{
			LayoutMode = ProcessMapLayoutMode.Layout
		};

		public bool UseSliders
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable, so a new instance has no slider value here until one is assigned.
		/// </summary>
		public float? SliderEdges
		{
			get;
			set;
		}

		public float? SliderActivities
		{
			get;
			set;
		}

		public VariantFilterEnum CurrentVariantFilter
		{
			get;
			set;
		} = VariantFilterEnum.All;

		public bool ShowConformanceOverlay
		{
			get;
			set;
		}

		public ConformanceOverlayData ConformanceData
		{
			get;
			set;
		}

		public bool ShowFlowAnimation
		{
			get;
			set;
		}

		public FlowSimulationState SimulationState
		{
			get;
			set;
		}

		public double FlowElapsedPercent
		{
			get;
			set;
		}

		public TimeSpan FlowTotalDuration
		{
			get;
			set;
		} = TimeSpan.Zero;

		public TimeSpan FlowCurrentElapsedTime
		{
			get;
			set;
		} = TimeSpan.Zero;

		/// <summary>
		/// Starts at 1, unlike the other numeric flow and recording members, which start at zero.
		/// </summary>
		public int FlowMaxEdgeCaseCount
		{
			get;
			set;
		} = 1;

		public DateTime FlowStartDateTime
		{
			get;
			set;
		} = DateTime.MinValue;

		public DateTime FlowEndDateTime
		{
			get;
			set;
		} = DateTime.MinValue;

		public DateTime FlowCurrentDateTime
		{
			get;
			set;
		} = DateTime.MinValue;

		public bool IsRecording
		{
			get;
			set;
		}

		public bool IsStoppingRecording
		{
			get;
			set;
		}

		public bool IsEncodingVideo
		{
			get;
			set;
		}

		public int RecordingProgress
		{
			get;
			set;
		}

		public int RecordingCurrentFrame
		{
			get;
			set;
		}

		public int RecordingTotalFrames
		{
			get;
			set;
		}

		public int EncodingProgress
		{
			get;
			set;
		}

		public string RecordingStatus
		{
			get;
			set;
		}
	}
}
