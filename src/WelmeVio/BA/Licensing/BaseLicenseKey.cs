using System.Collections.Generic;
using System.Globalization;
using WelmeVio.Licensing;

namespace WelmeVio.BA.Licensing
{
    /// <summary>
    /// Client-side helper for base license classification.
    /// Base key has Capabilities = BaseCapabilities = 6.
    /// </summary>
    public static class BaseLicenseKey
    {
        /// <summary>
        /// The mask 6 covers bits 1 and 2; a key counts as base when either of them is set and bit
        /// 0 is clear.
        /// </summary>
        public const uint BaseCapabilities = 6u;

        /// <summary>
        /// True if capabilities represent the base key.
        /// Bit 0 set means the key is not a base key.
        /// </summary>
        public static bool IsBase(uint capabilities)
        {
            // Bit 0 is checked first so that a value like 7 (bits 0, 1 and 2 set) is rejected even
            // though it overlaps the base mask.
            if ((capabilities & 1u) != 0)
            {
                return false;
            }

            return (capabilities & BaseCapabilities) != 0;
        }

        /// <summary>
        /// True if a Product's activation maps to a base license key.
        /// </summary>
        public static bool IsBase(Product product)
        {
            if (product == null || string.IsNullOrEmpty(product.ProductKey))
            {
                return false;
            }

            // A stored activation for the key takes precedence over the product type's
            // capabilities; the type is only consulted when no activation is recorded.
            ActivationCode stored = ActivationManager.GetInstance()[product.ProductKey];
            if (stored != null)
            {
                return IsBase(stored.Capabilities);
            }

            return product.ProductType != null && IsBase(product.ProductType.Capabilities);
        }

        /// <summary>
        /// From the active products, return the product whose activation is the base key.
        /// Returns null if none.
        /// </summary>
        public static Product FindActiveBase(IEnumerable<Product> activeProducts)
        {
            if (activeProducts == null)
            {
                return null;
            }

            // Returns the first match in enumeration order, so with several base products the
            // result depends on the order the caller supplies.
            foreach (Product product in activeProducts)
            {
                if (IsBase(product))
                {
                    return product;
                }
            }

            return null;
        }

        /// <summary>
        /// The currently active base license key product, or null.
        /// </summary>
        public static Product ActiveBase
        {
            get { return FindActiveBase(new LicenceControlController().ActiveProducts); }
        }

        /// <summary>
        /// Parse a base license key capability string into its raw 32-bit mask.
        /// Accepts forms such as "0xC0000A13" or "C0000A13" (lowercase too). Strings longer
        /// than 8 hex digits have leading characters trimmed. Pure parse only; no is-base-key
        /// interpretation is applied.
        /// Returns false if the string is null, empty, or not a valid hex representation.
        /// </summary>
        public static bool TryParseKeyInfoCapability(string capability, out uint capabilities)
        {
            capabilities = 0;

            if (string.IsNullOrEmpty(capability))
            {
                return false;
            }

            string hex = capability.Trim();
            if (hex.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase))
            {
                hex = hex.Substring(2);
            }

            // Keeps only the last 8 hex digits, so "1C0000A13" parses as 0xC0000A13 rather than
            // failing on overflow.
            if (hex.Length > sizeof(uint) * 2)
            {
                hex = hex.Substring(hex.Length - (sizeof(uint) * 2));
            }

            // Leading or trailing whitespace inside the digits after the prefix, or any non-hex
            // character, makes this return false with capabilities left at 0.
            return uint.TryParse(
                hex,
                NumberStyles.HexNumber,
                CultureInfo.InvariantCulture,
                out capabilities);
        }
    }
}
