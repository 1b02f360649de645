/*
 * Shows the result of a three-way match calculator block as a panel that can appear on a dashboard
 * or with its block. On initialization it subscribes to the block's execution event, reads the
 * output data, calculator and log from the block, and sets up the panel layout. After each later
 * execution of the block, the same data is read again. Dispose removes the event subscription that
 * initialization added.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;

namespace valdetor.CalculatorViews.Advanced.ThreeWayMatch
{
    public partial class Calculator3WayMatchDisplay : ValdetorViewBase, IDisposable, ICalculatorDashboardPanel
    {
        [Inject]
        private ILogger<Calculator3WayMatchDisplay> Log { get; set; }

        public ThreeWayMatchResult Result { get; set; }
        private Calculator3WayMatch Calculator { get; set; }

        private SuperLog SuperLog { get; set; }

        public override bool IsCollapsed => true;

        public PanelSettings DisplaySettings { get; set; }

        /// <summary>
        ///  Handles the initialization of the three-way match display
        /// </summary>
        protected override void OnInitialized()
        {
            if (ExistingBlock != null)
            {
                // Without this handler the panel would keep showing the result from before the
                // block's latest run.
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }
            SetData();
            // On a dashboard the layout comes from the selector's JSON; otherwise it comes from
            // the block's own stored settings.
            if (IsDisplayingOnDashboard)
            {
                SetDisplaySettings(FullCalculatorSelector?.JsonText);
            }
            else
            {
                SetDisplaySettings(ExistingBlock?.DisplaySettings);
            }
        }

        private void OnBlockExecuted(object block)
        {
            SetData();
        }

        public void SetData()
        {
            try
            {
                // If the block is not a CalculatorBlock, this cast yields null and the member
                // access below throws, which the catch handles.
                var calculatorBlock = ExistingBlock as CalculatorBlock;

                Result = calculatorBlock.OutputData as ThreeWayMatchResult;
                Calculator = calculatorBlock.Calculator as Calculator3WayMatch;
                SuperLog = calculatorBlock.OutputCaseView.CaseTable.Log;
            }
            catch (Exception e)
            {
                // The error is logged with the class and method name and shown to the user; it is
                // not rethrown.
                Log.LogError(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        private void SetDisplaySettings(string jsonSettings)
        {
            DisplaySettings = new PanelSettings();

            // A null or empty string gives a default 6 by 6 panel.
            if (!string.IsNullOrEmpty(jsonSettings))
                DisplaySettings = JsonSerializer.Deserialize<PanelSettings>(jsonSettings);
            else
                DisplaySettings = new PanelSettings { PanelSizeX = 6, PanelSizeY = 6 };

            // Deserializing the JSON text "null" yields null, in which case nothing is written
            // back or published; nor is anything without a block.
            if (DisplaySettings != null && ExistingBlock != null)
            {
                // The settings are serialized again and stored on the block, so the block keeps
                // the same JSON the panel uses.
                var jsonString = JsonSerializer.Serialize(DisplaySettings);
                ExistingBlock.DisplaySettings = jsonString;
                PublishDisplaySettings();
            }
        }

        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        public List<string> GetDashboardPanelDisplayTypes()
        {
            // This panel offers no alternative display types, so the list is empty and the current
            // type is an empty string.
            return new List<string>();
        }

        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        public string GetCurrentDisplaySettings()
        {
            if (DisplaySettings != null)
            {
                return JsonSerializer.Serialize(DisplaySettings);
            }
            return null;
        }
    }
}
