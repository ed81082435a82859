/*
 * Two zero-based enums: attribute gain outcomes and item attributes, where None is 0.
 */
using Belririx.Masterdata;

namespace Entity {
    public enum AttributeGain {
        Even,
        Might,
        Lose,
    }

    public enum ItemAttribute
    {
        None,
        Fire,
        Water,
        Earth,
        Air,
        Light
    }
}
