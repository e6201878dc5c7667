/*
 * Exposes themeable UI colors as static properties that fall back to a system or fixed default.
 * Each property passes a constant path under Options/Customization/Colors to GetColor. GetColor
 * asks ProductManager.ReadResource for a string and parses it. Nothing is cached here, so each get
 * repeats the lookup and the parse.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.UI.Common;
namespace LordaRio.Resources {
    public static class Colors {
        /// <summary>
        /// Resolves one color. It returns defaultColor when no usable string is found. Otherwise it
        /// parses the string first as HTML color text and then as a known color name, and the name
        /// wins when both succeed.
        /// </summary>
        private static Color GetColor(string xmlPath, Color defaultColor) {
            // In the designer no resource lookup is attempted, so design-time rendering always
            // shows the defaults.
            if (string.IsNullOrEmpty(xmlPath) || CommonUtils.IsDesignMode) {
                return defaultColor;
            }
            string sColor;
            // A failed read and an empty value both fall back to the default rather than throwing.
            if (!ProductManager.ReadResource(xmlPath, out sColor)) {
                return defaultColor;
            }
            if (string.IsNullOrEmpty(sColor)) {
                return defaultColor;
            }
            // Starting at the default means a string that neither step below accepts still yields
            // defaultColor.
            Color result = defaultColor;
            try {
                // Any exception from FromHtml is swallowed and leaves result unchanged, so the
                // name check below still runs.
                result = ColorTranslator.FromHtml(sColor);
            } catch (Exception) {
            }
            try {
                // FromName does not throw for an unknown name; it returns a color whose
                // IsKnownColor is false, which is why that flag is checked before overriding.
                Color named = Color.FromName(sColor);
                // For "Red" both steps succeed and the named color replaces the parsed one; for
                // "#FF0000" only the first step sets result.
                if (named.IsKnownColor) {
                    result = named;
                }
            } catch (Exception) {
            }
            return result;
        }
        /// <summary>
        /// Most content areas (tree, messages, previews, lists) default to SystemColors.Window,
        /// while frame areas such as the form, toolbar and status bar default to
        /// SystemColors.Control.
        /// </summary>
        public static Color TreeBackColor {
            get {
                const string path = "Options/Customization/Colors/TreeBackColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        public static Color MessagesBackColor {
            get {
                const string path = "Options/Customization/Colors/MessagesBackColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        public static Color PreviewBackColor {
            get {
                const string path = "Options/Customization/Colors/PreviewBackColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        public static Color PreviewHeaderBackColor {
            get {
                const string path = "Options/Customization/Colors/PreviewHeaderBackColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        public static Color ListBackColor {
            get {
                const string path = "Options/Customization/Colors/ListBackColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        public static Color FormBackColor {
            get {
                const string path = "Options/Customization/Colors/FormBackColor";
                return GetColor(path, SystemColors.Control);
            }
        }
        public static Color ToolbarBackColor {
            get {
                const string path = "Options/Customization/Colors/ToolbarBackColor";
                return GetColor(path, SystemColors.Control);
            }
        }
        public static Color StatusBarBackColor {
            get {
                const string path = "Options/Customization/Colors/StatusBarBackColor";
                return GetColor(path, SystemColors.Control);
            }
        }
        public static Color TabBackColor {
            get {
                const string path = "Options/Customization/Colors/TabBackColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        public static Color MenuBarBackColor {
            get {
                const string path = "Options/Customization/Colors/MenuBarBackColor";
                return GetColor(path, SystemColors.Control);
            }
        }
        public static Color MenuItemsBackColor {
            get {
                const string path = "Options/Customization/Colors/MenuItemsBackColor";
                return GetColor(path, SystemColors.Control);
            }
        }
        public static Color SearchControlBackColor {
            get {
                const string path = "Options/Customization/Colors/SearchControlBackColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        public static Color TextBoxBackColor {
            get {
                const string path = "Options/Customization/Colors/TextBoxBackColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        public static Color TextBoxDisabledBackColor {
            get {
                const string path = "Options/Customization/Colors/TextBoxDisabledBackColor";
                return GetColor(path, SystemColors.Control);
            }
        }
        public static Color EsDiagnosticsBackColor {
            get {
                const string path = "Options/Customization/Colors/EsDiagnosticsBackColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        public static Color ActiveTabColor {
            get {
                const string path = "Options/Customization/Colors/ActiveTabColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        /// <summary>
        /// This is the only property that defaults to SystemColors.Menu, whereas ActiveTabColor
        /// defaults to Window.
        /// </summary>
        public static Color InactiveTabColor {
            get {
                const string path = "Options/Customization/Colors/InactiveTabColor";
                return GetColor(path, SystemColors.Menu);
            }
        }
        public static Color RtfPreviewBackColor {
            get {
                const string path = "Options/Customization/Colors/RtfPreviewBackColor";
                return GetColor(path, SystemColors.Window);
            }
        }
        public static Color ButtonBackColor {
            get {
                // The default is computed on each get: Transparent while visual styles render,
                // otherwise ButtonFace.
                var defaultValue = (Application.RenderWithVisualStyles ? Color.Transparent : SystemColors.ButtonFace);
                const string path = "Options/Customization/Colors/ButtonBackColor";
                return GetColor(path, defaultValue);
            }
        }
        public static Color FontColor {
            get {
                const string path = "Options/Customization/Colors/FontColor";
                // The one foreground default here besides LinkColor follows the system control
                // text color.
                return GetColor(path, SystemColors.ControlText);
            }
        }
        public static Color LinkColor {
            get {
                const string path = "Options/Customization/Colors/LinkColor";
                // Unlike the others, the link fallback is a fixed color rather than a system
                // color.
                return GetColor(path, Color.Blue);
            }
        }
    }
}
