using System;
using System.Linq;

namespace Veldevik.Common.Projects.DotNet
{
    /// <summary>
    /// Represents a target framework given by its moniker, such as "net48", "net8.0",
    /// "net8.0-windows", "netstandard2.0" or the long form ".NETFramework4.6.1" of NuGet
    /// specifications.
    /// </summary>
    public class TargetFramework
    {
        /// <summary>
        /// The identifier of the .NET Framework.
        /// </summary>
        public const string NetFrameworkIdentifier = ".NETFramework";

        /// <summary>
        /// The identifier of .NET Core and .NET 5 or later.
        /// </summary>
        public const string NetCoreAppIdentifier = ".NETCoreApp";

        /// <summary>
        /// The identifier of .NET Standard.
        /// </summary>
        public const string NetStandardIdentifier = ".NETStandard";

        private static TargetFramework currentRuntimeFramework;

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetFramework"/> class.
        /// </summary>
        /// <param name="moniker">The target framework moniker.</param>
        public TargetFramework(string moniker)
        {
            Moniker = moniker;
            string name = moniker.Trim().ToLowerInvariant();
            int dash = name.IndexOf('-');
            if (dash >= 0)
            {
                Platform = name.Substring(dash + 1);
                name = name.Substring(0, dash);
            }

            string version = string.Empty;
            if (name.StartsWith("."))
            {
                // The long form: the identifier runs up to the first digit.
                int i = name.IndexOfAny("0123456789".ToCharArray());
                string id = i < 0 ? name : name.Substring(0, i);
                version = i < 0 ? string.Empty : name.Substring(i);
                Identifier = new[] { NetFrameworkIdentifier, NetCoreAppIdentifier, NetStandardIdentifier }
                    .FirstOrDefault(x => string.Equals(x, id, StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
            }
            else if (name.StartsWith("netcoreapp"))
            {
                Identifier = NetCoreAppIdentifier;
                version = name.Substring(10);
            }
            else if (name.StartsWith("netstandard"))
            {
                Identifier = NetStandardIdentifier;
                version = name.Substring(11);
            }
            else if (name.StartsWith("net") && name.Length > 3 && char.IsDigit(name[3]))
            {
                version = name.Substring(3);
                // "net48" and "net472" name the .NET Framework, "net5.0" and later name .NET.
                if (version.IndexOf('.') >= 0)
                    Identifier = NetCoreAppIdentifier;
                else
                {
                    Identifier = NetFrameworkIdentifier;
                    version = string.Join(".", version.ToCharArray());
                }
            }
            else
                Identifier = string.Empty;

            if (version.IndexOf('.') < 0)
                version += ".0";
            Version = System.Version.TryParse(version, out var result) ? result : new Version(0, 0);
        }

        /// <summary>
        /// Gets the target framework the current process runs on: "net48" on the .NET Framework
        /// and Mono, "netX.Y" on .NET.
        /// </summary>
        public static TargetFramework CurrentRuntimeFramework
        {
            get
            {
                if (currentRuntimeFramework == null)
                {
                    var version = Environment.Version;
                    currentRuntimeFramework = Consts.IsNetFramework ? new TargetFramework("net48")
                        : new TargetFramework(string.Format("net{0}.{1}", version.Major, version.Minor));
                }

                return currentRuntimeFramework;
            }
        }

        /// <summary>
        /// Gets the moniker the framework was created from.
        /// </summary>
        public string Moniker { get; }

        /// <summary>
        /// Gets the framework identifier (<see cref="NetFrameworkIdentifier"/>,
        /// <see cref="NetCoreAppIdentifier"/> or <see cref="NetStandardIdentifier"/>), or an empty
        /// string for an unknown framework.
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Gets the framework version.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Gets the platform part of the moniker, such as "windows" for "net8.0-windows", or an
        /// empty string.
        /// </summary>
        public string Platform { get; } = string.Empty;

        /// <summary>
        /// Gets a boolean value that indicates whether the framework is the .NET Framework.
        /// </summary>
        public bool IsNetFramework => Identifier == NetFrameworkIdentifier;

        /// <summary>
        /// Gets a boolean value that indicates whether the framework is .NET Core or .NET 5 or later.
        /// </summary>
        public bool IsNetCore => Identifier == NetCoreAppIdentifier;

        /// <summary>
        /// Gets a boolean value that indicates whether code built for <paramref name="other"/>
        /// can be used by code that targets this framework.
        /// </summary>
        /// <param name="other">The framework of the referenced code.</param>
        public bool IsCompatibleWith(TargetFramework other)
        {
            if (other.Identifier == NetStandardIdentifier)
                return (IsNetFramework && other.Version <= new Version(2, 0)) ||
                    (IsNetCore && other.Version <= new Version(2, 1)) ||
                    (Identifier == NetStandardIdentifier && other.Version <= Version);
            return other.Identifier == Identifier && Identifier != string.Empty &&
                other.Version <= Version;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is TargetFramework other && other.Identifier == Identifier &&
                other.Version == Version && other.Platform == Platform;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return (Identifier.GetHashCode() * 397 ^ Version.GetHashCode()) * 397 ^ Platform.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Moniker;
        }
    }
}
