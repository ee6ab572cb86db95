using System.Text.RegularExpressions;

namespace JalviTix.Helpers
{
    public static class ThemeHelper
    {
        // Set for light background colors (we replace these with dark background)
        private static readonly HashSet<string> LightBackgroundColors = new(StringComparer.OrdinalIgnoreCase)
    {
        "#ffffff", "#f1f1f1", "#f5f5f5", "#f8f8f8", "#fafafa",
        "#e8e8e8", "#eeeeee", "#e5e5e5", "#f0f0f0", "#f9f9f9"
    };

        // Set for dark foreground colors (we replace these with light text)
        private static readonly HashSet<string> DarkTextColors = new(StringComparer.OrdinalIgnoreCase)
    {
        "#000000", "#333333", "#555555", "#666666", "#777777",
        "#222222", "#444444", "#111111", "#0a0a0a", "#292929"
    };

        /// <summary>
        /// Converts HTML content to a dark theme by replacing light colors with dark ones.
        /// </summary>
        /// <param name="html">The HTML content to convert.</param>
        /// <param name="backgroundColor">The background color for dark theme (e.g., "#121212").</param>
        /// <param name="foregroundColor">The foreground (text) color for dark theme (e.g., "#ffffff").</param>
        /// <returns>The modified HTML content with the dark theme applied.</returns>
        public static string ConvertToDarkTheme(string html, string backgroundColor, string foregroundColor)
        {
            // Validate the input parameters
            if (string.IsNullOrEmpty(html))
                throw new ArgumentException("HTML content cannot be null or empty.", nameof(html));
            // Both colours are inserted into CSS and regex replacement text as given, so a "$" in
            // them would be read as a group reference.
            if (string.IsNullOrEmpty(backgroundColor) || string.IsNullOrEmpty(foregroundColor))
                throw new ArgumentException("Background and foreground colors cannot be null or empty.");

            // Ensure the HTML has proper wrapping tags (html and body)
            html = WrapHtmlContent(html);

            // Replace light colors with dark background
            foreach (var color in LightBackgroundColors)
            {
                // Background colours are replaced first, so the foreground pass cannot turn a
                // light background value into the text colour.
                html = ReplaceColor(html, color, backgroundColor, isBackground: true);
            }

            // Replace dark foreground colors with light text
            foreach (var color in DarkTextColors)
            {
                html = ReplaceColor(html, color, foregroundColor);
            }

            // Inject global styles into the HTML content
            html = InjectGlobalStyle(html, backgroundColor, foregroundColor);

            // Replace the colors of anchor tags (hyperlinks) to match the foreground color
            html = ReplaceAnchorColors(html, foregroundColor);

            return html;
        }

        // Wraps the HTML content with proper <html> and <body> tags if not already present
        private static string WrapHtmlContent(string html)
        {
            // The tag checks only look for an opening tag anywhere in the text, so a "<html"
            // inside a comment or a script string also counts as present.
            bool hasHtmlTag = Regex.IsMatch(html, @"<html[^>]*>", RegexOptions.IgnoreCase);
            bool hasBodyTag = Regex.IsMatch(html, @"<body[^>]*>", RegexOptions.IgnoreCase);

            if (!hasHtmlTag && !hasBodyTag)
            {
                // Wrap both html and body tags
                return $"<html><head></head><body>{html}</body></html>";
            }
            else if (!hasHtmlTag && hasBodyTag)
            {
                // Wrap just html tag
                return $"<html><head></head>{html}</html>";
            }
            else if (hasHtmlTag && !hasBodyTag)
            {
                // Wrap just the body tag
                return Regex.Replace(html, @"(<html[^>]*>\s*(?:<head>.*?</head>)?\s*)", "$1<body>", RegexOptions.IgnoreCase | RegexOptions.Singleline) + "</body>";
            }

            return html;  // Return the original HTML if both tags exist
        }

        // Replaces a color in the HTML content, handling background and foreground colors differently
        private static string ReplaceColor(string html, string oldColor, string newColor, bool isBackground = false)
        {
            // Build regex pattern based on whether we are dealing with background or text color
            string pattern = isBackground
                ? $@"(background(?:-color)?\s*:\s*)({oldColor})"
                : $@"((?<![\w-])color\s*:\s*)({oldColor})";

            // Perform the replacement using regex with MatchEvaluator for custom replacement
            return Regex.Replace(html, pattern, new MatchEvaluator(m =>
            {
                // Extract the prefix (e.g., "background:" or "color:")
                var prefix = m.Groups[1].Value;

                // Check if the original value has !important specified
                var importantSuffix = m.Value.EndsWith("!important") ? " !important" : "";

                // Return the modified color with the preserved prefix and !important (if applicable)
                return prefix + newColor + importantSuffix;
            }), RegexOptions.IgnoreCase);
        }

        // Inject global style for background and text color in the <head> tag
        private static string InjectGlobalStyle(string html, string backgroundColor, string foregroundColor)
        {
            // Create a style block that forces the background color and text color for all elements
            string globalStyle = $@"
            <style>
                body, div, p {{
                    background-color: {backgroundColor} !important;
                    color: {foregroundColor} !important;
                }}
            </style>";

            // If a <head> tag is found, insert global styles inside it
            if (Regex.IsMatch(html, @"<head[^>]*>", RegexOptions.IgnoreCase))
            {
                // Every head tag found gets its own copy of the style block, not only the first.
                return Regex.Replace(html, @"(<head[^>]*>)", $"$1{globalStyle}", RegexOptions.IgnoreCase);
            }
            else
            {
                // If no <head> tag is found, insert global styles after <html> tag
                return Regex.Replace(html, @"(<html[^>]*>)", $"$1<head>{globalStyle}</head>", RegexOptions.IgnoreCase);
            }
        }

        // Replaces the color of anchor tags (hyperlinks) to match the foreground color
        private static string ReplaceAnchorColors(string html, string foregroundColor)
        {
            // Pattern to find anchor tags and attach the new color
            return Regex.Replace(html, @"<a\s+([^>]*)>", new MatchEvaluator(m =>
            {
                // Get the attributes of the anchor tag
                var attributes = m.Groups[1].Value;

                // If there's no style attribute, add the new color directly to the <a> tag
                if (!Regex.IsMatch(attributes, @"(?<![\w-])style\s*="))
                {
                    attributes += $" style=\"color: {foregroundColor} !important;\"";
                }
                else
                {
                    // If there is a style attribute, append the color inside the existing style
                    attributes = Regex.Replace(attributes, @"(style\s*=\s*""[^""]*)""", $"$1; color: {foregroundColor} !important;\"");
                }

                // Return the modified anchor tag with the updated color
                return $"<a {attributes}>";
            }), RegexOptions.IgnoreCase);
        }
    }
}
