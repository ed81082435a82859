using System;

namespace Boomlagoon.JSON {
    /// <summary>
    /// Specifies the types of a JSON string.
    /// </summary>
    public enum JSONValueType {
        /// <summary>
        /// String is 0, so a default JSONValueType reads as String, not Null.
        /// </summary>
        String,
        Number,
        Object,
        Array,
        Boolean,
        Null
    }
}
