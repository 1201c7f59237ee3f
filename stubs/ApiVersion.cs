// Stand-in for the Microsoft.AspNet.WebApi.Versioning package, which the package registry does not
// serve: only what this API calls, written from its callers.
using System;
using System.Globalization;

namespace Microsoft.Web.Http
{
    /// <summary>
    /// A major.minor API version; "1" reads as 1.0.
    /// </summary>
    public sealed class ApiVersion : IEquatable<ApiVersion>
    {
        public ApiVersion(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public int MajorVersion { get; }
        public int MinorVersion { get; }

        /// <summary>
        /// Only "major" or "major.minor" digits parse in this stub, since NumberStyles.None also
        /// rejects signs and spaces. The package's ApiVersion also accepts a date group version and
        /// a status such as 1.0-beta.
        /// </summary>
        public static bool TryParse(string text, out ApiVersion version)
        {
            version = null;
            var parts = (text ?? "").Split('.');
            if (parts.Length > 2 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var major))
            {
                return false;
            }
            var minor = 0;
            if (parts.Length == 2 && !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out minor))
            {
                return false;
            }
            version = new ApiVersion(major, minor);
            return true;
        }

        public bool Equals(ApiVersion other) => other != null && other.MajorVersion == MajorVersion && other.MinorVersion == MinorVersion;

        public override bool Equals(object obj) => Equals(obj as ApiVersion);

        public override int GetHashCode() => MajorVersion * 397 ^ MinorVersion;

        public override string ToString() => MajorVersion + "." + MinorVersion;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ApiVersionAttribute : Attribute
    {
        public ApiVersionAttribute(string version)
        {
            if (!ApiVersion.TryParse(version, out var parsed))
            {
                throw new FormatException("Invalid API version: " + version);
            }
            Version = parsed;
        }

        public ApiVersion Version { get; }
    }
}

namespace Microsoft.Web.Http.Versioning
{
    public class ApiVersioningOptions
    {
        public bool AssumeDefaultVersionWhenUnspecified { get; set; }
        public ApiVersion DefaultApiVersion { get; set; } = new ApiVersion(1, 0);
        public bool ReportApiVersions { get; set; }
    }
}
