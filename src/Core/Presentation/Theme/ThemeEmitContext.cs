/*
 * Immutable record bundling tokens, semantic and layout JSON elements.
 */
using System.Text.Json;

namespace Core.Presentation.Theme;

public sealed record ThemeEmitContext(
    JsonElement Tokens,
    JsonElement Semantic,
    JsonElement Layout);
