/*
 * Wraps the factory's view lookups so callers always get a view type. A null result, which happens
 * only in full mode when the mapper has no ViewType, is replaced with UnknownView.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.EnrichmentAPI;
using System;

namespace valdetor.BlockViews
{
    public static class ValdetorViewHelper
    {
        public static Type GetViewSafely(ValdetorViewFactory valdetorViewFactory, BaseBlock baseBlock, bool miniMode = false)
        {
            return valdetorViewFactory.GetViewType(baseBlock, miniMode) ?? typeof(UnknownView);
        }

        public static Type GetViewSafely(ValdetorViewFactory valdetorViewFactory, EnrichmentBlock block)
        {
            return valdetorViewFactory.GetViewType(block) ?? typeof(UnknownView);
        }
    }
}
