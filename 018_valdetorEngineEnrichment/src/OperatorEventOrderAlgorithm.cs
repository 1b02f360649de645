using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Sets the event ordering rule on the log and rebuilds the case view so that later operators
    /// see events in the new order.
    /// </summary>
    public class OperatorEventOrderAlgorithm : IEnrichmentOperator
    {
        public OrderEventAlgorithmEnum OrderEventAlgorithm { get; set; } = OrderEventAlgorithmEnum.ActivityThenOriginalSourceTime;

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Execute the specific calculation on a given (hydrated) log. We return the updated Log
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public SuperLog Execute( SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings )
        {
            // The algorithm has to be set before the case view is regenerated, because the rebuild
            // is what applies the order.
            log.OrderEventAlgorithm = OrderEventAlgorithm;
            log.GenerateCaseView(false);

            return log;
        }

        /// <summary>
        ///     If this Enrichment Operator is able to be cached then IsAlreadyCalculated should not just return false as in this
        ///     default implementation
        ///     In that case (when you implement this function) you need to determine if the operation has been calculated and
        ///     return true if it is not needed to re-calculate
        ///     In your code you can then return the log as it is or you can reload the required parts of the log from the cached
        ///     data in either super storage of the
        ///     data in case and event storage.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated( SuperLog log )
        {
            return false;
        }

        /// <summary>
        /// Only the ordering enum is copied. A JSON null keeps the current value, which defaults to
        /// ActivityThenOriginalSourceTime.
        /// </summary>
        public void LoadSettingsFromText( string text )
        {
            var operation = JsonConvert.DeserializeObject<OperatorEventOrderAlgorithm>( text );

            if ( operation != null )
            {
                OrderEventAlgorithm = operation.OrderEventAlgorithm;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject( this );
        }
    }
}
