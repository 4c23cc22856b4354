/*
 * Groups fixed names used to describe installation conditions: a list of value type names, plus
 * enums for condition kind, file date kind, file and registry conditions and comparisons, registry
 * roots, version comparison and package kind.
 */
namespace Mimera.Common.Installation
{
    public static class ConditionTypes
    {
        /// <summary>
        /// Builds a new list on each call, so a caller that edits the returned list does not change
        /// what later callers get.
        /// </summary>
        public static System.Collections.Generic.List<string> ValueTypes()
        {
            return new System.Collections.Generic.List<string>
            {
                "Integer",
                "Double",
                "Float",
                "String",
                "Guid",
                "Version",
                "Boolean"
            };
        }
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so Undefined is 2.
        /// </summary>
        public enum ConditionType
        {
            InstallCondition,
            PreCondition,
            Undefined,
        }
        public enum FileDateType
        {
            LastWriteTime,
            LastAccessTime,
            CreationTime
        }
        public enum InstallationPackageFileComparison
        {
            Equal,
            LessThanOrEqual,
            LessThan,
            MoreThan,
            MoreThanOrEqual,
            Unknown
        }
        public enum InstallationPackageFileCondition
        {
            Exist,
            HasVersion,
            HasDate,
            Unknown,
        }
        /// <summary>
        /// Unlike the file and version comparisons, this one names its operators GreaterThan rather
        /// than MoreThan and adds NotEqual, BeginsWith and Contains.
        /// </summary>
        public enum InstallationPackageRegistryComparison
        {
            Equal,
            NotEqual,
            GreaterThan,
            LessThan,
            BeginsWith,
            Contains,
            GreaterThanOrEqual,
            LessThanOrEqual,
            Unknown,
        }

        public enum InstallationPackageRegistryCondition
        {
            Exist,
            HasValue,
            HasVersion,
            Unknown,
        }
        public enum InstallationPackageRegistryTopRegistryKey
        {
            ClassesRoot,
            CurrentUser,
            LocalMachine,
            Users,
            CurrentConfig,
            Undefined
        }
        public enum InstallationPackageRtuVersionComparison
        {
            Equal,
            LessThanOrEqual,
            LessThan,
            MoreThan,
            MoreThanOrEqual,
            Unknown
        }
        /// <summary>
        /// Patch is listed after Unknown, so its implicit value is 8 and Unknown is 7. Inserting a
        /// member before either one shifts their values.
        /// </summary>
        public enum PackageType
        {
            Rds,
            RtuUpdate,
            RtuPatch,
            RtuDeprecated,
            Deprecated,
            ControlSoftware,
            Application,
            Unknown,
            Patch
        }
    }
}
