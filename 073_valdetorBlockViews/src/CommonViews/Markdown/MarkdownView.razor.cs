/*
 * Converts the Content markdown to HTML once, after the component first renders, using
 * ValdetorMarkdownHelper with the header and body text colours. The result is stored in Output,
 * and Ready is set to false and then true around the conversion. A render is requested after each
 * change to Ready, so the markup can show a waiting state and then the HTML.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.ApplicationThemeManager;
using System;
using System.Threading.Tasks;

namespace valdetor.BlockViews.CommonViews.Markdown
{

    /// <summary>
    /// A component that renders markdown content as HTML
    /// </summary>
    public partial class MarkdownView : ComponentBase
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        [Parameter]
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>The output.</value>
        public string Output { get; set; }

        /// <summary>
        /// Gets the ready.
        /// </summary>
        /// <value>The ready.</value>
        public bool Ready { get; private set; }

        /// <summary>
        /// Gets or sets the color of the header text.
        /// </summary>
        /// <value>The color of the header text.</value>
        [Parameter]
        public string HeaderTextColor { get; set; } = ApplicationTheme.GetHexColorFromName( "headertext" );

        /// <summary>
        /// Gets or sets the color of the body text.
        /// </summary>
        /// <value>The color of the body text.</value>
        [Parameter]
        public string BodyTextColor { get; set; } = ApplicationTheme.GetHexColorFromName("bodytext");

        #endregion

        /// <summary>
        /// Called when [after render asynchronous].
        /// </summary>
        /// <param name="firstRender">The first render.</param>
        /// <returns>Task.</returns>
        protected override async Task OnAfterRenderAsync( bool firstRender )
        {
            // Conversion runs only on the first render, so later changes to Content are not
            // converted again here.
            if ( firstRender )
            {
                await ConvertToValdetorMarkdown( Content );
            }
        }


        #region Private Methods

        /// <summary>
        /// Converts to valdetor markdown.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>Task.</returns>
        private async Task ConvertToValdetorMarkdown( string content )
        {
            // Cleared first so the render requested below shows the not-ready state while the
            // conversion runs.
            Ready = false;
            // The short delay returns control before the rerender is queued, so the render gets a
            // chance to run.
            await Task.Delay( 1 );
            await InvokeAsync( () => StateHasChanged() );

            // On null, empty or whitespace content, Output keeps its earlier value (null if never
            // set), but Ready still becomes true.
            if ( !string.IsNullOrWhiteSpace( content ) )
            {
                // A new helper is created each time with the current colours, so the HTML uses the
                // colour parameters in effect at that moment.
                var markDown = new ValdetorMarkdownHelper( HeaderTextColor, BodyTextColor );
                Output = markDown.ToHtml( content );
            }
            Ready = true;
            await Task.Delay( 1 );
            await InvokeAsync( () => StateHasChanged() );
        }
        #endregion
    }
}
