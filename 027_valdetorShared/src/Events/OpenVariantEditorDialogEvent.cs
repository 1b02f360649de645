/*
 * Event payload with a variant string, a dataset id and a SuperLog instance.
 */
using valdetor.Engine.Model.Super;
using System;


namespace valdetor.Shared.Events;

public class OpenVariantEditorDialogEvent
{
    public string VariantFullString { get; set; }
    public Guid DatasetId { get; set; }

    public SuperLog Log { get; set; }
}
