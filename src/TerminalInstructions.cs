/*
 * Shows the HUD "use" prompt when the player focuses this terminal while it is at least 10% open,
 * and hides it when focus moves elsewhere, acting once per change.
 */
using UnityEngine;
using UnityEngine.UI;

public class TerminalInstructions : MonoBehaviour
{
    public Terminal Terminal;

    /// <summary>
    /// Holds either Terminal or null, marking whether this instance is currently showing the
    /// prompt.
    /// </summary>
    private Terminal _prevFocusedTerminal = null;

    private void Update()
    {
        if (Level.Instance.State == LevelState.Stopping || Level.Instance.State == LevelState.Stopped)
            return;

        if (Player.Instance != null)
        {
            if (Player.Instance.FocusedTerminal == Terminal && _prevFocusedTerminal != Terminal && Terminal.Openness >= 0.1f)
            {
                HUD.Instance.ShowInstructions("use");
                _prevFocusedTerminal = Player.Instance.FocusedTerminal;
            }
            else if (Player.Instance.FocusedTerminal != Terminal && _prevFocusedTerminal == Terminal)
            {
                HUD.Instance.HideInstructions();
                _prevFocusedTerminal = null;
            }
        }
    }
}
