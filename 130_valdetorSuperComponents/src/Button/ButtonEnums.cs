namespace valdetor.Super.Components.Button
{
    /// <summary>
    /// How the button is filled: a solid fill of ButtonClassColor, an outline of it, or text only.
    /// </summary>
    public enum ButtonStyle
    {
        Primary,
        Secondary,
        Outline,
        Outlined = Outline,
        SecondaryOutline,
        Solid,
        FilledClassColor,
        Text
    }

    /// <summary>
    /// Submit renders a submit button; Primary and Secondary also pick the matching style when no
    /// ButtonStyle is given; the others render a plain button.
    /// </summary>
    public enum ButtonType
    {
        Default,
        Button,
        Primary,
        Secondary,
        Submit
    }

    public enum ButtonSize
    {
        Default,
        XSmall,
        Small,
        Regular,
        Medium,
        Large
    }
}
