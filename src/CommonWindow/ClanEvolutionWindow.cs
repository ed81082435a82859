/*
 * Reuses the inherited clan strengthening window behaviour and only changes the window name it
 * returns.
 */
using UI;

namespace CommonWindow
{
    public class ClanEvolutionWindow : ClanStrengthningWindow
    {
        public override string GetWindowName()
        {
            return "Curan/CuranEvolutionMenuCanvas";
        }
    }
}
