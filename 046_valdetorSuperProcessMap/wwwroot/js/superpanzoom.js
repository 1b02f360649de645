// PanZoomSvgContainer imports the pan-zoom module by this path; the module itself is the library's
// (_content/valdetor/Super.ProcessMap/js/superpanzoom.js).
export * from "../../valdetor/Super.ProcessMap/js/superpanzoom.js";
