namespace valdetor.Studio.Types
{
    /// <summary>
    /// Which items the explorers list: all of them, the user's own (Default) or those that come
    /// with valdetor (Valdetor).
    /// </summary>
    public enum ENavigationViewMode
    {
        All,
        Default,
        Valdetor
    }
}
