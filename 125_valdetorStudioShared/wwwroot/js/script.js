// The site's global functions (valdetor.Studio.Shared): what the layout, dialogs, dropdowns, notebooks and chat
// panels call through IJSRuntime, and the reload buttons of the connection and error screens.

// Desktop mode: the browser's own context menu stays off (ValdetorApplicationState).
function disableContextMenu() {
    document.addEventListener("contextmenu", event => event.preventDefault());
}

function isMobileDevice() {
    return /Android|webOS|iPhone|iPad|iPod|BlackBerry|IEMobile|Opera Mini|Mobile/i.test(navigator.userAgent);
}

function getBrowserLocale() {
    return (navigator.languages && navigator.languages[0]) || navigator.language || "en-US";
}

// The outside chat widget, when it has loaded.
function hideZohoChatButton() {
    if (window.$zoho && $zoho.salesiq && $zoho.salesiq.floatbutton) {
        $zoho.salesiq.floatbutton.visible("hide");
    }
}

// One round trip: the caller times the call itself.
function latencyTest() {
    return "pong";
}

// Isolated viewer pages: once the reconnect modal reports a failed or rejected circuit, the page asks the
// ping address until the server answers, then reloads.
function refreshConnectionHandler(modalId, pingUrl) {
    const modal = document.getElementById(modalId);
    if (!modal) {
        return;
    }
    let polling = null;
    new MutationObserver(() => {
        const lost = modal.classList.contains("components-reconnect-failed") || modal.classList.contains("components-reconnect-rejected");
        if (lost && !polling) {
            polling = setInterval(() => {
                fetch(pingUrl, { cache: "no-store" }).then(response => {
                    if (response.ok) {
                        clearInterval(polling);
                        location.reload();
                    }
                }).catch(() => { });
            }, 5000);
        }
    }).observe(modal, { attributes: true, attributeFilter: ["class"] });
}

// Reload button of the disconnect and error screens: the element carries the address in data-location.
function navigateToPage(selector) {
    const element = document.querySelector(selector);
    if (element && element.dataset.location) {
        location.href = element.dataset.location;
    }
}

function navigateToLogin() {
    location.href = document.baseURI + "login";
}

function getBroswerInfo() {
    const zoom = window.devicePixelRatio || 1;
    return {
        realWidth: screen.width * zoom,
        realHeight: screen.height * zoom,
        width: screen.width,
        height: screen.height,
        zoom: zoom
    };
}

function rectOf(elementId) {
    const element = document.getElementById(elementId);
    if (!element) {
        return null;
    }
    const r = element.getBoundingClientRect();
    return { x: r.x, y: r.y, width: r.width, height: r.height, top: r.top, right: r.right, bottom: r.bottom, left: r.left };
}

function getElementRect(elementId) {
    return rectOf(elementId);
}

function getElementDOMRect(elementId) {
    return rectOf(elementId);
}

function getViewport() {
    return {
        innerWidth: window.innerWidth,
        innerHeight: window.innerHeight,
        clientHeight: document.documentElement.clientHeight,
        clientWidth: document.documentElement.clientWidth
    };
}

// Dropdowns (ValdetorDropdown): a click outside the trigger and the menu closes the open menu.
let clickOutsideHandler = null;

function addClickOutsideListener(triggerId, menuId, dotNetRef) {
    removeClickOutsideListener();
    clickOutsideHandler = event => {
        const trigger = document.getElementById(triggerId);
        const menu = document.getElementById(menuId);
        if ((trigger && trigger.contains(event.target)) || (menu && menu.contains(event.target))) {
            return;
        }
        removeClickOutsideListener();
        dotNetRef.invokeMethodAsync("CloseMenuFromJs");
    };
    document.addEventListener("click", clickOutsideHandler, true);
}

function removeClickOutsideListener() {
    if (clickOutsideHandler) {
        document.removeEventListener("click", clickOutsideHandler, true);
        clickOutsideHandler = null;
    }
}

// AutoElevate menus: the items container is placed over everything, fixed beside its trigger at the anchors
// given (Left/Right/Center, Top/Bottom/Center), then the menu is told to show its content.
let elevatedMenu = null;

