/*
 * Returns the first element that satisfies the predicate, or null when none does; a matching null
 * element looks the same as no match.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Util.Extension {
    public static class ExtendedIEnumerable {
        public static T FindFirstOptional<T> (this IEnumerable<T> e, Predicate<T> pred) where T : class {
            foreach (T t in e) {
                if (pred (t)) {
                    return t;
                }
            }
            return null;
        }
    }
}
