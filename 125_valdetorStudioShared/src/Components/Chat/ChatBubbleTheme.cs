namespace valdetor.Studio.Shared.Components.Chat
{
    /// <summary>
    /// Defines how the ChatBubble colours itself relative to the active theme.
    /// </summary>
    public enum ChatBubbleTheme
    {
        /// <summary>
        /// Shell-light: light BlueOne text on a white bubble with a #DEDEDE
        /// border. Suits pages / hero shells where the user avatar has
        /// enough contrast against the white surface.
        /// </summary>
        ThemeAware,

        /// <summary>
        /// Always-dark: white text on a near-black bubble with a subtle
        /// accent halo. Matches the valdetor AI in-app chat popup and suits
        /// embeds (action cards, chat widgets) that hard-code a dark
        /// surface.
        /// </summary>
        AlwaysDark
    }
}
