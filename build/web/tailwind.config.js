// The site's style sheet (125 styles/site.css) is built with the "tw-" prefixed utility classes that the parts'
// markup uses; the colours are the theme's CSS variables (ApplicationThemeColorsComponent: "--primary: r g b;",
// the four state colours as "--site-info" ...).
const themeColor = name => `rgb(var(--${name}) / <alpha-value>)`;

module.exports = {
    prefix: "tw-",
    content: {
        relative: true,
        files: ["../../*/src/**/*.{razor,cs}"]
    },
    theme: {
        extend: {
            colors: Object.assign(
                Object.fromEntries(["primary", "secondary", "background", "sitebackground", "containerwrapper",
                    "containerwrapper-alternate", "headertext", "headertext-hover", "headertext-inactive", "bodytext",
                    "app-sidebar-background", "app-sidebar-item-background-active", "app-sidebar-text",
                    "app-sidebar-text-hover", "app-sidebar-border", "app-header-background", "app-header-text",
                    "app-header-text-hover", "app-header-border"].map(name => [name, themeColor(name)])),
                Object.fromEntries(["info", "danger", "success", "warning"].map(name => [name, themeColor("site-" + name)]))),
            fontFamily: {
                Poppins: ["Poppins", "sans-serif"],
                Quicksand: ["Quicksand", "sans-serif"],
                Roboto: ["Roboto Flex", "Roboto", "sans-serif"],
                RobotoMono: ["Roboto Mono", "monospace"]
            }
        }
    }
};
