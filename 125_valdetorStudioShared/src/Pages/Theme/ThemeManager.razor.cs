/*
 * Renders the application manager page in two columns: on the left, a menu of settings entries
 * with a footer showing the user and the version; on the right, the settings component for the
 * entry last clicked. BuildRenderTree builds the whole tree by hand. It calls RenderSettingItem
 * once for each menu entry and RenderSettingsPanel for panels that take a data source. A click
 * stores the chosen entry in SelectedSettingItem and asks for a re-render. On that pass
 * SelectedSettingCss highlights the matching entry and the switch picks the component to show.
 * OnInitialized makes the general settings entry the first selection, and several entries are left
 * out when CyraNexStaticInfo.IsDesktop is true.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Blazor.Components.Settings;
using valdetor.ComponentBus;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Pages.Settings.Components;
using valdetor.Studio.Shared.Pages.Theme.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;

namespace valdetor.Studio.Shared.Pages.Theme
{
    /// <summary>
    /// Only users who satisfy the "TenantSettingsManagePolicy" authorization policy can open the
    /// page. It is reached at "/application-manager" and wrapped in ValdetorLayout.
    /// </summary>
    [Authorize(Policy = "TenantSettingsManagePolicy")]
    [Layout(typeof(ValdetorLayout))]
    [Route("/application-manager")]
    public class ThemeManager : ComponentBase, IDisposable
    {
        /// <summary>
        /// Tailwind classes appended to a menu row's class attribute only while that row's entry is
        /// the current selection; SelectedSettingCss decides which row gets them.
        /// </summary>
        private const string SelectedCss = "tw-bg-primary tw-bg-opacity-10 tw-font-bold tw-rounded-lg";

        /// <summary>
        /// Default text colour class for menu rows, passed as textCss to RenderSettingItem.
        /// </summary>
        private const string ItemTextCss = "tw-text-headertext";
        /// <summary>
        /// Text colour class used only for the GlobalApiKeys row, which makes that row look
        /// different from the others.
        /// </summary>
        private const string DangerTextCss = "tw-text-danger";
        /// <summary>
        /// Label style for ordinary menu entries.
        /// </summary>
        private const string LabelCss = "tw-uppercase tw-font-Roboto tw-text-sm";
        /// <summary>
        /// Same as LabelCss plus bold; used only for the GlobalApiKeys label.
        /// </summary>
        private const string BoldLabelCss = "tw-uppercase tw-font-Roboto tw-text-sm tw-font-bold";
        /// <summary>
        /// Shared style for the three small footer lines: email, tenant and role.
        /// </summary>
        private const string UserInfoCss = "tw-text-headertext tw-font-Roboto tw-font-medium tw-text-xs tw-leading-relaxed";

        /// <summary>
        /// Horizontal rule markup inserted between groups of menu entries with AddMarkupContent.
        /// Because it is raw markup, the renderer emits it as given and does not escape it.
        /// </summary>
        private const string DividerMarkup = "<div class=\"tw-mt-4 tw-mb-2 tw-px-3\"><div class=\"tw-border-t tw-border-gray-600\"></div></div>";

        /// <summary>
        /// Each icon constant is raw SVG markup inserted with AddMarkupContent. Most carry
        /// tw-fill-current, so they take the text colour of the row they sit in, including the
        /// danger colour on the API keys row.
        /// </summary>
        private const string GeneralIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M6 18h-2v5h-2v-5h-2v-3h6v3zm-2-17h-2v12h2v-12zm11 7h-6v3h2v12h2v-12h2v-3zm-2-7h-2v5h2v-5zm11 14h-6v3h2v5h2v-5h2v-3zm-2-14h-2v12h2v-12z\"></path></svg>";

        private const string AdvancedIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M17 10.645v-2.29c-1.17-.417-1.907-.533-2.28-1.431-.373-.9.07-1.512.6-2.625l-1.618-1.619c-1.105.525-1.723.974-2.626.6-.9-.373-1.017-1.116-1.431-2.28h-2.29c-.412 1.158-.53 1.907-1.431 2.28h-.001c-.9.374-1.51-.07-2.625-.6l-1.617 1.619c.527 1.11.973 1.724.6 2.625-.375.901-1.123 1.019-2.281 1.431v2.289c1.155.412 1.907.531 2.28 1.431.376.908-.081 1.534-.6 2.625l1.618 1.619c1.107-.525 1.724-.974 2.625-.6h.001c.9.373 1.018 1.118 1.431 2.28h2.289c.412-1.158.53-1.905 1.437-2.282h.001c.894-.372 1.501.071 2.619.602l1.618-1.619c-.525-1.107-.974-1.723-.601-2.625.374-.899 1.126-1.019 2.282-1.43zm-8.5 1.689c-1.564 0-2.833-1.269-2.833-2.834s1.269-2.834 2.833-2.834 2.833 1.269 2.833 2.834-1.269 2.834-2.833 2.834zm15.5 4.205v-1.077c-.55-.196-.897-.251-1.073-.673-.176-.424.033-.711.282-1.236l-.762-.762c-.52.248-.811.458-1.235.283-.424-.175-.479-.525-.674-1.073h-1.076c-.194.545-.25.897-.674 1.073-.424.176-.711-.033-1.235-.283l-.762.762c.248.523.458.812.282 1.236-.176.424-.528.479-1.073.673v1.077c.544.193.897.25 1.073.673.177.427-.038.722-.282 1.236l.762.762c.521-.248.812-.458 1.235-.283.424.175.479.526.674 1.073h1.076c.194-.545.25-.897.676-1.074h.001c.421-.175.706.034 1.232.284l.762-.762c-.247-.521-.458-.812-.282-1.235s.529-.481 1.073-.674zm-4 .794c-.736 0-1.333-.597-1.333-1.333s.597-1.333 1.333-1.333 1.333.597 1.333 1.333-.597 1.333-1.333 1.333zm-4 3.071v-.808c-.412-.147-.673-.188-.805-.505s.024-.533.212-.927l-.572-.571c-.389.186-.607.344-.926.212s-.359-.394-.506-.805h-.807c-.146.409-.188.673-.506.805-.317.132-.533-.024-.926-.212l-.572.571c.187.393.344.609.212.927-.132.318-.396.359-.805.505v.808c.408.145.673.188.805.505.133.32-.028.542-.212.927l.572.571c.39-.186.608-.344.926-.212.318.132.359.395.506.805h.807c.146-.409.188-.673.507-.805h.001c.315-.131.529.025.924.213l.572-.571c-.186-.391-.344-.609-.212-.927s.397-.361.805-.506zm-3 .596c-.552 0-1-.447-1-1s.448-1 1-1 1 .447 1 1-.448 1-1 1z\"></path></svg>";

        private const string ApiKeysIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M12,1L3,5V11C3,16.55 6.84,21.74 12,23C17.16,21.74 21,16.55 21,11V5L12,1M12,5A3,3 0 0,1 15,8A3,3 0 0,1 12,11A3,3 0 0,1 9,8A3,3 0 0,1 12,5M17.13,17C15.92,18.85 14.11,20.24 12,20.92C9.89,20.24 8.08,18.85 6.87,17C6.53,16.5 6.24,16 6,15.47C6,13.82 8.71,12.47 12,12.47C15.29,12.47 18,13.79 18,15.47C17.76,16 17.47,16.5 17.13,17Z\"></path></svg>";

        private const string BackupIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M12,3A9,9 0 0,0 3,12H0L4,16L8,12H5A7,7 0 0,1 12,5A7,7 0 0,1 19,12A7,7 0 0,1 12,19C10.5,19 9.09,18.5 7.94,17.7L6.5,19.14C8.04,20.3 9.94,21 12,21A9,9 0 0,0 21,12A9,9 0 0,0 12,3M14,12A2,2 0 0,0 12,10A2,2 0 0,0 10,12A2,2 0 0,0 12,14A2,2 0 0,0 14,12Z\"></path></svg>";

        private const string LogoIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4 tw-fill-current\"><path d=\"M14 9l-2.519 4-2.481-1.96-5 6.96h16l-6-9zm8-5v16h-20v-16h20zm2-2h-24v20h24v-20zm-20 6c0-1.104.896-2 2-2s2 .896 2 2c0 1.105-.896 2-2 2s-2-.895-2-2z\"></path></svg>";

        private const string ColorsIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4 tw-fill-current\"><path d=\"M8.997 13.985c.01 1.104-.88 2.008-1.986 2.015-1.105.009-2.005-.88-2.011-1.984-.01-1.105.879-2.005 1.982-2.016 1.106-.007 2.009.883 2.015 1.985zm-.978-3.986c-1.104.008-2.008-.88-2.015-1.987-.009-1.103.877-2.004 1.984-2.011 1.102-.01 2.008.877 2.012 1.982.012 1.107-.88 2.006-1.981 2.016zm7.981-4.014c.004 1.102-.881 2.008-1.985 2.015-1.106.01-2.008-.879-2.015-1.983-.011-1.106.878-2.006 1.985-2.015 1.101-.006 2.005.881 2.015 1.983zm-12 15.847c4.587.38 2.944-4.492 7.188-4.537l1.838 1.534c.458 5.537-6.315 6.772-9.026 3.003zm14.065-7.115c1.427-2.239 5.846-9.748 5.846-9.748.353-.623-.429-1.273-.975-.813 0 0-6.572 5.714-8.511 7.525-1.532 1.432-1.539 2.086-2.035 4.447l1.68 1.4c2.227-.915 2.868-1.04 3.995-2.811zm-12.622 4.806c-2.084-1.82-3.42-4.479-3.443-7.447-.044-5.51 4.406-10.03 9.92-10.075 3.838-.021 6.479 1.905 6.496 3.447l1.663-1.456c-1.01-2.223-4.182-4.045-8.176-3.992-6.623.055-11.955 5.466-11.903 12.092.023 2.912 1.083 5.57 2.823 7.635.958.492 2.123.329 2.62-.204zm12.797-1.906c1.059 1.97-1.351 3.37-3.545 3.992-.304.912-.803 1.721-1.374 2.311 5.255-.591 9.061-4.304 6.266-7.889-.459.685-.897 1.197-1.347 1.586z\"></path></svg>";

        private const string RegionalIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M21.721 12.752a9.711 9.711 0 00-.945-5.003 12.754 12.754 0 01-4.339 2.708 18.991 18.991 0 01-.214 4.772 17.165 17.165 0 005.498-2.477zM14.634 15.55a17.324 17.324 0 00.332-4.647c-.952.227-1.945.347-2.966.347-1.021 0-2.014-.12-2.966-.347a17.515 17.515 0 00.332 4.647 17.385 17.385 0 005.268 0zM9.772 17.119a18.963 18.963 0 004.456 0A17.182 17.182 0 0112 21.724a17.18 17.18 0 01-2.228-4.605zM7.777 15.23a18.87 18.87 0 01-.214-4.774 12.753 12.753 0 01-4.34-2.708 9.711 9.711 0 00-.944 5.004 17.165 17.165 0 005.498 2.477zM21.356 14.752a9.765 9.765 0 01-7.478 6.817 18.64 18.64 0 001.988-4.718 18.627 18.627 0 005.49-2.098zM2.644 14.752c1.682.971 3.53 1.688 5.49 2.099a18.64 18.64 0 001.988 4.718 9.765 9.765 0 01-7.478-6.816zM13.878 2.43a9.755 9.755 0 016.116 3.986 11.267 11.267 0 01-3.746 2.504 18.63 18.63 0 00-2.37-6.49zM12 2.276a17.152 17.152 0 012.805 7.121c-.897.23-1.837.353-2.805.353-.968 0-1.908-.122-2.805-.353A17.151 17.151 0 0112 2.276zM10.122 2.43a18.629 18.629 0 00-2.37 6.49 11.266 11.266 0 01-3.746-2.504 9.754 9.754 0 016.116-3.985z\"></path></svg>";

        private const string EmailIcon = "<svg class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M0 3v18h24v-18h-24zm6.623 7.929l-4.623 5.712v-9.458l4.623 3.746zm-4.141-5.929h19.035l-9.517 7.713-9.518-7.713zm5.694 7.188l3.824 3.099 3.83-3.104 5.612 6.817h-18.779l5.513-6.812zm9.208-1.264l4.616-3.741v9.348l-4.616-5.607z\"></path></svg>";

        private const string CopilotIcon = "<svg class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15l-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"></path></svg>";

        private const string TeamsBotIcon = "<svg class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M19.19 8.77q-.46 0-.86-.17a2.15 2.15 0 0 1-1.12-1.12 2.16 2.16 0 0 1 0-1.71 2.15 2.15 0 0 1 1.12-1.12 2.16 2.16 0 0 1 1.71 0c.27.11.5.27.7.47s.36.43.47.7a2.16 2.16 0 0 1 0 1.71 2.15 2.15 0 0 1-1.12 1.12q-.41.17-.86.17zm-5.69-1a3.24 3.24 0 0 1-1.29-.26 3.24 3.24 0 0 1-1.72-1.72 3.24 3.24 0 0 1 0-2.58 3.24 3.24 0 0 1 1.72-1.72 3.24 3.24 0 0 1 2.58 0c.4.17.75.4 1.06.7s.54.65.7 1.06a3.24 3.24 0 0 1 0 2.58 3.24 3.24 0 0 1-1.72 1.72q-.63.26-1.29.26zm6.82 3.19h-3.56a4.3 4.3 0 0 1-.56-1.68h3.27c.4 0 .74.14 1.03.42.28.28.42.62.42 1.02v.6q0 .86-.37 1.67a6.6 6.6 0 0 0-.73-.67 5.4 5.4 0 0 0-.93-.57q.19-.33.29-.57.14-.22.14-.22zm-3.88.85v5.88c0 .22-.02.43-.05.64a6 6 0 0 1-2.12 3.41 6.2 6.2 0 0 1-3.78 1.26 6.2 6.2 0 0 1-3.78-1.26 6 6 0 0 1-2.12-3.41 6 6 0 0 1-.2-1.53v-4.99c0-.6.21-1.11.64-1.530.42-.43.93-.64 1.53-.64h7.71c.6 0 1.11.21 1.53.64.43.42.64.93.64 1.53z\"></path></svg>";

        private const string SecurityIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M12 1l-12 5v6c0 5.55 3.84 10.74 9 12 2.16-.74 4-2.15 5.37-4h-2.87c-1.12.88-2.43 1.54-3.87 1.91-4.06-1.3-6.63-5.21-6.63-9.910v-4.64l9-3.75 9 3.75v4.64c0 .77-.08 1.53-.24 2.25h2.08c.11-.73.16-1.49.16-2.25v-6l-9-5zm-1 6h2v6h-2v-6zm0 8h2v2h-2v-2z\"></path></svg>";

        /// <summary>
        /// Unlike the other menu icons, this one sets fill to currentColor as an attribute instead
        /// of using a class, which gives it the same colour behaviour.
        /// </summary>
        private const string TimeoutIcon = "<svg fill=\"currentColor\" class=\"tw-w-4 tw-h-4\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M3.28 2.22a.75.75 0 1 0-1.06 1.06l3.993 3.994a8.5 8.5 0 1 0 12.013 12.013l2.493 2.494a.75.75 0 0 0 1.061-1.061L3.28 2.22Zm9.336 11.457a.75.75 0 0 1-1.36-.325l-.006-.102v-.94l1.366 1.367ZM12.75 8.75v.818l7.128 7.129A8.5 8.5 0 0 0 8.803 5.622l2.634 2.633a.75.75 0 0 1 1.306.393l.007.102Z\"></path><path d=\"m19.17 5.123.082.061 1.149 1a.75.75 0 0 1-.904 1.193l-.081-.061-1.149-1a.75.75 0 0 1 .903-1.193ZM14.25 2.5a.75.75 0 0 1 .102 1.493L14.25 4h-4.5a.75.75 0 0 1-.102-1.493L9.75 2.5h4.5Z\"></path></svg>";

        /// <summary>
        /// Drawn at h-10 w-10 in the footer next to the user's display name; the spacer div in the
        /// next footer row has the same width so the lines below line up with the name.
        /// </summary>
        private const string UserIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-object-contain tw-h-10 tw-w-10 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M12 0c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm0 22c-3.123 0-5.914-1.441-7.749-3.69.259-.588.783-.995 1.867-1.246 2.244-.518 4.459-.981 3.393-2.945-3.155-5.82-.899-9.119 2.489-9.119 3.322 0 5.634 3.177 2.489 9.119-1.035 1.952 1.1 2.416 3.393 2.945 1.082.25 1.61.655 1.871 1.241-1.836 2.253-4.628 3.695-7.753 3.695z\"></path></svg>";

        /// <summary>
        /// Fixed 12 by 12 icon whose path fills with currentColor. It therefore takes the
        /// tw-text-bodytext colour of the version row it is placed in.
        /// </summary>
        private const string InfoIcon = "<svg width=\"12\" height=\"12\" viewBox=\"0 0 12 12\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M6 0C2.69166 0 0 2.69166 0 6C0 9.30834 2.69166 12 6 12C9.30834 12 12 9.30834 12 6C12 2.69166 9.30834 0 6 0ZM7.00001 9.75C7.00001 9.88819 6.88819 10 6.75 10H5.25C5.11181 10 4.99999 9.88819 4.99999 9.75V6H4.74998C4.6118 6 4.49998 5.88818 4.49998 5.74999V4.74998C4.49998 4.6118 4.6118 4.49998 4.74998 4.49998H6.75C6.88819 4.49998 7.00001 4.6118 7.00001 4.74998V9.75ZM6 4.00001C5.44849 4.00001 4.99999 3.55153 4.99999 3C4.99999 2.44847 5.44849 1.99999 6 1.99999C6.55151 1.99999 7.00001 2.44847 7.00001 3C7.00001 3.55153 6.55151 4.00001 6 4.00001Z\" fill=\"currentColor\"></path></svg>";

        /// <summary>
        /// Cascaded from an ancestor component. The footer reads it with ?. so that, if no value is
        /// cascaded, each user field gets null content and renders as empty text.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// String localizer for SharedResources. Its indexer returns a LocalizedString: the header
        /// uses .Value, and menu labels pass it straight to a string parameter through
        /// LocalizedString's implicit conversion to string.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// The only UI state in the component. It drives both which menu row is highlighted and
        /// which component the right column renders.
        /// </summary>
        private ThemeSettings SelectedSettingItem { get; set; }

        /// <summary>
        /// Created once for each component instance and never replaced, so every panel rendered
        /// through RenderSettingsPanel receives this same object, even after switching back and
        /// forth between entries.
        /// </summary>
        private ServerSettingsDataSource ServerDataSource { get; } = new ServerSettingsDataSource();

        protected override void OnInitialized()
        {
            // Sets the selection before the first render, so the right column opens on
            // ApplicationGeneralSettingsComponent and the General row starts highlighted.
            SelectedSettingItem = ThemeSettings.GeneralSettings;
        }

        /// <summary>
        /// Called by the onclick callback of each menu row with the entry that row was built for.
        /// </summary>
        private void HandleOnClickSettingItem(ThemeSettings selectedItem)
        {
            SelectedSettingItem = selectedItem;
            // The re-render runs BuildRenderTree again. That moves the highlight to the clicked
            // row and swaps the component in the right column; the previous panel leaves the tree
            // because its switch case no longer runs.
            StateHasChanged();
        }

        /// <summary>
        /// Compares with Equals against the stored selection. For example, with GeneralSettings
        /// selected, the General row gets SelectedCss and every other row gets an empty string,
        /// which leaves a trailing space in its class attribute.
        /// </summary>
        private string SelectedSettingCss(ThemeSettings selectedItem)
        {
            if (SelectedSettingItem.Equals(selectedItem))
            {
                return SelectedCss;
            }

            return string.Empty;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Hand-written render method. Each sequence number is a literal tied to its source
        /// position and rises through the method, so Blazor's diff can match frames between
        /// renders. Sequences inside RenderSettingItem's regions restart at 0, and
        /// RenderSettingsPanel also uses sequence + 1.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Root flex container holding the left navigation column and the right content column
            // side by side; it is closed last, after the right column.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-gray-90 tw-flex tw-w-full tw-h-full tw-min-h-full tw-space-x-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-pt-10 tw-px-8 tw-bg-containerwrapper-alternate tw-p-4 tw-rounded-lg tw-h-full tw-flex tw-flex-col tw-flex-1 tw-max-w-md");

            // Header block with the localized page title; both of its elements are closed right
            // after the text.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-py-4 tw-flex tw-flex-shrink-0");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(8, L["AppManager.Title"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Scrollable list area. The inner div's min-height:0 lets it shrink inside the flex
            // column so overflow-y-auto can scroll instead of growing the column.
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-h-4/5 tw-overflow-y-auto");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex-col tw-flex-1");
            builder.AddAttribute(14, "style", "min-height:0;");

            // Sequence numbers here leave gaps, such as 15 then 23. Any values work as long as
            // they stay fixed and increasing, because each call opens its own region and numbers
            // its inner frames from 0.
            RenderSettingItem(builder, 15, ThemeSettings.GeneralSettings, ItemTextCss, GeneralIcon, L["AppManager.GeneralSettings"], LabelCss);
            RenderSettingItem(builder, 23, ThemeSettings.AdvanceSettings, ItemTextCss, AdvancedIcon, L["AppManager.AdvancedSettings"], LabelCss);

            // On desktop, the API keys and backup entries are not rendered. Their sequence numbers
            // stay reserved, so the frames after them keep their identity whether or not these
            // entries appear.
            if (!CyraNexStaticInfo.IsDesktop)
            {
                // The only entry drawn with the danger colour and the bold label style.
                RenderSettingItem(builder, 30, ThemeSettings.GlobalApiKeys, DangerTextCss, ApiKeysIcon, L["AppManager.GlobalApiKeys"], BoldLabelCss);
                RenderSettingItem(builder, 37, ThemeSettings.BackupSettings, ItemTextCss, BackupIcon, L["AppManager.Backup"], LabelCss);
            }

            builder.AddMarkupContent(44, DividerMarkup);

            RenderSettingItem(builder, 45, ThemeSettings.ApplicationLogo, ItemTextCss, LogoIcon, L["AppManager.Logo"], LabelCss);
            RenderSettingItem(builder, 53, ThemeSettings.ApplicationColors, ItemTextCss, ColorsIcon, L["AppManager.ThemeColors"], LabelCss);

            builder.AddMarkupContent(61, DividerMarkup);

            RenderSettingItem(builder, 62, ThemeSettings.Regional, ItemTextCss, RegionalIcon, L["AppManager.Regional"], LabelCss);

            builder.AddMarkupContent(70, DividerMarkup);

            RenderSettingItem(builder, 71, ThemeSettings.EmailService, ItemTextCss, EmailIcon, L["AppManager.Email"], LabelCss);

            builder.AddMarkupContent(79, DividerMarkup);

            RenderSettingItem(builder, 80, ThemeSettings.CopilotService, ItemTextCss, CopilotIcon, L["AppManager.Copilot"], LabelCss);

            builder.AddMarkupContent(88, DividerMarkup);

            if (!CyraNexStaticInfo.IsDesktop)
            {
                // Passes a literal label instead of a localizer lookup, so this text stays the
                // same in every language.
                RenderSettingItem(builder, 89, ThemeSettings.TeamsBot, ItemTextCss, TeamsBotIcon, "Teams Bot", LabelCss);
            }

            builder.AddMarkupContent(94, DividerMarkup);

            RenderSettingItem(builder, 95, ThemeSettings.SecuritySettings, ItemTextCss, SecurityIcon, L["AppManager.SecuritySettings"], LabelCss);

            // The session timeout entry is also left out on desktop. Together with the API keys,
            // backup and Teams bot entries, that makes four entries hidden by IsDesktop.
            if (!CyraNexStaticInfo.IsDesktop)
            {
                RenderSettingItem(builder, 102, ThemeSettings.ApplicationTimeout, ItemTextCss, TimeoutIcon, L["AppManager.SessionTimeout"], LabelCss);
            }

            // Closes the inner flex-col div opened for the list and then the scroll container,
            // returning to the left column.
            builder.CloseElement();
            builder.CloseElement();

            // Footer of the left column, holding the user name row and then the details row with
            // email, tenant, role and version.
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "tw-border-t-2 tw-py-3");

            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "tw-flex tw-items-center tw-p-2 tw-px-2 tw-space-x-3");
            builder.AddMarkupContent(114, UserIcon);
            builder.OpenElement(115, "span");
            builder.AddAttribute(116, "class", "tw-text-headertext tw-font-Poppins tw-font-medium tw-text-md");
            builder.AddContent(117, ApplicationState?.GetCurrentUserDisplayName());
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "tw-flex tw-items-center tw-p-2 tw-px-2 tw-space-x-3");
            // Empty spacer as wide as UserIcon, so the detail lines start under the display name
            // and not under the icon.
            builder.AddMarkupContent(121, "<div class=\"tw-w-10\"></div>");
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "tw-flex-col");

            builder.OpenElement(124, "p");
            builder.AddAttribute(125, "class", UserInfoCss);
            builder.AddContent(126, ApplicationState?.GetCurrentUserEmail());
            builder.CloseElement();

            builder.OpenElement(128, "p");
            builder.AddAttribute(129, "class", UserInfoCss);
            // The tenant line is three text frames: the localized label, a literal space, and the
            // tenant display name, which may be null and render as nothing.
            builder.AddContent(130, L["AppManager.Tenant"].Value);
            builder.AddContent(131, " ");
            builder.AddContent(132, ApplicationState?.GetCurrentTenantDisplayName());
            builder.CloseElement();

            builder.OpenElement(134, "p");
            builder.AddAttribute(135, "class", UserInfoCss);
            builder.AddContent(136, ApplicationState?.GetCurrentRoleName());
            builder.CloseElement();

            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "tw-flex tw-items-center tw-space-x-2 tw-mt-3 tw-text-bodytext");
            builder.AddMarkupContent(140, InfoIcon);
            builder.OpenElement(141, "span");
            builder.AddAttribute(142, "class", "tw-font-Roboto tw-text-tiny tw-leading-relaxed");
            // A "V." prefix followed by CyraNexStaticInfo.ProductVersion as a separate text frame.
            builder.AddContent(143, "V.");
            builder.AddContent(144, CyraNexStaticInfo.ProductVersion);
            builder.CloseElement();
            builder.CloseElement();

            // These four closes end, in order, the flex-col details div, the details row, the
            // footer and the whole left column. Removing one would nest the right column inside
            // the left.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The right column has the same styling as the left but without tw-max-w-md, so it
            // takes the remaining width.
            builder.OpenElement(146, "div");
            builder.AddAttribute(147, "class", "tw-pt-10 tw-px-8 tw-bg-containerwrapper-alternate tw-p-4 tw-rounded-lg tw-h-full tw-flex tw-flex-col tw-flex-1");

            // Chooses the component from the stored selection. If a value has no case here, the
            // container is still rendered but stays empty.
            switch (SelectedSettingItem)
            {
                // RenderSettingsPanel cases are spaced two apart, for example 148 then 150,
                // because the helper also uses sequence + 1 for the DataSource parameter. So 148
                // covers 148 and 149, and the next case can start at 150 without reusing a number.
                case ThemeSettings.ApplicationLogo:
                    RenderSettingsPanel<UnifiedLogoSettingsPanel>(builder, 148);
                    break;
                case ThemeSettings.ApplicationColors:
                    RenderSettingsPanel<UnifiedThemeSettingsPanel>(builder, 150);
                    break;
                case ThemeSettings.EmailService:
                    RenderSettingsPanel<UnifiedEmailSettingsPanel>(builder, 152);
                    break;
                case ThemeSettings.CopilotService:
                    RenderSettingsPanel<UnifiedCopilotSettingsPanel>(builder, 154);
                    break;
                case ThemeSettings.GeneralSettings:
                    // Components opened directly here get no parameters, not the data source, and
                    // use only a single sequence number each.
                    builder.OpenComponent<ApplicationGeneralSettingsComponent>(156);
                    builder.CloseComponent();
                    break;
                case ThemeSettings.ApplicationTimeout:
                    // Timeout uses 157 and 158, so the next direct component takes 159 and the
                    // next helper call starts at 163.
                    RenderSettingsPanel<UnifiedTimeoutSettingsPanel>(builder, 157);
                    break;
                case ThemeSettings.AdvanceSettings:
                    builder.OpenComponent<ApplicationAdvanceSettingsComponent>(159);
                    builder.CloseComponent();
                    break;
                case ThemeSettings.GlobalApiKeys:
                    builder.OpenComponent<GlobalApiKeyComponent>(160);
                    builder.CloseComponent();
                    break;
                case ThemeSettings.BackupSettings:
                    builder.OpenComponent<ApplicationBackupSettingsComponent>(161);
                    builder.CloseComponent();
                    break;
                case ThemeSettings.TeamsBot:
                    builder.OpenComponent<TeamsBotSettingsPanel>(162);
                    builder.CloseComponent();
                    break;
                case ThemeSettings.SecuritySettings:
                    RenderSettingsPanel<UnifiedSecuritySettingsPanel>(builder, 163);
                    break;
                case ThemeSettings.Regional:
                    RenderSettingsPanel<RegionalSettingsPanel>(builder, 165);
                    break;
                // These four cases render the time zone, currency, number format and date format
                // panels with the same shared data source, using sequences 167 to 174 in pairs.
                case ThemeSettings.TimeZone:
                    RenderSettingsPanel<UnifiedTimeZoneSettingsPanel>(builder, 167);
                    break;
                case ThemeSettings.Currency:
                    RenderSettingsPanel<UnifiedCurrencySettingsPanel>(builder, 169);
                    break;
                case ThemeSettings.NumberFormat:
                    RenderSettingsPanel<UnifiedNumberFormatSettingsPanel>(builder, 171);
                    break;
                case ThemeSettings.DateFormat:
                    RenderSettingsPanel<UnifiedDateTimeFormatSettingsPanel>(builder, 173);
                    break;
            }

            // Closes the right column and then the root container opened at the start of the
            // method.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one clickable menu row. The caller's sequence opens a region, so the frames
        /// inside are numbered 0 to 6 regardless of where the row appears. The row's class joins
        /// the fixed layout classes, the caller's text colour and the highlight from
        /// SelectedSettingCss.
        /// </summary>
        private void RenderSettingItem(RenderTreeBuilder builder, int sequence, ThemeSettings item, string textCss, string iconMarkup, string label, string labelCss)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-3 tw-flex tw-space-x-3 tw-items-center " + textCss + " tw-cursor-pointer " + SelectedSettingCss(item));
            // The lambda captures this call's item parameter, so each row's callback carries its
            // own entry. EventCallback.Factory.Create with this as receiver ties the callback to
            // this component.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnClickSettingItem(item)));
            // The icon markup is emitted unescaped before the label span.
            builder.AddMarkupContent(3, iconMarkup);
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", labelCss);
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Opens a component of type TPanel and gives it the shared ServerDataSource through a
        /// parameter named DataSource, typed as ISettingsDataSource. Every TPanel used with this
        /// helper must declare a parameter with that name, because Blazor rejects parameters a
        /// component does not define.
        /// </summary>
        private void RenderSettingsPanel<TPanel>(RenderTreeBuilder builder, int sequence) where TPanel : IComponent
        {
            builder.OpenComponent<TPanel>(sequence);
            // Uses sequence + 1. This is why the switch leaves a gap of at least two between a
            // helper call and the next case.
            builder.AddComponentParameter(sequence + 1, "DataSource", (ISettingsDataSource)ServerDataSource);
            builder.CloseComponent();
        }
    }
}
