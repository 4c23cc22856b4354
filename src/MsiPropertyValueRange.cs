using System;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// The range of values an installer property takes, as written to the argument catalogue.
    /// </summary>
    public class MsiPropertyValueRange
    {
        public int Min { get; set; }
        public int Max { get; set; }
        public bool AllowEmptyString { get; set; }
        public Type EnumType { get; set; }
    }
}
