/*
 * Holds one file-based installation condition as read-only data: the constructor copies each
 * argument into a get-only property, and ToString gives a short label for the condition.
 */
using System;

namespace Mimera.Common.Installation.SoftwareSpecific
{
    public class FileCondition
    {
        /// <summary>
        /// Stores every argument as given, with no null or empty checks, so a caller can pass null
        /// and get null back from the matching property.
        /// </summary>
        public FileCondition(
            ConditionTypes.InstallationPackageFileComparison comparison,
            ConditionTypes.InstallationPackageFileCondition condition,
            string fileName,
            string valueToCompare,
            string valueType,
            string description,
            ConditionTypes.ConditionType conditionType,
            string conditionTypeDescription)
        {
            this.Comparison = comparison;
            this.Condition = condition;
            this.FileName = fileName;
            this.ValueToCompare = valueToCompare;
            this.ValueType = valueType;
            this.Description = description;
            this.ConditionType = conditionType;
            this.ConditionTypeDescription = conditionTypeDescription;
        }

        public ConditionTypes.InstallationPackageFileComparison Comparison { get; }
        public ConditionTypes.InstallationPackageFileCondition Condition { get; }
        public ConditionTypes.ConditionType ConditionType { get; }
        public string ConditionTypeDescription { get; }
        public string Description { get; }
        public string FileName { get; }
        public string ValueToCompare { get; }
        public string ValueType { get; }

        /// <summary>
        /// The label is the file name followed by the enum member name of Comparison; a null
        /// FileName adds nothing to the string, so the label then begins with the comma.
        /// </summary>
        public override string ToString()
        {
            return this.FileName + ", " + this.Comparison.ToString();
        }
    }
}
