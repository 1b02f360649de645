using valdetor.Shared.Enums;

namespace valdetor.Shared.Events;

/// <summary>
/// Asks to render the container and save the image as the entity's thumbnail.
/// </summary>
public class GenerateAndSaveThumbnailEvent
{
    public string ContainerId { get; set; }

    public Guid EntityId { get; set; }

    public EThumbnailType ThumbnailType { get; set; }
}
