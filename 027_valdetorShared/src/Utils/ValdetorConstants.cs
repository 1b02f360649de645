namespace valdetor.Shared.Utils;

public static class ValdetorConstants
{
    public const string GENERIC_ERROR_MESSAGE = "An unexpected error has occurred";

    public const string INVALID_DATASET_NAME_MESSAGE = "The dataset name is empty or contains characters that are not allowed.";

    public const string DUPLICATE_DATASET_NAME_MESSAGE = "A dataset with this name already exists.";
}
