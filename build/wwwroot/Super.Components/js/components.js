// Interop module of the Super components (valdetor.Super.Components): dialog, dropdown and select.
// searchSelect needs jQuery with selectize (npm @selectize/selectize) loaded by the host page.

export function DialogToDocumentBody(element) {
    // Appended last even when Blazor already renders it under the body, so it paints over the layout that follows it.
    if (element) {
        document.body.appendChild(element);
    }
}

export function OpenSuperDialog(element) {
    DialogToDocumentBody(element);
    if (element) {
        element.hidden = false;
    }
}

export function searchSelect(selector, fields, values, dotNetRef, addBlankOption, blankOptionLabel, maxItems) {
    const [labelField, valueField, sortField, searchField] = fields;
    const $select = jQuery(selector).selectize({
        labelField: labelField,
        valueField: valueField,
        sortField: sortField || undefined,
        searchField: [searchField],
        maxItems: maxItems === undefined ? 1 : maxItems,
        items: values || [],
        load: (query, callback) => {
            dotNetRef.invokeMethodAsync("LoadData", query)
                .then(json => {
                    const options = JSON.parse(json || "[]");
                    if (addBlankOption) {
                        const blank = {};
                        blank[labelField] = blankOptionLabel || "";
                        blank[valueField] = "";
                        options.unshift(blank);
                    }
                    callback(options);
                })
                .catch(() => callback());
        },
        onChange: value => dotNetRef.invokeMethodAsync("OnChange", value)
    });
    const control = $select[0].selectize;
    return {
        destroy: () => control.destroy(),
        disable: () => control.disable(),
        enable: () => control.enable()
    };
}

export function downloadFile(fileName, base64) {
    const link = document.createElement("a");
    link.href = "data:application/octet-stream;base64," + base64;
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
}
