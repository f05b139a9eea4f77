/*
 * Compile-time constants for the product's display name, identifier, version and publisher; any
 * referencing assembly copies const values in when it is compiled.
 */
using System;

namespace SyteRio
{
    public static class Brand
    {
        public const string Name = "Iris";
        public const string Slug = "Iris";

        public const string Version = "1.0.0";
        public const string Publisher = "Iris";
        public const string Website = "";

        public const string BuyUrl = "";

        public const long LemonProductId = 0;
    }
}
