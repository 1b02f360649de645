namespace valdetor.Studio.Shared.Pages.Admin.Assistants
{
}
