// The culture the user picked, kept in the browser; the browser's own language otherwise.
window.blazorCulture = {
    get: () => window.localStorage['BlazorCulture'] || navigator.language,
    set: (value) => window.localStorage['BlazorCulture'] = value
};
