/*
 * Pairs a candidate string with its fuzzy score; lower means closer.
 */
using System.Diagnostics.CodeAnalysis;

namespace valdetor.Engine.Helpers
{
    public record StringScore(string Value, double Score);
}
