/*
 * Holds the engine, destination and feature filter handed to the scoped-metric resolver and
 * compares scopes by value, so two scopes with the same normalized parts are equal and hash alike.
 */
using System;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    // Engine / destination / feature filter for scoped metrics. Values are trimmed and lower-cased;
    // a blank value means "any". All three blank is the whole install.
    public sealed class Scope : IEquatable<Scope>
    {
        /// <summary>
        /// Equal to any scope whose three parts are all blank, since normalization turns blanks
        /// into null.
        /// </summary>
        public static readonly Scope WholeInstall = new Scope(null, null, null);

        public string Engine { get; private set; }
        public string Destination { get; private set; }
        public string Feature { get; private set; }

        public Scope(string engine, string destination, string feature)
        {
            Engine = Normalize(engine);
            Destination = Normalize(destination);
            Feature = Normalize(feature);
        }

        public bool IsWholeInstall
        {
            get { return Engine == null && Destination == null && Feature == null; }
        }

        private static string Normalize(string value)
        {
            // Example: "  Image " becomes "image"; "" and "   " become null.
            if (string.IsNullOrWhiteSpace(value))
                return null;

            return value.Trim().ToLowerInvariant();
        }

        public bool Equals(Scope other)
        {
            if (other == null)
                return false;

            // Compares parts that are already normalized, so scopes built from " Image" and
            // "image" are equal.
            return Engine == other.Engine
                && Destination == other.Destination
                && Feature == other.Feature;
        }

        public override bool Equals(object obj)
        {
            // An object that is not a Scope becomes null and compares unequal.
            return Equals(obj as Scope);
        }

        // The whole install hashes to 0; any other scope never does.
        public override int GetHashCode()
        {
            if (IsWholeInstall)
                return 0;

            int hash = 17;
            hash = hash * 23 + (Engine == null ? 0 : Engine.GetHashCode());
            hash = hash * 23 + (Destination == null ? 0 : Destination.GetHashCode());
            hash = hash * 23 + (Feature == null ? 0 : Feature.GetHashCode());
            // Keeps 0 reserved for the whole install so no other scope shares its hash.
            if (hash == 0)
                hash = -1;

            return hash;
        }

        public override string ToString()
        {
            // Example: a scope with only engine "image" prints
            // engine=image;destination=*;feature=*.
            return "engine=" + (Engine ?? "*") + ";destination=" + (Destination ?? "*") + ";feature=" + (Feature ?? "*");
        }
    }
}
