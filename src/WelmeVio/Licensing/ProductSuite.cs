/*
 * Holds a set of suite version numbers packed into one byte, in one of two encodings chosen by
 * useNewSuite. Contains expands both suites into version lists and checks that every version of
 * the other suite appears in this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Licensing
{
    [Serializable]
    public class ProductSuite
    {
        private const byte MAX_VERSION = 0x20; //32
        private readonly byte productSuite;
        private readonly bool useNewSuite;

        public bool IsZero => productSuite == 0 && !useNewSuite;


        public ProductSuite(byte productSuite, bool useNewSuite)
        {
            this.productSuite = productSuite;
            this.useNewSuite = useNewSuite;
        }

        public ProductSuite(int version)
        {
            if (version > MAX_VERSION || version <= 0)
                throw new ArgumentOutOfRangeException("version");

            // Versions 1 to 32 are stored as version minus one in the low 5 bits, with the top 3
            // bits zero, which decodes to that single version.
            productSuite = (byte)(version - 1); //DRS1 version
            useNewSuite = true;
        }

        public ProductSuite() : this(0, false)
        {
        }

        public bool Contains(ProductSuite productSuite)
        {
            var localVersions = GetVersions(this);
            var otherVersions = GetVersions(productSuite);

            // A null argument yields an empty list, so Contains(null) returns true.
            return otherVersions.All(x => localVersions.Contains(x));
        }

        public string EncodeTo2HexChars()
        {
            // Only the byte is encoded, so useNewSuite is not carried in these two hex characters.
            return ActivationCode.EncodeNumberInHex(productSuite, 2);
        }

        public string ToInfoString()
        {
            return string.Format("{0:X} ({1})", productSuite, useNewSuite);
        }

        private IList<int> GetVersions(ProductSuite p)
        {
            var versions = new List<int>();
            if (p == null)
                return versions;

            var localProductId = p.productSuite;

            if (p.useNewSuite)
            {
                // Low 5 bits hold the highest version minus one, and the top 3 bits hold the count
                // minus one. For example, 0x43 gives firstId 4 and nextId 3, which yields versions
                // 4, 3 and 2.
                var firstId = localProductId & 0x1F;
                var nextId = (localProductId & 0xE0) >> 5;

                firstId++;
                nextId++;

                // The loop also stops when firstId reaches zero, so the count never produces
                // versions below 1.
                for (; nextId > 0 && firstId > 0; nextId--, firstId--)
                    versions.Add(firstId);
            }
            else
            {
                // Old encoding is a bitmask in which bit 0 is version 5 and bit 1 is version 6;
                // for example, 0x06 yields versions 6 and 7.
                var id = 5;
                for (; localProductId != 0; localProductId >>= 1)
                {
                    if ((localProductId & 1) == 1)
                        versions.Add(id);

                    id++;
                }
            }

            return versions;
        }
    }
}
