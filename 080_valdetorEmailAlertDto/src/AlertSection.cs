/*
 * Wraps a list of alert items, which starts empty rather than null.
 */
using System.Collections.Generic;

namespace valdetor.Email.Alert.Dto;

public class AlertSection
{
    public List<AlertItem> AlertItems { get; set; } = new List<AlertItem>();
}
