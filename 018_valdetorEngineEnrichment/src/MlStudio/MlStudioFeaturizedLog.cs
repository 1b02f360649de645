using System.Collections.Generic;
using valdetor.Engine.Model;

namespace valdetor.Engine.Enrichment.MlStudio
{
   /// <summary>
   ///    What an ML Studio run keeps of its log once the features have been built.
   /// </summary>
   public sealed class MlStudioFeaturizedLog
   {
      /// <summary>
      ///    The rows the trainer and the parameter summaries need, with the features already shaped.
      /// </summary>
      public required MlStudioDataset Dataset { get; init; }

      /// <summary>
      ///    The case each row is of, in row order.
      /// </summary>
      public required IReadOnlyList<string> CaseIds { get; init; }

      /// <summary>
      ///    Every feature that was kept, whatever its kind: named groups of event-derived columns alongside
      ///    the trace attributes and the ordinary categorical and numeric columns.
      /// </summary>
      public required IReadOnlyList<MlStudioFeatureGroup> Groups { get; init; }

      /// <summary>
      ///    The activity generated for each row.
      /// </summary>
      public required IReadOnlyList<string> GeneratedActivities { get; init; }
   }
}
