/*
 * Main menu page that handles exit confirmation, the Escape shortcut and cycling the color scheme.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HomePage : MonoBehaviour
{
    public void Exit()
    {
        GameMenu.Instance.ShowYesNoDialog("exit", ConfirmExit, null, 0f, false);
    }

    private IEnumerator ExitAsync()
    {
        // Waiting one frame makes the dialog open only after the frame in which Escape was pressed
        // has finished.
        yield return null;

        Exit();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!GameMenu.Instance.IsShowingDialog)
            {
                StartCoroutine("ExitAsync");
            }
        }
    }

    public void CycleColorScheme()
    {
        GameAdvancedVideoConfig config = Game.Instance.Config.Video.Advanced;

        // Cycles ColorSchemeIndex through 1 to the scheme count: with 4 schemes, 3 gives 4 and 4
        // wraps to 1.
        config.ColorSchemeIndex = (config.ColorSchemeIndex % ColorManager.Instance.ColorSchemes.Length) + 1;
        config.Apply();
        Game.Instance.Config.Save();
    }

    private void ConfirmExit()
    {
        Application.Quit();
    }
}