function bringElementToFront(containerId, triggerId, horizontalAnchor, verticalAnchor, dotNetRef) {
    const container = document.getElementById(containerId);
    const trigger = document.getElementById(triggerId);
    if (!container || !trigger) {
        return;
    }
    const t = trigger.getBoundingClientRect();
    const c = container.getBoundingClientRect();
    let left = horizontalAnchor === "Left" ? t.left : horizontalAnchor === "Center" ? t.left + (t.width - c.width) / 2 : t.right - c.width;
    let top = verticalAnchor === "Top" ? t.top - c.height : verticalAnchor === "Center" ? t.top + (t.height - c.height) / 2 : t.bottom;
    left = Math.max(0, Math.min(left, window.innerWidth - c.width));
    top = Math.max(0, Math.min(top, window.innerHeight - c.height));
    Object.assign(container.style, { position: "fixed", left: left + "px", top: top + "px", zIndex: "100000" });
    // Held under the body while open: a transformed ancestor (a pressed card scales) would otherwise
    // become the fixed menu's frame and move it away from the pointer mid-click.
    elevatedMenu = { container, parent: container.parentNode, next: container.nextSibling };
    document.body.appendChild(container);
    dotNetRef.invokeMethodAsync("ShowMenuContent");
}

function disposeDropdownMenu() {
    if (elevatedMenu) {
        const { container, parent, next } = elevatedMenu;
        Object.assign(container.style, { position: "", left: "", top: "", zIndex: "" });
        if (parent && parent.isConnected) {
            parent.insertBefore(container, next && next.parentNode === parent ? next : null);
        } else {
            container.remove();
        }
        elevatedMenu = null;
    }
}

function scrollDropdownIntoView(containerId) {
    const container = document.getElementById(containerId);
    if (container) {
        container.scrollIntoView({ block: "nearest", inline: "nearest" });
    }
}

function downloadBlob(fileName, blob) {
    const link = document.createElement("a");
    link.href = URL.createObjectURL(blob);
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
    URL.revokeObjectURL(link.href);
}

function saveAsFile(fileName, base64) {
    const bytes = Uint8Array.from(atob(base64), ch => ch.charCodeAt(0));
    downloadBlob(fileName, new Blob([bytes], { type: "application/octet-stream" }));
}

function downloadTextFile(fileName, text, mimeType) {
    downloadBlob(fileName, new Blob([text], { type: mimeType || "text/plain" }));
}

// Scrolling of notebooks, dashboards and chat panels.
function scrollToBottom(elementId) {
    const element = document.getElementById(elementId);
    if (element) {
        element.scrollTop = element.scrollHeight;
    }
}

function scrollAgentLogToBottom(elementId) {
    scrollToBottom(elementId);
}

function scrollToTop(elementId) {
    const element = document.getElementById(elementId);
    if (element) {
        element.scrollTop = 0;
    }
}

function scrollToComponent(elementId) {
    const element = document.getElementById(elementId);
    if (element) {
        element.scrollIntoView({ behavior: "smooth", block: "start" });
    }
}

// A notebook block's element is "block-{id}": scrolled to and outlined for two seconds.
function scrollToAndHighlightBlock(blockId) {
    const element = document.getElementById("block-" + blockId);
    if (!element) {
        return;
    }
    element.scrollIntoView({ behavior: "smooth", block: "center" });
    element.classList.add("block-highlight");
    setTimeout(() => element.classList.remove("block-highlight"), 2000);
}

// Copilot chat: user messages are the right-hand bubbles (outer class "tw-ml-6 tw-mr-2"); the last one goes to
// the top of the container so the answer below it can be read as it comes.
function scrollLastUserMessageToTop(containerId) {
    const container = document.getElementById(containerId);
    if (!container) {
        return;
    }
    const messages = container.querySelectorAll(".tw-ml-6.tw-mr-2");
    const last = messages[messages.length - 1];
    if (last) {
        container.scrollTop += last.getBoundingClientRect().top - container.getBoundingClientRect().top;
    }
}

// Tells the chat whether the user has scrolled up from the bottom (it then shows its scroll-to-bottom button).
function setupScrollDetection(containerId, dotNetRef) {
    const container = document.getElementById(containerId);
    if (!container) {
        return;
    }
    let shown = false;
    container.addEventListener("scroll", () => {
        const away = container.scrollHeight - container.scrollTop - container.clientHeight > 50;
        if (away !== shown) {
            shown = away;
            dotNetRef.invokeMethodAsync("UpdateScrollPosition", away);
        }
    });
}
