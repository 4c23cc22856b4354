/*
 * Holds one registry-based installation condition as read-only data. The constructor keeps the raw
 * key path and splits it at the first backslash. The part before the backslash becomes a hive enum
 * and the part after it becomes a relative key name. Both parsing helpers are static and read the
 * same input string separately. ToString builds its label from the relative part.
 */
using Microsoft.Win32;
using System;

namespace Mimera.Common.Installation.SoftwareSpecific
{
    public class RegistryCondition
    {
        public RegistryCondition(
            ConditionTypes.InstallationPackageRegistryComparison comparison,
            ConditionTypes.InstallationPackageRegistryCondition condition,
            string keyName,
            string valueName,
            string valueToCompare,
            RegistryView registryView,
            string valueType,
            string description,
            ConditionTypes.ConditionType conditionType,
            string conditionTypeDescription)
        {
            this.Comparison = comparison;
            this.Condition = condition;
            // KeyFullName keeps the unsplit path, so the original text is still there when the
            // hive is not recognized and TopRegistryKey is Undefined.
            this.KeyFullName = keyName;
            this.TopRegistryKey = ParseTopRegistryKey(keyName);
            this.KeyName = ParseKeyName(keyName);
            this.ValueName = valueName;
            this.ValueToCompare = valueToCompare;
            this.RegistryView = registryView;
            this.ValueType = valueType;
            this.Description = description;
            this.ConditionType = conditionType;
            this.ConditionTypeDescription = conditionTypeDescription;
        }

        public ConditionTypes.InstallationPackageRegistryComparison Comparison { get; }
        public ConditionTypes.InstallationPackageRegistryCondition Condition { get; }
        public ConditionTypes.ConditionType ConditionType { get; }
        public string ConditionTypeDescription { get; }
        public string Description { get; }
        public string KeyFullName { get; }
        public string KeyName { get; }
        public RegistryView RegistryView { get; }
        public ConditionTypes.InstallationPackageRegistryTopRegistryKey TopRegistryKey { get; }
        public string ValueName { get; }
        public string ValueToCompare { get; }
        public string ValueType { get; }

        /// <summary>
        /// Returns everything after the first backslash. For example,
        /// "HKEY_LOCAL_MACHINE\Software\Vendor" gives "Software\Vendor". A path with no backslash,
        /// such as "HKEY_CURRENT_USER", gives an empty string, and so do null and empty input.
        /// </summary>
        private static string ParseKeyName(string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                return string.Empty;
            }

            // Only the first separator matters, so any later backslashes stay inside the returned
            // key name.
            int i = keyName.IndexOf('\\');

            if (i >= 0)
            {
                return keyName.Substring(i + 1);
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps the text before the first backslash to a hive value. Undefined is returned for
        /// null, empty or backslash-free input, and for a prefix that is not one of the five full
        /// HKEY_ names. An abbreviation such as "HKLM" is not recognized.
        /// </summary>
        private static ConditionTypes.InstallationPackageRegistryTopRegistryKey ParseTopRegistryKey(string keyName)
        {
            ConditionTypes.InstallationPackageRegistryTopRegistryKey result =
                ConditionTypes.InstallationPackageRegistryTopRegistryKey.Undefined;

            if (string.IsNullOrEmpty(keyName))
            {
                return result;
            }

            int i = keyName.IndexOf('\\');

            if (i >= 0)
            {
                string top = keyName.Substring(0, i);

                // A path that starts with a backslash gives an empty prefix here, so the result
                // stays Undefined.
                if (!string.IsNullOrEmpty(top))
                {
                    // The comparisons ignore case, so "hkey_local_machine\Software" still maps to
                    // LocalMachine.
                    if (top.Equals(
                        "HKEY_CLASSES_ROOT", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = ConditionTypes.InstallationPackageRegistryTopRegistryKey.ClassesRoot;
                    }
                    else if (
                        top.Equals("HKEY_CURRENT_USER", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = ConditionTypes.InstallationPackageRegistryTopRegistryKey.CurrentUser;
                    }
                    else if (
                        top.Equals(
                            "HKEY_LOCAL_MACHINE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = ConditionTypes.InstallationPackageRegistryTopRegistryKey.LocalMachine;
                    }
                    else if (
                        top.Equals("HKEY_USERS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = ConditionTypes.InstallationPackageRegistryTopRegistryKey.Users;
                    }
                    else if (
                        top.Equals(
                            "HKEY_CURRENT_CONFIG", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = ConditionTypes.InstallationPackageRegistryTopRegistryKey.CurrentConfig;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The label uses KeyName rather than KeyFullName, so the hive is left out. For example,
        /// "HKEY_USERS\S-1\Env" with a given Comparison appears as "S-1\Env" followed by a comma
        /// and that comparison's name.
        /// </summary>
        public override string ToString()
        {
            return this.KeyName + ", " + this.Comparison.ToString();
        }
    }
}
